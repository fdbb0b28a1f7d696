// Starts the stand-in servers (Server.cs) as a console program:
//   dotnet run --project stubs/Server [port] [dataDir] [stateDir]
// or the settings SERVER_PORT, SERVER_DATA, SERVER_STATE; defaults 8089, stubs/Server/data,
// ./server-state. The client reaches it with http_proxy=http://127.0.0.1:<port>.
using System;
using System.Threading;

namespace StubServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = int.Parse(Setting(args, 0, "SERVER_PORT", "8089"));
			string dataDir = Setting(args, 1, "SERVER_DATA", Server.DefaultDataDir);
			string stateDir = Setting(args, 2, "SERVER_STATE", "server-state");
			Server server = Server.Start(port, dataDir, stateDir);
			Console.WriteLine("Listening on 127.0.0.1:" + server.Port + ", data " + dataDir + ", state " + stateDir);
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			stop.WaitOne();
			server.Stop();
		}

		private static string Setting(string[] args, int index, string name, string fallback)
		{
			if (args.Length > index)
			{
				return args[index];
			}
			return Environment.GetEnvironmentVariable(name) ?? fallback;
		}
	}
}
