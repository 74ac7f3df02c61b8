/// <summary>
/// Container for Api Calls. Editing links here may require further editing of code
/// </summary>
namespace Torlara.Glossary
{
  /// <summary>
  /// The ad report and ad request routes come in a v5 and a test pair. Code that picks between them
  /// relies on the two strings in each pair being kept in step.
  /// </summary>
  internal static class ApiRouteGlossary
  {
    /// <summary>
    /// The ad network's address: the ADNETWORK_URL setting, or else the network's own.
    /// </summary>
    internal static readonly string apiBase = (System.Environment.GetEnvironmentVariable("ADNETWORK_URL") ?? "https://api.adnetwork.example").TrimEnd('/');

    /// <summary>
    /// Connectivity check
    /// </summary>
    internal static readonly string pingApi = apiBase + "/v5";

    // Api Calls

    /// <summary>
    /// AD report-back url (success) 
    /// </summary>
    internal static readonly string adReportApi = apiBase + "/v5/session";

    /// <summary>
    /// Test AD report-back url (success) 
    /// </summary>
    internal const string testAdReportApi = "https://api.adnetwork.example/test/session";

    /// <summary>
    /// Production Ad request AAPI. Use for normal mode.
    /// </summary>
    internal static readonly string adRequestApi = apiBase + "/v5/get";

    /// <summary>
    /// Test Ad Request API. Use for test / debug
    /// </summary>
    internal const string testAdRequestApi = "https://api.adnetwork.example/test/get";

    /// <summary>
    /// AD Video Result report-back
    /// </summary>
    internal static readonly string videoReportApi = apiBase + "/v5/videoSession";

    /// <summary>
    /// Handles Clicks on image Ads as it is a browser-based redirection job.
    /// </summary>
    internal static readonly string clickResponseApi = apiBase + "/v5/clickResponse";

    // Other Links
    internal const string telegramBotApiBase = "https://api.telegram.org/bot<BOT_TOKEN>/sendmessage?chat_id=<CHAT_ID>&text=";
  }
}
