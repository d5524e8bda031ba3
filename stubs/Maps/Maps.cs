// Stand-in for the maps service that the cashier's passenger transport asks (the real one can't be
// had here). It listens on 127.0.0.1 only and answers from its own small list of places (Places.xml,
// beside the program); any key is taken.
//
// Start: Maps.MapsServer.Start(port) in-process (port 0 = any free port; returns the port), or
// `dotnet run --project stubs/Maps [port]` (default $MAPS_PORT or 18093). The program reaches it through
// Options/Mobile@sMapsAddress ("http://127.0.0.1:PORT").
//
// Protocol (HTTP GET, answers text/xml):
//   /maps/api/place/autocomplete/xml?input=WORDS  -> AutocompletionResponse: status (OK, ZERO_RESULTS) and a
//        prediction (description, place_id) per place whose name and address hold every word (any case)
//   /maps/api/place/details/xml?placeid=ID        -> PlaceDetailsResponse: status (OK, NOT_FOUND), result
//        (place_id, name, formatted_address, geometry/location/lat, lng)
//   /maps/api/distancematrix/xml?origins=LAT,LNG&destinations=LAT,LNG -> DistanceMatrixResponse: status,
//        origin_address, destination_address (the nearest places' addresses), row/element: status, distance
//        (value in metres along the great circle, text), duration (value in seconds at 60 km/h, text)
//   /maps/api/geocode/xml?latlng=LAT,LNG          -> GeocodeResponse: status, result (formatted_address,
//        place_id) of the nearest place
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Maps;

public static class MapsServer
{
	static readonly CultureInfo s_pInvariant = CultureInfo.InvariantCulture;

	public static int Main(string[] aArguments)
	{
		int iPort = Start(aArguments.Length > 0 ? int.Parse(aArguments[0]) : DefaultPort());
		Console.WriteLine("Maps stand-in on http://127.0.0.1:" + iPort + "/");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public static int DefaultPort()
	{
		return int.Parse(Environment.GetEnvironmentVariable("MAPS_PORT") ?? "18093");
	}

	/// <summary>Starts the service on 127.0.0.1 at that port (0: any free one) and returns the port.</summary>
	public static int Start(int iPort)
	{
		if (iPort == 0)
		{
			TcpListener pFree = new TcpListener(IPAddress.Loopback, 0);
			pFree.Start();
			iPort = ((IPEndPoint)pFree.LocalEndpoint).Port;
			pFree.Stop();
		}
		HttpListener pListener = new HttpListener();
		pListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
		pListener.Start();
		new Thread(() => Run(pListener)) { IsBackground = true, Name = "Maps" }.Start();
		return iPort;
	}

	static void Run(HttpListener pListener)
	{
		while (pListener.IsListening)
		{
			HttpListenerContext pContext = pListener.GetContext();
			try
			{
				byte[] aAnswer = Encoding.UTF8.GetBytes(Answer(pContext.Request.Url.AbsolutePath, pContext.Request.QueryString.Get).ToString());
				pContext.Response.ContentType = "text/xml; charset=utf-8";
				pContext.Response.OutputStream.Write(aAnswer, 0, aAnswer.Length);
				pContext.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Maps: " + e.Message);
				try { pContext.Response.StatusCode = 400; pContext.Response.Close(); } catch (Exception) { }
			}
		}
	}

	static XElement[] Places()
	{
		return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Places.xml")).Root.Elements("Place").ToArray();
	}

	static double Coordinate(XElement pPlace, string sName)
	{
		return double.Parse((string)pPlace.Attribute(sName), s_pInvariant);
	}

	static string Description(XElement pPlace)
	{
		string sName = pPlace.Attribute("name").Value, sAddress = pPlace.Attribute("address").Value;
		return sAddress.StartsWith(sName) ? sAddress : sName + ", " + sAddress;
	}

	/// <summary>Metres along the great circle between two "lat,lng" points.</summary>
	static double Metres(double[] a, double[] b)
	{
		double f1 = a[0] * Math.PI / 180, f2 = b[0] * Math.PI / 180, df = f2 - f1, dl = (b[1] - a[1]) * Math.PI / 180;
		double h = Math.Sin(df / 2) * Math.Sin(df / 2) + Math.Cos(f1) * Math.Cos(f2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
		return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
	}

	static double[] Point(string sLatLng)
	{
		return sLatLng.Split(',').Select(s => double.Parse(s.Trim(), s_pInvariant)).ToArray();
	}

	static XElement Nearest(double[] aPoint)
	{
		return Places().OrderBy(p => Metres(aPoint, new[] { Coordinate(p, "lat"), Coordinate(p, "lng") })).First();
	}

	public static XElement Answer(string sPath, Func<string, string> pQuery)
	{
		switch (sPath.TrimEnd('/'))
		{
			case "/maps/api/place/autocomplete/xml":
				string[] aWords = (pQuery("input") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
				XElement[] aFound = Places().Where(p => aWords.Length > 0 && aWords.All(s => Description(p).Contains(s, StringComparison.OrdinalIgnoreCase))).ToArray();
				return new XElement("AutocompletionResponse", new XElement("status", aFound.Length > 0 ? "OK" : "ZERO_RESULTS"),
					aFound.Select(p => new XElement("prediction", new XElement("description", Description(p)), new XElement("place_id", p.Attribute("id").Value))));
			case "/maps/api/place/details/xml":
				XElement pPlace = Places().FirstOrDefault(p => p.Attribute("id").Value == pQuery("placeid"));
				if (pPlace == null) return new XElement("PlaceDetailsResponse", new XElement("status", "NOT_FOUND"));
				return new XElement("PlaceDetailsResponse", new XElement("status", "OK"), new XElement("result",
					new XElement("place_id", pPlace.Attribute("id").Value), new XElement("name", pPlace.Attribute("name").Value),
					new XElement("formatted_address", pPlace.Attribute("address").Value),
					new XElement("geometry", new XElement("location", new XElement("lat", pPlace.Attribute("lat").Value), new XElement("lng", pPlace.Attribute("lng").Value)))));
			case "/maps/api/distancematrix/xml":
				double[] aOrigin = Point(pQuery("origins")), aDestination = Point(pQuery("destinations"));
				double iMetres = Math.Round(Metres(aOrigin, aDestination)), iSeconds = Math.Round(iMetres / (60000.0 / 3600));
				return new XElement("DistanceMatrixResponse", new XElement("status", "OK"),
					new XElement("origin_address", Nearest(aOrigin).Attribute("address").Value), new XElement("destination_address", Nearest(aDestination).Attribute("address").Value),
					new XElement("row", new XElement("element", new XElement("status", "OK"),
						new XElement("duration", new XElement("value", (long)iSeconds), new XElement("text", Math.Round(iSeconds / 60) + " min")),
						new XElement("distance", new XElement("value", (long)iMetres), new XElement("text", (iMetres / 1000).ToString("0.0", s_pInvariant) + " km")))));
			case "/maps/api/geocode/xml":
				XElement pNearest = Nearest(Point(pQuery("latlng")));
				return new XElement("GeocodeResponse", new XElement("status", "OK"), new XElement("result",
					new XElement("formatted_address", pNearest.Attribute("address").Value), new XElement("place_id", pNearest.Attribute("id").Value)));
		}
		throw new Exception("Unknown request " + sPath);
	}
}
