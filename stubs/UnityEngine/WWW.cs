// Stand-in for Unity's WWW.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    // Reads a file:// or http(s):// URL in the background; the result arrives at the start of a later frame.
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient http = new HttpClient();

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }

        public string text
        {
            get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public WWW(string url)
        {
            this.url = url;
            Fetch(url, (data, fault) =>
            {
                bytes = data;
                error = fault;
                // Progress stays 0 until the download ends and then jumps to 1, unlike Unity,
                // which reports progress along the way.
                progress = 1;
                isDone = true;
            });
        }

        // A texture that gets no image becomes Unity's 8x8 placeholder size.
        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (!texture.LoadImage(bytes))
                texture.Resize(8, 8);
        }

        internal static void Fetch(string url, Action<byte[], string> done)
        {
            byte[] data = null;
            string fault = null;
            Engine.Background(() =>
            {
                try
                {
                    Uri uri = new Uri(url);
                    if (uri.IsFile)
                        data = File.ReadAllBytes(uri.LocalPath);
                    else
                    {
                        using (HttpResponseMessage response = http.GetAsync(uri).GetAwaiter().GetResult())
                        {
                            data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                            if (!response.IsSuccessStatusCode)
                                fault = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    fault = e.Message;
                }
            }, () => done(data, fault));
        }
    }
}
