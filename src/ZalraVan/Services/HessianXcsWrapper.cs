/*
 * A client for the XCS message deliverer, which carries Hessian calls as XMessages; HessianWrapper
 * creates one for each call under XCS. CreateXMessage serializes a method call with compression
 * into a message sent from this device and client application to a destination application and
 * service. Then invoke, send or enqueue hands the message to the deliverer. The endpoint and
 * credentials come from static fields set by SetSettings, and every constructor resets the shared
 * queue name to one built from the device ID.
 */
using System;
using System.Reflection;
using au.com.pelreza.xcs.hessian.queuemanager;
using hessiancsharp.client;
using hessiancsharp.io;
using System.IO.Compression;
using au.com.mivoza.cserv.adapter.ws;

namespace ZalraVan.Services
{
	public class HessianXcsWrapper : HessianWrapper
		, MessageDeliverer
	{
		static string defaultServer;
		static string defaultServiceName;
		static string defaultUsername;
		static string defaultPassword;

		private static string defaultQueueName = "ZalraVan";
		public static string DefaultQueueName 
		{
			get { return defaultQueueName; }
			set{ defaultQueueName = value; }
		}

		private static int defaultXcsTtl = 259200000; //3 days in milliseconds
		public static int DefaultXcsTtl
		{
			get { return defaultXcsTtl; }
			set{ defaultXcsTtl = value; }
		}

		/// <summary>
		/// Filled with the device ID to form the per-device queue name.
		/// </summary>
		public const string QUEUENAME_PATTERN = "ZalraVan-{0}";
		public static readonly string CONTENT_TYPE_HESSIAN = "application/x-hessian";
		/// <summary>
		/// This is the only content type CreateXMessage sets, and HessianWrapper compares replies
		/// against it to decide whether to unzip them.
		/// </summary>
		public static readonly string CONTENT_TYPE_HESSIAN_GZIP = "application/x-hessian/gzip";

		protected const string DEFAULT_SERVER_APPLICATION = "workforce";
		protected const string DEFAULT_CLIENT_APPLICATION = "WorkForceClient";
		protected const string CONTENT_TYPE = "hessian";
		protected const bool USE_COMPRESSION = true;

		protected string clientApplication;
		protected string destinationApplication;
		protected string destinationServiceName;

		public static void SetSettings(string server, string serviceName, string username, string password)
		{
			defaultServer = server;
			defaultServiceName = serviceName;
			defaultUsername = username;
			defaultPassword = password;
		}

		/// <summary>
		/// Without a timeout argument, the base default of 300000 ms applies.
		/// </summary>
		public HessianXcsWrapper (string serviceName)
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword)
		{
			this.destinationServiceName 	= serviceName;
			this.clientApplication			= DEFAULT_CLIENT_APPLICATION;
			this.destinationApplication		= DEFAULT_SERVER_APPLICATION;

			InitDefaultQueueName ();
		}

		public HessianXcsWrapper (string serviceName, int timeoutMilliseconds)
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
		{
			this.destinationServiceName 	= serviceName;
			this.clientApplication			= DEFAULT_CLIENT_APPLICATION;
			this.destinationApplication		= DEFAULT_SERVER_APPLICATION;

			InitDefaultQueueName ();
		}

		public HessianXcsWrapper (string serviceName, int timeoutMilliseconds, string clientApplication, string serverApplication)
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
		{
			this.destinationServiceName 	= serviceName;
			this.clientApplication			= clientApplication;
			this.destinationApplication		= serverApplication;

			InitDefaultQueueName ();
		}

		private void InitDefaultQueueName()
		{
			// This overwrites the static name on every construction, so a value set through
			// DefaultQueueName lasts only until the next wrapper is built. For example, a device
			// ID of "D7" gives "ZalraVan-D7".
			defaultQueueName = string.Format (QUEUENAME_PATTERN, ZalraVan.Settings.IOS.Settings.DeviceID);
		}



		private XMessage CreateXMessage(byte[] payload)
		{
			// The content type is always the gzip one, which matches the compressed bytes from the
			// public overload. The source holds the device ID and client application, the target
			// holds the destination application and service, and the unused slots get empty
			// strings.
			return new XMessage()
			{
				Content = payload,
				Contenttype = CONTENT_TYPE_HESSIAN_GZIP,
				Docid = string.Empty,
				Source = new DestinationDescriptor(ZalraVan.Settings.IOS.Settings.DeviceID, clientApplication, string.Empty),
				Target = new DestinationDescriptor(string.Empty, destinationApplication, destinationServiceName)
			};
		}

		/// <summary>
		/// Creates the XMessage wrapping the passed in method.
		/// </summary>
		/// <returns>The XMessage.</returns>
		/// <param name="methodInfo">Method info.</param>
		/// <param name="args">Arguments.</param>
		public XMessage CreateXMessage(MethodInfo methodInfo, params object[] args)
		{
			// USE_COMPRESSION is true, so the payload is compressed before it is wrapped.
			byte[] requestBuffer = HessianMethodCaller.GetRequestBytes (args, methodInfo, USE_COMPRESSION);
			return CreateXMessage (requestBuffer);
		}


		public static string GetFullQueueName(string queue)
		{
			// This is "ZalraVan" before any constructor runs and, for example, "ZalraVan-D7"
			// after. A queue of "Jobs" then gives "ZalraVan-D7-Jobs", while null or empty leaves
			// the name unchanged.
			string fullQueueName = defaultQueueName;
			if ( !string.IsNullOrEmpty(queue))
			{
				fullQueueName += string.Format ("-{0}", queue);
			}

			return fullQueueName;
		}



		#region MessageDeliverer

		public XMessage invoke(XMessage wsxmsg, int maxcost, int ttl)
		{
			// A ttl of 0 or less is replaced by DefaultXcsTtl; enqueue and send follow the same
			// rule.
			if (ttl <= 0)
			{
				ttl = defaultXcsTtl;
			}
			Object[] invokeArgs = new Object[]{ wsxmsg, maxcost, ttl};
			MethodInfo method = Type.GetType("au.com.mivoza.cserv.adapter.ws.MessageDeliverer").GetMethod("invoke");
			// This calls the method caller directly instead of the base generic helper, so the
			// request is not routed through XCS a second time.
			return (XMessage)HessianMethodCaller.DoHessianMethodCall(invokeArgs, method);
		}


		public void enqueue(XMessage message, int maxcost, int ttl, string queue)
		{
			if (ttl <= 0)
			{
				ttl = defaultXcsTtl;
			}
			// The queue is always the name based on the device, with the given queue added as a
			// suffix when one is present.
			string fullQueueName = GetFullQueueName(queue);

			Object[] invokeArgs = new Object[]{ message, maxcost, ttl, fullQueueName};
			MethodInfo method = Type.GetType("au.com.mivoza.cserv.adapter.ws.MessageDeliverer").GetMethod("enqueue");
			HessianMethodCaller.DoHessianMethodCall (invokeArgs, method);
		}


		public void send(XMessage wsxmsg, int maxcost, int ttl)
		{
			if (ttl <= 0)
			{
				ttl = defaultXcsTtl;
			}
			Object[] invokeArgs = new Object[]{ wsxmsg, maxcost, ttl};
			MethodInfo method = Type.GetType("au.com.mivoza.cserv.adapter.ws.MessageDeliverer").GetMethod("send");
			HessianMethodCaller.DoHessianMethodCall (invokeArgs, method);
		}

		#endregion


	}
}
