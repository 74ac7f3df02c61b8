using UnityEngine;

namespace Torlara.Browser
{
    internal static class BrowserWrapper
    {
        /// <summary>
        /// Looks of the in-app browser; sizes are text, as the browser takes them.
        /// </summary>
        internal class DisplayOptions
        {
            internal bool displayURLAsPageTitle;
            internal bool hidesTopBar;
            internal string pageTitle;
            internal string titleFontSize;
            internal string backButtonText;
            internal string backButtonLeftRightMargin;
        }

        internal static void OpenURL(string url, DisplayOptions options)
        {
            // The desktop has no in-app browser, so the system browser shows the page.
            Console.Log("Opening " + url + " for \"" + options.pageTitle + "\"");
            Application.OpenURL(url);
        }
    }
}
