// Replacement for the analytics tracking server the game posts to (http://tracking.example/e2data-<index>/<type>/):
// a small HTTP server on 127.0.0.1 that accepts those posts, keeps each JSON document by index and
// type, and prints it. The game reaches it through the standard http_proxy setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public class TrackingServer : IDisposable
{
	public class Document
	{
		public string Index;
		public string Type;
		public string Json;
	}

	private static readonly Regex PathPattern = new Regex(@"^(?:https?://[^/]+)?/e2data-([^/?]+)/([^/?]+)/?$");
	private readonly TcpListener listener;
	private readonly List<Document> documents = new List<Document>();
	private readonly CancellationTokenSource stop = new CancellationTokenSource();

	public int Port { get; private set; }

	public TrackingServer(int port = 0)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		Task.Run(AcceptLoop);
	}

	/// <summary>A copy of the documents received so far.</summary>
	public List<Document> Documents
	{
		get { lock (documents) return new List<Document>(documents); }
	}

	public List<Document> Of(string index, string type)
	{
		return Documents.FindAll(d => d.Index == index && d.Type == type);
	}

	private async Task AcceptLoop()
	{
		while (!stop.IsCancellationRequested)
		{
			TcpClient client;
			try
			{
				client = await listener.AcceptTcpClientAsync(stop.Token);
			}
			catch (Exception)
			{
				return;
			}
			_ = Task.Run(() => Serve(client));
		}
	}

	private void Serve(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			stream.ReadTimeout = 5000;
			string head = ReadHead(stream);
			if (head == null) return;
			string[] lines = head.Split("\r\n");
			string[] requestLine = lines[0].Split(' ');
			// Only a Content-Length header sets the body size. A request sent with chunked
			// transfer coding, which an HTTP/1.1 server is required to accept, is therefore stored
			// with an empty body, and its chunks are never read.
			int length = 0;
			foreach (string line in lines)
			{
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
			}
			byte[] body = new byte[length];
			for (int read = 0; read < length;)
			{
				int n = stream.Read(body, read, length - read);
				if (n <= 0) return;
				read += n;
			}

			Match match = requestLine.Length > 1 ? PathPattern.Match(requestLine[1]) : Match.Empty;
			string status, answer;
			if (requestLine[0] == "POST" && match.Success)
			{
				var document = new Document { Index = match.Groups[1].Value, Type = match.Groups[2].Value, Json = Encoding.UTF8.GetString(body) };
				lock (documents) documents.Add(document);
				Console.WriteLine("[tracking server] e2data-" + document.Index + "/" + document.Type + " " + document.Json);
				status = "201 Created";
				answer = "{\"result\":\"created\"}";
			}
			else
			{
				status = "404 Not Found";
				answer = "{\"error\":\"unknown path\"}";
			}
			byte[] response = Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: "
				+ Encoding.UTF8.GetByteCount(answer) + "\r\nConnection: close\r\n\r\n" + answer);
			stream.Write(response, 0, response.Length);
		}
	}

	private static string ReadHead(Stream stream)
	{
		var head = new StringBuilder();
		int b;
		while ((b = stream.ReadByte()) >= 0)
		{
			head.Append((char)b);
			if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n") return head.ToString(0, head.Length - 4);
			if (head.Length > 65536) return null;
		}
		return null;
	}

	public void Dispose()
	{
		stop.Cancel();
		listener.Stop();
	}
}
