/*
 * A base for the service clients, where each instance owns a method caller bound to the server
 * plus the service name. A call either goes straight through that caller or, when the UseXCS
 * setting is on, is wrapped as an XMessage. In the second case it goes to a new HessianXcsWrapper
 * for each call, according to CurrentAction. CurrentAction stays on the instance, so it shapes
 * that call and every later one until it is changed.
 */
using System;
using System.Reflection;
using hessiancsharp.client;
using hessiancsharp.io;
using System.Diagnostics;
using au.com.mivoza.cserv.adapter.ws;

namespace ZalraVan.Services
{
	public abstract class HessianWrapper
	{
		protected const int DEFAULT_TIMEOUT = 300000;

		protected int timeout;
		protected string server;
		protected string serviceName;
		protected CHessianMethodCaller HessianMethodCaller;
		protected ServiceCommand mCurrentAction;

		public int Timeout
		{
			get{ return timeout; }
			set
			{
				// Zero or negative values are ignored, so the previous timeout stays.
				if (value > 0)
				{
					timeout = value;
					if (HessianMethodCaller != null)
					{
						HessianMethodCaller.TimeOut = timeout;
					}
				}
			}
		}

		public ServiceCommand CurrentAction
		{
			get{ return mCurrentAction; }
			set{ mCurrentAction = value; }
		}

		/// <summary>
		///  Default timeout is 5 minutes
		/// </summary>
		public HessianWrapper (string server, string serviceName, string username, string password)
		{
			this.server = server;
			this.serviceName = serviceName;

			var hessianProxyFactory = new CHessianProxyFactory ();
			// This is plain concatenation: a server ending in /app and a service name of /RunSheet
			// give .../app/RunSheet, so any separator must be in one of the two parts.
			Uri url = new Uri(server + serviceName);

			HessianMethodCaller = new CHessianMethodCaller(hessianProxyFactory, url, username, password);
			this.timeout = DEFAULT_TIMEOUT;
			HessianMethodCaller.TimeOut = DEFAULT_TIMEOUT;
		}

		public HessianWrapper (string server, string serviceName, string username, string password, int timeoutMilliseconds)
		{
			this.server = server;
			this.serviceName = serviceName;

			var hessianProxyFactory = new CHessianProxyFactory ();
			Uri url = new Uri(server + serviceName);

			HessianMethodCaller = new CHessianMethodCaller(hessianProxyFactory, url, username, password);
			this.timeout = timeoutMilliseconds;
			HessianMethodCaller.TimeOut = timeoutMilliseconds;
		}

		protected T DoHessianMethodCall<T>(MethodInfo methodInfo,params object[] args)
		{
			if (ZalraVan.Settings.IOS.Settings.UseXCS)
			{
				if (this.CurrentAction == null)
				{
					//set the default action
					this.CurrentAction = ServiceCommand.Invoke;
				}

				if (this.CurrentAction.TimeoutSeconds > 0)
				{
					// This writes the field, not the property, so the caller's own TimeOut is not
					// changed. The new value still stays for later calls on this instance; for
					// example, 30 seconds becomes 30000.
					this.timeout = this.CurrentAction.TimeoutSeconds * 1000;
				}

				// The leading slash is dropped for the destination service name, so "/RunSheet"
				// becomes "RunSheet". The new wrapper's endpoint comes from its own static
				// settings.
				HessianXcsWrapper xcshessian = new HessianXcsWrapper(serviceName.TrimStart(new char[]{'/'}), this.timeout);

				XMessage xmsg = xcshessian.CreateXMessage (methodInfo, args);
				ServiceCommand.Action action = this.CurrentAction.ServiceAction;

				switch(action)
				{
					case ServiceCommand.Action.Enqueue:
						xcshessian.enqueue (xmsg, 0, CurrentAction.Ttl, CurrentAction.QueueName);
						break;
					case ServiceCommand.Action.Send:
						xcshessian.send (xmsg, 0, CurrentAction.Ttl);
						break;
					case ServiceCommand.Action.Invoke:
					// InvokeAsync, and any other value, is handled as a synchronous invoke.
					default:
						XMessage msg = xcshessian.invoke(xmsg, 0, CurrentAction.Ttl);
						if (msg != null && msg.Content != null && msg.Content.Length > 0)
						{
							bool isZipped = (msg.Contenttype == HessianXcsWrapper.CONTENT_TYPE_HESSIAN_GZIP);
							// This instance's caller decodes the reply against the original
							// method, and unzips it only when the content type is the gzip Hessian
							// one.
							return (T)HessianMethodCaller.ReadReply(msg.Content, methodInfo, isZipped);
						}
						break;
				}

				//check the return type. if it's a bool, then return true  as it has been successfully queued
				if (typeof(T) == typeof(bool))
				{
					return (T)((object)true);
				}
				else
				{
					return default(T);
				}
			}
			else
			{
				return (T)HessianMethodCaller.DoHessianMethodCall (args, methodInfo);
			}
		}

		protected T DoHessianMethodCall<T>(params object[] args)
		{
			StackTrace stackTrace = new StackTrace();
			// Frame 0 is this method, and frame 1 is the public wrapper method that called it;
			// that caller's MethodInfo names the remote call.
			MethodInfo methodInfo = (MethodInfo)stackTrace.GetFrame(1).GetMethod();
			return DoHessianMethodCall<T>(methodInfo, args);
		}



	}
}
