// Stand-in for the ad network's HTTP service (ad requests, session and click reports).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace AdNetwork
{
    /// <summary>
    /// Serves /v5/get (a campaign built from the posted form), /v5/session and /v5/clickResponse
    /// (kept in Sessions and Clicks), /v5/img/*.png (a blank image) and /v5 (200).
    /// </summary>
    public static class AdNetworkServer
    {
        static readonly string[] ratios = { "1x1", "6x5", "6x1", "2x1", "2x3", "3x1", "1x3" };
        static readonly byte[] blankPng = new UnityEngine.Texture2D(1, 1).EncodeToPNG();

        static HttpListener listener;
        static string root;

        public static readonly List<NameValueCollection> Sessions = new List<NameValueCollection>();
        public static readonly List<NameValueCollection> Clicks = new List<NameValueCollection>();

        /// <summary>Listens on the host and port of baseUrl, e.g. http://127.0.0.1:5071.</summary>
        public static void Start(string baseUrl)
        {
            Stop();
            var uri = new Uri(baseUrl);
            root = "http://" + uri.Host + ":" + uri.Port;
            lock (Sessions) Sessions.Clear();
            lock (Clicks) Clicks.Clear();
            var l = new HttpListener();
            l.Prefixes.Add(root + "/");
            l.Start();
            listener = l;
            new Thread(() => Serve(l)) { IsBackground = true }.Start();
        }

        public static void Stop()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
        }

        static void Serve(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                string text;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(text);

                byte[] body = new byte[0];
                if (path == "/v5/get") body = Encoding.UTF8.GetBytes(Campaign(form));
                else if (path == "/v5/session") body = Keep(Sessions, "session", form);
                else if (path == "/v5/clickResponse") body = Keep(Clicks, "clickResponse", form);
                else if (path.StartsWith("/v5/img/")) { body = blankPng; ctx.Response.ContentType = "image/png"; }
                else if (path != "/v5") ctx.Response.StatusCode = 404;

                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("[AdNetwork] " + e.Message);
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        static byte[] Keep(List<NameValueCollection> list, string route, NameValueCollection form)
        {
            lock (list) list.Add(form);
            var line = new StringBuilder("[AdNetwork] " + route + ":");
            foreach (string key in form) line.Append(' ').Append(key).Append('=').Append(form[key]);
            Console.WriteLine(line);
            return Encoding.UTF8.GetBytes("{\"success\":true}");
        }

        /// <summary>
        /// One campaign per game; the serve id follows the whole request, the ad id the device
        /// unless the client already has one.
        /// </summary>
        static string Campaign(NameValueCollection form)
        {
            string campaignId = "c" + Hash(form["gameId"]);
            string torlaraAdId = string.IsNullOrEmpty(form["torlaraAdId"]) ? "t" + Hash(form["platformAdId"]) : form["torlaraAdId"];
            var native = new List<object>();
            var action = new List<object>();
            foreach (string ratio in ratios)
            {
                string image = root + "/v5/img/" + campaignId + "_" + ratio;
                native.Add(new { ratio, src = image + "_n.png", pixel_url = image + "_n.png" });
                action.Add(new { ratio, src = image + "_a.png", targeting_link = "" });
            }
            return JsonSerializer.Serialize(new
            {
                success = true,
                source = "adnetwork",
                utc = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(),
                name = "Campaign " + campaignId,
                campaignId,
                serveId = "s" + Hash(form.ToString()),
                torlaraAdId,
                typeList = new[] { "native", "action" },
                native = new { exposureCap = 600f, creatives = native },
                action = new
                {
                    mode = "BROWSER",
                    onClickHandle = "",
                    targeting_link = root + "/v5/landing?click=[torlara_click_id]&game=[torlara_game_id]&ad=[torlara_ad_id]&ts=[torlara_time_stamp]",
                    creatives = action
                }
            });
        }

        static string Hash(string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return Convert.ToHexString(hash, 0, 6).ToLowerInvariant();
        }
    }
}
