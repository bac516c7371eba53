// Starts the tracking server replacement: dotnet run --project stubs/TrackingServer -- [--port 8099]
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8099;
		using (var server = new TrackingServer(port))
		{
			Console.WriteLine("Tracking server listening on 127.0.0.1:" + server.Port + "; run the game with http_proxy=http://127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
