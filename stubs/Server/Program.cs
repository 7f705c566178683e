// Stands in for the ZalraVan back-end server: `dotnet run --project stubs/Server -- <port>` serves until Ctrl+C.
using System;
using System.Threading;

namespace ZalraVan.Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using (BackEnd server = new BackEnd(args.Length > 0 ? int.Parse(args[0]) : 8080))
			{
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				Console.WriteLine("server: listening on " + server.Url);
				stop.Wait();
			}
		}
	}
}
