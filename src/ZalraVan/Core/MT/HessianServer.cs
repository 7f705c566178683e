/*
 * Offers start and stop entry points for a test server; start only writes an informational log
 * line through StartHessianServer.
 */
using hessiancsharp.io;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Core.MT
{
	public class HessianServer
	{
		public HessianServer ()
		{
		}

		public void start()
		{
			this.StartHessianServer ();
		}

		public void stop()
		{
		}

		void StartHessianServer()
		{
			Log.LogInfo ("Started Hessian Test Server!!!!!!!!");
		}

		void StopHessianServer()
		{
		}
	}
}
