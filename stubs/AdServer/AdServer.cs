// Stand-in for the ad network, not the network: one small HTTP server on 127.0.0.1 that answers as the router
// (get_sizes), the exchange, the creative host and both pixel hosts, by the request's host and path, from a folder
// of creatives (banner/ and interstitial/, files named WIDTHxHEIGHT.png or .gif). The SDK reaches it through the
// setting http_proxy=http://127.0.0.1:PORT.
// Start: dotnet run --project stubs/AdServer -- PORT CREATIVES_FOLDER
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class AdServer
{
	private const string ROUTER_HOST = "ad.sampleads.example";
	private const string EXCHANGE_HOST = "exchange.sampleads.example";
	private const string CREATIVE_HOST = "creatives.sampleads.example";
	private static readonly string[] PIXEL_HOSTS = { "imps.sampleads.example", "clicks.sampleads.example" };
	// A 1x1 transparent GIF.
	private static readonly byte[] PIXEL = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

	private readonly TcpListener listener;
	private readonly string folder;

	/// <summary>
	/// Each pixel hit as host and query, in the order they came.
	/// </summary>
	public readonly ConcurrentQueue<string> hits = new ConcurrentQueue<string>();

	public AdServer(int port, string folder)
	{
		this.folder = folder;
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Task.Run(Serve);
	}

	public int port
	{
		get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
	}

	public static void Main(string[] args)
	{
		AdServer server = new AdServer(int.Parse(args[0]), args[1]);
		Console.WriteLine("AdServer stand-in on 127.0.0.1:" + server.port + ", creatives from " + Path.GetFullPath(args[1]));
		Thread.Sleep(Timeout.Infinite);
	}

	private async Task Serve()
	{
		while (true)
		{
			TcpClient client = await listener.AcceptTcpClientAsync();
			_ = Task.Run(() => Answer(client));
		}
	}

	private void Answer(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			string[] requestLine = reader.ReadLine().Split(' ');
			string host = "localhost";
			string line;
			while (!string.IsNullOrEmpty(line = reader.ReadLine()))
			{
				if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
					host = line.Substring(5).Trim();
			}

			// Through a proxy setting the request names the whole URL; else the Host header gives the host.
			Uri uri = new Uri(new Uri("http://" + host), requestLine[1]);
			string type;
			byte[] body = Route(uri, out type);
			string head = (body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") +
				"\r\nContent-Type: " + type + "\r\nContent-Length: " + (body == null ? 0 : body.Length) +
				"\r\nConnection: close\r\n\r\n";
			stream.Write(Encoding.ASCII.GetBytes(head));
			if (body != null)
				stream.Write(body);
		}
	}

	private byte[] Route(Uri uri, out string type)
	{
		NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
		type = "application/json";
		if (uri.Host == ROUTER_HOST && uri.AbsolutePath == "/get_sizes")
		{
			return Json(new Dictionary<string, object> {
				{ "BannerSizes", Sizes("banner") },
				{ "InterstitialSizes", Sizes("interstitial") },
				{ "exchange_url", "http://" + EXCHANGE_HOST + "/ad" }
			});
		}
		if (uri.Host == EXCHANGE_HOST)
			return Exchange(query["size"], query["ad_type"] == "i" ? "interstitial" : "banner");

		string file = Path.Combine(folder, uri.AbsolutePath.TrimStart('/'));
		if (uri.Host == CREATIVE_HOST && File.Exists(file))
		{
			type = file.EndsWith(".gif") ? "image/gif" : "image/png";
			return File.ReadAllBytes(file);
		}
		if (PIXEL_HOSTS.Contains(uri.Host) && uri.AbsolutePath == "/pixel.gif")
		{
			Console.WriteLine("pixel " + uri.Host + uri.Query);
			hits.Enqueue(uri.Host + uri.Query);
			type = "image/gif";
			return PIXEL;
		}
		return null;
	}

	/// <summary>
	/// The creatives' sizes: widths from the widest, and for each width its heights, tallest first.
	/// </summary>
	private Dictionary<string, object> Sizes(string kind)
	{
		IEnumerable<IGrouping<int, int[]>> widths = Creatives(kind)
			.Select(file => Path.GetFileNameWithoutExtension(file).Split('x').Select(int.Parse).ToArray())
			.GroupBy(size => size[0]).OrderByDescending(group => group.Key);
		return new Dictionary<string, object> {
			{ "Widths", widths.Select(group => group.Key) },
			{ "Heights", widths.Select(group => group.Select(size => size[1]).OrderByDescending(height => height)) }
		};
	}

	private byte[] Exchange(string size, string kind)
	{
		string file = Creatives(kind).FirstOrDefault(creative => Path.GetFileNameWithoutExtension(creative) == size);
		if (file == null)
		{
			return Json(new Dictionary<string, object> {
				{ "status", "error" },
				{ "error_msg", "no " + kind + " ad of size " + size }
			});
		}

		string ad = kind + "/" + Path.GetFileName(file);
		string[] widthHeight = size.Split('x');
		return Json(new Dictionary<string, object> {
			{ "status", "ok" },
			{ "ads", new[] { new Dictionary<string, object> {
				{ "type", "image" },
				{ "width", int.Parse(widthHeight[0]) },
				{ "height", int.Parse(widthHeight[1]) },
				{ "creative_url", "http://" + CREATIVE_HOST + "/" + ad },
				{ "click_url", "http://www.advertiser.example/landing?ad=" + ad }
			} } }
		});
	}

	private IEnumerable<string> Creatives(string kind)
	{
		string dir = Path.Combine(folder, kind);
		return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
	}

	private static byte[] Json(object value)
	{
		return JsonSerializer.SerializeToUtf8Bytes(value);
	}
}
