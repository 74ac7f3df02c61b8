namespace Torlara.Utils
{
    internal static class IO
    {
        /// <summary>
        /// The last path segment of an url, without query or fragment: ".../x/img.png?v=1" gives
        /// "img.png". Never a separator or a dot segment.
        /// </summary>
        internal static string GetFileNameFromPath(string url)
        {
            if (url == null)
                return "";

            int end = url.IndexOfAny(new char[] { '?', '#' });
            if (end >= 0)
                url = url.Substring(0, end);

            string name = url.Substring(url.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            return name == "." || name == ".." ? "" : name;
        }
    }
}
