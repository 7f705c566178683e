/*
 * A client for a remote queue manager that reports queue names and queue lengths. The endpoint and
 * credentials come from static fields that SetSettings fills, so SetSettings must run before any
 * constructor. Each method finds the matching method on the queue manager interface by reflection.
 * It then sends the call straight through the shared method caller, without the XCS routing in the
 * base class.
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
	public class HessianXcsQueuesWrapper : HessianWrapper
		, HessianQueueManager
	{
		static string defaultServer;
		static string defaultServiceName;
		static string defaultUsername;
		static string defaultPassword;

		protected const bool USE_COMPRESSION = true;

		public static void SetSettings(string server, string serviceName, string username, string password)
		{
			defaultServer = server;
			defaultServiceName = serviceName;
			defaultUsername = username;
			defaultPassword = password;
		}

		/// <summary>
		/// Uses the base class default timeout of 300000 ms, which is five minutes.
		/// </summary>
		public HessianXcsQueuesWrapper ()
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword)
		{

		}

		public HessianXcsQueuesWrapper (int timeoutMilliseconds)
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
		{
		}



		#region HessianQueueManager

		public long getQueueLength(string queueName)
		{
			Object[] invokeArgs = new Object[]{ queueName};
			MethodInfo method = Type.GetType("au.com.pelreza.xcs.hessian.queuemanager.HessianQueueManager").GetMethod("getQueueLength");
			// The reply is unboxed directly to long, so the remote result must arrive as a long.
			return (long) HessianMethodCaller.DoHessianMethodCall (invokeArgs, method);
		}


		public string[] getQueueNames()
	  	{
			MethodInfo method = Type.GetType("au.com.pelreza.xcs.hessian.queuemanager.HessianQueueManager").GetMethod("getQueueNames");
			return (string[])HessianMethodCaller.DoHessianMethodCall (null, method);
		}

		#endregion


	}
}
