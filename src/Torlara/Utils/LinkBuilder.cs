using System;
using System.Globalization;

namespace Torlara.Utils
{
    /// <summary>
    /// Fills the placeholders of an ad link, e.g. "[torlara_game_id]", with escaped values.
    /// </summary>
    internal class LinkBuilder
    {
        private string url;

        internal LinkBuilder(string url)
        {
            this.url = url ?? "";
        }

        /// <summary>
        /// Replaces every occurrence of the placeholder; fallback stands in for a null or empty
        /// value.
        /// </summary>
        internal void Fill(string placeholder, object value, string fallback)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
                text = fallback ?? "";
            url = url.Replace(placeholder, Uri.EscapeDataString(text));
        }

        internal string GetFilledUrl()
        {
            return url;
        }
    }
}
