// Stands in for the servers the game talks to over HTTP, none of which can be had here: the
// server-list and notice service (src/Scene/Login/LoginScene.cs), the account service
// (src/Data/Cylero.cs, Accounts.cs), the game server (src/Data/GameData.cs, GameServer.cs) and the
// chat's translation service (src/Translate.cs), which can't translate here: it answers the text
// with the target language before it.
// One HTTP/1.1 listener on 127.0.0.1 takes proxy-form requests (http_proxy points the client's
// hosts here: "GET http://host/path HTTP/1.1") and plain-path requests alike, and dispatches on
// the path: /do.php?m=server (list, notice), /do.php?m=user (accounts), the game server's .ashx
// pages under any base path, /ajax/services/language/translate. https comes through the proxy as
// CONNECT: the tunnel speaks TLS with a self-signed certificate for the translation host, made at
// the first start and kept in the state folder (CertificateFile), and its requests are dispatched
// the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace StubServer
{
	public class Server : IDisposable
	{
		public static readonly Encoding Utf8 = new UTF8Encoding(false);

		private TcpListener listener;
		private Accounts accounts;
		private GameServer gameServer;
		private string dataDir;
		private X509Certificate2 certificate;
		private volatile bool stopped;
		// Open connections, closed by Stop so that no pooled connection is answered afterwards.
		private readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();

		public int Port { get; private set; }

		public const string TranslateHost = "ajax.googleapis.com";

		// The certificate's file (PEM), which the client's SERVER_CERT setting names.
		public string CertificateFile { get; private set; }

		// The data folder beside this file's source (stubs/Server/data), else the stubs/Server/data
		// found above the program.
		public static string DefaultDataDir
		{
			get
			{
				string dir = Path.Combine(SourceDir(), "data");
				for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); !Directory.Exists(dir) && d != null; d = d.Parent)
				{
					dir = Path.Combine(d.FullName, "stubs", "Server", "data");
				}
				return dir;
			}
		}

		private static string SourceDir([CallerFilePath] string path = "")
		{
			return Path.GetDirectoryName(path);
		}

		// Starts listening on 127.0.0.1:port (0 = any free port, see Port) and returns at once.
		public static Server Start(int port, string dataDir, string stateDir)
		{
			Directory.CreateDirectory(stateDir);
			Server server = new Server();
			server.dataDir = dataDir;
			server.accounts = new Accounts(stateDir);
			server.gameServer = new GameServer(dataDir, stateDir, server.accounts);
			server.CertificateFile = Path.Combine(stateDir, TranslateHost + ".crt");
			server.certificate = Certificate(server.CertificateFile, Path.Combine(stateDir, TranslateHost + ".key"));
			server.listener = new TcpListener(IPAddress.Loopback, port);
			server.listener.Start();
			server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
			Task.Run(server.AcceptLoop);
			return server;
		}

		// Self-signed, for the translation host; made when the state folder has none yet.
		private static X509Certificate2 Certificate(string crt, string key)
		{
			if (!File.Exists(crt) || !File.Exists(key))
			{
				using (ECDsa ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256))
				{
					CertificateRequest request = new CertificateRequest("CN=" + TranslateHost, ecdsa, HashAlgorithmName.SHA256);
					SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
					names.AddDnsName(TranslateHost);
					request.CertificateExtensions.Add(names.Build());
					using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10)))
					{
						File.WriteAllText(key, ecdsa.ExportPkcs8PrivateKeyPem());
						File.WriteAllText(crt, made.ExportCertificatePem());
					}
				}
			}
			return X509Certificate2.CreateFromPemFile(crt, key);
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			lock (clients)
			{
				foreach (TcpClient client in clients)
				{
					client.Close();
				}
				clients.Clear();
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private async Task AcceptLoop()
		{
			while (!stopped)
			{
				TcpClient client;
				try
				{
					client = await listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		// One connection: requests are answered in turn until the client closes it.
		private void Serve(TcpClient client)
		{
			lock (clients)
			{
				if (stopped)
				{
					client.Close();
					return;
				}
				clients.Add(client);
			}
			using (client)
			{
				try
				{
					Stream stream = client.GetStream();
					while (!stopped)
					{
						Request request = Request.Read(stream);
						if (request == null)
						{
							return;
						}
						if (request.Method == "CONNECT")
						{
							stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
							SslStream tunnel = new SslStream(stream);
							tunnel.AuthenticateAsServer(certificate);
							stream = tunnel;
							continue;
						}
						Response response = Dispatch(request);
						response.Write(stream, request.KeepAlive);
						if (!request.KeepAlive)
						{
							return;
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					lock (clients)
					{
						clients.Remove(client);
					}
				}
			}
		}

		private Response Dispatch(Request request)
		{
			string path = request.Path.ToLowerInvariant();
			Dictionary<string, string> query = request.Query;
			string m;
			query.TryGetValue("m", out m);
			string a;
			query.TryGetValue("a", out a);
			Console.WriteLine(request.Method + " " + request.Host + request.Path + (request.QueryString.Length > 0 ? "?" + request.QueryString : string.Empty));
			try
			{
				if (path.EndsWith("/do.php") && m == "server" && (a == "list" || a == "notice"))
				{
					// The list and the notice are the data files as they are.
					return Response.Json(File.ReadAllText(Path.Combine(dataDir, a + ".json"), Utf8));
				}
				if (path.EndsWith("/do.php") && m == "user")
				{
					return accounts.Handle(a, query);
				}
				if (path == "/ajax/services/language/translate")
				{
					string lang = query["langpair"].Substring(query["langpair"].IndexOf('|') + 1);
					return Response.Json("{\"responseData\":{\"translatedText\":" + JsonSerializer.Serialize("[" + lang + "] " + query["q"]) + "},\"responseStatus\":200}");
				}
				Response response = gameServer.Handle(path, request);
				if (response != null)
				{
					return response;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return new Response(500, "text/plain", Utf8.GetBytes(e.Message));
			}
			return new Response(404, "text/plain", Utf8.GetBytes("Not found"));
		}
	}

	public class Request
	{
		public string Method;
		public string Host = string.Empty;
		public string Path;
		public string QueryString = string.Empty;
		public bool KeepAlive = true;
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];

		public Dictionary<string, string> Query
		{
			get { return ParseForm(QueryString); }
		}

		// The posted form fields (url-encoded, as WWWForm sends them).
		public Dictionary<string, string> Form
		{
			get { return ParseForm(Server.Utf8.GetString(Body)); }
		}

		public static Dictionary<string, string> ParseForm(string text)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				fields[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
			}
			return fields;
		}

		// Reads one request; null when the connection ends first.
		public static Request Read(Stream stream)
		{
			string line = ReadLine(stream);
			while (line != null && line.Length == 0)
			{
				line = ReadLine(stream);
			}
			if (line == null)
			{
				return null;
			}
			string[] parts = line.Split(' ');
			Request request = new Request();
			request.Method = parts[0];
			string target = parts.Length > 1 ? parts[1] : "/";
			if (parts.Length > 2 && parts[2] == "HTTP/1.0")
			{
				request.KeepAlive = false;
			}
			for (string header = ReadLine(stream); !string.IsNullOrEmpty(header); header = ReadLine(stream))
			{
				int colon = header.IndexOf(':');
				if (colon > 0)
				{
					request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
				}
			}
			// Absolute form (through a proxy) names the host in the request line.
			if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
				int slash = target.IndexOf('/', 7);
				request.Host = slash < 0 ? target.Substring(7) : target.Substring(7, slash - 7);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			else
			{
				string host;
				request.Headers.TryGetValue("Host", out host);
				request.Host = host ?? string.Empty;
			}
			int q = target.IndexOf('?');
			request.Path = q < 0 ? target : target.Substring(0, q);
			request.QueryString = q < 0 ? string.Empty : target.Substring(q + 1);
			string connection;
			if (request.Headers.TryGetValue("Connection", out connection) || request.Headers.TryGetValue("Proxy-Connection", out connection))
			{
				request.KeepAlive = !connection.Equals("close", StringComparison.OrdinalIgnoreCase);
			}
			string length;
			if (request.Headers.TryGetValue("Content-Length", out length))
			{
				request.Body = ReadBytes(stream, int.Parse(length));
			}
			return request;
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0)
			{
				if (b == '\n')
				{
					return line.ToString().TrimEnd('\r');
				}
				line.Append((char)b);
			}
			return line.Length > 0 ? line.ToString() : null;
		}

		private static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] data = new byte[count];
			stream.ReadExactly(data, 0, count);
			return data;
		}
	}

	public class Response
	{
		public int Status;
		public string ContentType;
		public byte[] Body;

		public Response(int status, string contentType, byte[] body)
		{
			Status = status;
			ContentType = contentType;
			Body = body;
		}

		public static Response Json(string text)
		{
			return new Response(200, "application/json; charset=utf-8", Server.Utf8.GetBytes(text));
		}

		public static Response Xml(string text)
		{
			return new Response(200, "text/xml; charset=utf-8", Server.Utf8.GetBytes(text));
		}

		public void Write(Stream stream, bool keepAlive)
		{
			string head = "HTTP/1.1 " + Status + " " + (Status == 200 ? "OK" : Status == 404 ? "Not Found" : "Error") + "\r\n"
				+ "Content-Type: " + ContentType + "\r\n"
				+ "Content-Length: " + Body.Length + "\r\n"
				+ "Connection: " + (keepAlive ? "keep-alive" : "close") + "\r\n\r\n";
			stream.Write(Encoding.ASCII.GetBytes(head));
			stream.Write(Body);
			stream.Flush();
		}
	}
}
