/*
 * Looks up album cover art online and defines the application shell that starts on a loading page
 * and later switches to tabbed navigation. The constructor shows only the loading page, and
 * initApplication must run afterwards to build the interface object, tab holder and navigation
 * page on the first call, or to switch screens on later calls. Cover lookup runs from
 * searchArtist, which finds a release on MusicBrainz and passes its id to getAlbumCover, which
 * reads Cover Art Archive JSON through Covers, Images and Thumbnails. Network failures and
 * timeouts reach the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using FFImageLoading.Forms;
using System.Xml.Linq;
using System.Linq;

namespace App2
{
    /// <summary>
    /// Lower and upper limits of the FM and AM bands. The AM pair is on a far larger scale than the
    /// FM pair, so a value from one band can't be checked against the other band's limits.
    /// </summary>
    public class AppConstants
    {
        public const double FM_LOWER_FREQ = 87.5;
        public const double FM_UPPER_FREQ = 108;
        public const double AM_LOWER_FREQ = 522;
        public const double AM_UPPER_FREQ = 1620;
    }

    public class App : Application
    {
        public int pageActive = 1;
        public bool startupActive = true;
        public static float density;

        /// <summary>
        /// Static, so it outlives any one App instance. initApplication treats null as the sign
        /// that the main pages have not been built yet.
        /// </summary>
        public static MMUInterface _MMUInterface;

        public App2.Pages.TabPageHolder _TabPageHolder;
        public App2.Pages.Loading_Page _Loading_Page;
        public NavigationPage navPage;

        public bool BTconnected = false;
        public bool BTTryToConnect = false;
        public bool ShowDisconnectedScreen = false;
        public bool DeviceReconnected = false;

        bool isInitialized = false;
        public bool startupSkip = false;
        public NavigationPage nav;

        public static Task recTask;

        /// <summary>
        /// Only the loading page is shown here. Navigation exists once initApplication has run.
        /// </summary>
        public App()
        {
            _Loading_Page = new App2.Pages.Loading_Page();
            MainPage = _Loading_Page;
        }

        /// <summary>
        /// On the first call this builds the main pages. On later calls it switches to them, but
        /// only when no modal page covers the tab holder. Bluetooth initialisation runs on every
        /// call, in both branches.
        /// </summary>
        public void initApplication()
        {
            if (_MMUInterface == null)
            {
                _MMUInterface = new MMUInterface();
                _TabPageHolder = new App2.Pages.TabPageHolder();
                navPage = new NavigationPage(_TabPageHolder);
                navPage.BackgroundImage = "splash.png";
            }
            else
            {
                if (_TabPageHolder.Navigation.ModalStack.Count == 0)
                {
                    switchStartupScreen();
                }
            }
            DependencyService.Get<BluetoothDep>().BluetoothInit();
            // Only on iOS is the RFCOMM connection started right away. Other platforms are not
            // connected here.
            if (Device.OS == TargetPlatform.iOS)
            {
                ConnectRfComm();
            }
        }

        public void ConnectRfComm()
        {
            DependencyService.Get<BluetoothDep>().BluetoothConnectRfComm();
        }

        /// <summary>
        /// Page changes are posted to the main thread. The top modal page is popped without
        /// awaiting, and MainPage is replaced only if it is not already the navigation page, so
        /// repeated calls do nothing more.
        /// </summary>
        public void switchStartupScreen()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_TabPageHolder.Navigation.ModalStack.Count > 0)
                {
                    _TabPageHolder.Navigation.PopModalAsync();
                }
                if (MainPage != navPage)
                {
                    try
                    {
                        MainPage = navPage;
                        // Drops the App's reference to the loading page once navigation has taken
                        // over.
                        _Loading_Page = null;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            });
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }

    /// <summary>
    /// Preserve keeps all members through linking so that Json.NET can set them by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Covers
    {
        [JsonProperty("images")]
        public List<Images> images;

        [JsonProperty("release")]
        public string release { get; set; }

        /// <summary>
        /// The list starts empty, so a reply without an images key still gives a usable Count of
        /// zero.
        /// </summary>
        public Covers()
        {
            images = new List<Images>();
        }
    }

    [Preserve(AllMembers = true)]
    public class Images
    {
        [JsonProperty("approved")]
        public bool approved { get; set; }

        [JsonProperty("image")]
        public string image { get; set; }

        [JsonProperty("types")]
        public List<string> types { get; set; }

        [JsonProperty("back")]
        public bool back { get; set; }

        [JsonProperty("front")]
        public bool front { get; set; }

        [JsonProperty("comment")]
        public string comment { get; set; }

        [JsonProperty("edit")]
        public long edit { get; set; }

        [JsonProperty("id")]
        public long id { get; set; }

        [JsonProperty("thumbnails")]
        public Thumbnails thumbnails { get; set; }

        /// <summary>
        /// Defaults that stay in place when the JSON leaves out types or thumbnails.
        /// </summary>
        public Images()
        {
            types = new List<string>();
            thumbnails = new Thumbnails();
        }
    }

    [Preserve(AllMembers = true)]
    public class Thumbnails
    {
        [JsonProperty("small")]
        public string small { get; set; }

        [JsonProperty("large")]
        public string large { get; set; }
    }

    /// <summary>
    /// imageURL stays null when no release is found, and is an empty string when a release has no
    /// cover.
    /// </summary>
    class CoverAnswer
    {
        public string imageURL;
        public string Album;
        public string Artist;
    }

    class CoverProcessor
    {

        /// <summary>
        /// Album and artist are copied into the answer before any request, so they come back even
        /// when no image is found.
        /// </summary>
        public async static Task<CoverAnswer> searchArtist(string Title, string Album, string Interpret)
        {
            CoverAnswer response = new CoverAnswer();
            response.Album = Album;
            response.Artist = Interpret;

            string uri = "";
            int counter = 0;
            try
            {
                // The artist is quoted as a phrase (%22 ... %22) while the album is a loose term.
                // HtmlDecode turns entities such as &amp; back into characters, and EscapeDataString
                // encodes them for the query, so &, # and + stay part of the names.
                uri = "http://musicbrainz.org/ws/2/release?query=artist:%22" + Uri.EscapeDataString(System.Net.WebUtility.HtmlDecode(Interpret)) 
                    + "%22%20AND%20release:" + Uri.EscapeDataString(System.Net.WebUtility.HtmlDecode(Album));

                using HttpClient _httpClient = new HttpClient(new HttpClientHandler());
         
                _httpClient.DefaultRequestHeaders.UserAgent.Add(System.Net.Http.Headers.ProductInfoHeaderValue.Parse("QUARIREX.MediaBox"));
                // Two-second limit per request. A timeout surfaces as TaskCanceledException and
                // ends the whole search.
                _httpClient.Timeout = TimeSpan.FromSeconds(2);
                var finalUri = new Uri(uri);
                // Repeats the same request while the reply contains an error element.
                while (true)
                {
                    HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, finalUri);
                    using HttpResponseMessage httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage);
                    string result = await httpResponseMessage.Content.ReadAsStringAsync();

                    counter++;
                    if (counter > 5)
                    {
                        throw new Exception("Server Busy");
                    }

                    // A 200 ms pause follows every response, including one that will be parsed, so
                    // a success also costs this wait.
                    await Task.Delay(200);

                    // The check runs only after a read, so at most five requests are parsed; the
                    // sixth pass throws "Server Busy" before its body is inspected. Only an error
                    // element counts, not the word error in a title.
                    if (result.IndexOf("<error") > 0)
                        continue;
                    

                    // Matching on LocalName ignores the XML namespace. The first release element
                    // anywhere in the reply is taken.
                    XElement title = XDocument.Parse(result).Descendants().FirstOrDefault(p => p.Name.LocalName == "release");

                    // No match means no release, so the answer returns with imageURL still null.
                    if (title == null)
                        return response;
                        
                    // The first attribute of the release element is taken as its id.
                    string id = title.FirstAttribute.Value;

                    // An empty id skips the cover request, and imageURL stays null.
                    if (id != null && id != "")
                    {
                        response.imageURL = await getAlbumCover(id);
                    }
                    return response;
                }
            }
            catch (TaskCanceledException e)
            {
                // Both handlers rethrow unchanged, so callers see the original exception type.
                throw;
            }
            catch (Exception e)
            {
                throw;
            }
        }



        private class testExc : Exception
        {
        }

        /// <summary>
        /// Searches for artists by quoted name and returns the first attribute of the first artist
        /// element, with a one-second limit.
        /// </summary>
        private static async Task<string> getArtistID(string Artist)
        {
            String uri = "http://musicbrainz.org/ws/2/artist?query=\"" + Uri.EscapeDataString(System.Net.WebUtility.HtmlDecode(Artist)) + "\"";

            using HttpClient _httpClient = new HttpClient(new HttpClientHandler());
            
            _httpClient.DefaultRequestHeaders.UserAgent.Add(System.Net.Http.Headers.ProductInfoHeaderValue.Parse("QUARIREX.MediaBox"));
            _httpClient.Timeout = new TimeSpan(0, 0, 1);    
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(uri));
            using HttpResponseMessage httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage);
            string result = await httpResponseMessage.Content.ReadAsStringAsync();
            // FirstOrDefault yields null when no artist element exists, and the id is then null.
            return XDocument.Parse(result).Descendants().FirstOrDefault(p => p.Name.LocalName == "artist")?.FirstAttribute.Value;
        }

        private static async Task<string> getAlbumCover(string id)
        {
            // The trailing slash asks the archive for the release's JSON listing, not for an
            // image.
            String uri = "http://coverartarchive.org/release/" + id + "/";
 
            using HttpClient _httpClient = new HttpClient(new HttpClientHandler());
            _httpClient.DefaultRequestHeaders.UserAgent.Add(System.Net.Http.Headers.ProductInfoHeaderValue.Parse("QUARIREX.MediaBox"));
            // One-second limit. A timeout throws to searchArtist, which rethrows it.
            _httpClient.Timeout = new TimeSpan(0, 0, 1);            
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(uri));
            using HttpResponseMessage httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage);
            // A release without cover art is answered with not found: no image, as for an empty list.
            if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                return "";
            string result = await httpResponseMessage.Content.ReadAsStringAsync();

            try
            {
                // For example, a listing with three images returns the small thumbnail of the
                // first one, whatever its front or back flags.
                var covers = JsonConvert.DeserializeObject<Covers>(result);
                if (covers.images.Count > 0)
                {
                    // Can be null if that image's JSON has no small thumbnail.
                    return covers.images[0].thumbnails.small;
                }
            }
            catch (Exception e)
            {
                throw;
            }
            // Reached when the images list is empty, which gives the same result as a not found
            // reply.
            return "";
        }
    }
}
