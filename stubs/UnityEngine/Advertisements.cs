// Stand-in for Unity Ads (UnityEngine.Advertisements): a shown ad reports its result on the next frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Whether an ad is ready; tests set false for "no ad ready", the host takes ADS_READY=0.</summary>
        public static bool Ready = Environment.GetEnvironmentVariable("ADS_READY") != "0";

        public static bool IsReady(string placementId)
        {
            return Ready;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = Ready ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("Unity Ads: " + placementId + " " + result);
            Engine.Post(() => options.resultCallback(result));
        }
    }
}
