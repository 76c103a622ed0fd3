// Stand-in for the two web services that CoverProcessor asks (the release search and the cover
// archive): an HTTP server on loopback that the app reaches as its HTTP proxy, so the addresses
// in App.cs stay. It answers release searches (XML) and cover lists (JSON) from web.json and
// serves the thumbnails it hands out; a release marked NoCover has no cover art (not found).
// Settings: WEB_PORT (default 7080), WEB_DATA (default web.json beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebServices
{
    public class Release
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Id { get; set; }
        public bool NoCover { get; set; }
    }

    public class WebData
    {
        public List<Release> Releases { get; set; }
    }

    public class CoverServer
    {
        private readonly WebData data;
        private TcpListener listener;

        public CoverServer(WebData data)
        {
            this.data = data;
        }

        public static void Main()
        {
            string file = Environment.GetEnvironmentVariable("WEB_DATA") ?? Path.Combine(AppContext.BaseDirectory, "web.json");
            int port = int.Parse(Environment.GetEnvironmentVariable("WEB_PORT") ?? "7080");
            new CoverServer(JsonSerializer.Deserialize<WebData>(File.ReadAllText(file))).Start(port);
            Console.WriteLine("Web services: proxy on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine();
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    Uri uri = new Uri(requestLine.Split(' ')[1]);
                    string type;
                    byte[] body = answer(uri, out type);
                    string head = body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                        : "HTTP/1.1 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    if (body != null)
                        stream.Write(body);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Web services: " + e.Message);
                }
            }
        }

        private byte[] answer(Uri uri, out string type)
        {
            type = "application/xml";
            if (uri.AbsolutePath == "/ws/2/release")
            {
                // Unlike the MusicBrainz search, which scores loose matches over its whole
                // catalogue, this stub only takes a query of the exact form artist:"…" AND
                // release:…, compares both names in full, ignoring case, with web.json, and lists
                // at most one release.
                Match query = Regex.Match(System.Web.HttpUtility.ParseQueryString(uri.Query)["query"] ?? "", "artist:\"(.*)\" AND release:(.*)$");
                Release release = data.Releases.FirstOrDefault(r => query.Success
                    && r.Artist.Equals(query.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                    && r.Album.Equals(query.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
                string list = release == null ? "<release-list count=\"0\" offset=\"0\"/>"
                    : "<release-list count=\"1\" offset=\"0\"><release id=\"" + release.Id + "\"><title>" + WebUtility.HtmlEncode(release.Album) + "</title></release></release-list>";
                return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><metadata xmlns=\"http://musicbrainz.org/ns/mmd-2.0#\">" + list + "</metadata>");
            }
            Match cover = Regex.Match(uri.AbsolutePath, "^/release/([^/]+)/(front-250.png)?$");
            if (!cover.Success || !data.Releases.Any(r => r.Id == cover.Groups[1].Value && !r.NoCover))
                return null;
            if (cover.Groups[2].Success)
            {
                type = "image/png";
                // The real archive serves each release's own scan; here every release that has
                // cover art gets the same fixed image.
                return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
            }
            type = "application/json";
            string small = "http://" + uri.Host + "/release/" + cover.Groups[1].Value + "/front-250.png";
            return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { images = new[] { new { front = true, thumbnails = new { small } } }, release = "http://musicbrainz.org/release/" + cover.Groups[1].Value }));
        }
    }
}
