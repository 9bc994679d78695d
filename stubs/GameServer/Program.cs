// Starts the game server's stand-in (see Server.cs) and keeps it running until the process ends.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 18080;
			int i = Array.IndexOf(args, "--port");
			if (i >= 0 && i + 1 < args.Length)
			{
				port = int.Parse(args[i + 1]);
			}
			Server server = Server.Start(port);
			Console.WriteLine("GameServer listening on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
