/*
 * Extension methods that connect the models. They fill a SessionFrag from an ad server response
 * together with Sdk, TorlaraDisk and device state, flatten it into a dictionary, reset it for the
 * next fragment, and build pairs of download URL and local path for image creatives.
 */
namespace Torlara.Models
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Device;
	using Torlara.Types;
	using Torlara.Utils;

	internal static class Properties
	{
		/// <summary>
		/// Only an empty userSince is filled, so later calls keep the first value.
		/// </summary>
		internal static void TrySetUserSince(this UserInfo user, string utc)
		{
			if (user.userSince.IsNullOrEmpty())
				user.userSince = utc;
		}

		internal static SessionFrag FromAdServerResponse(this SessionFrag frag, AdServerResponse adServerResponse)
		{
			// A null frag is replaced with a new object, so callers must use the return value
			// rather than their own variable.
			if (frag.IsNull())
				frag = new SessionFrag();

			frag.mode = Sdk.mode;
			frag.gameId = Sdk.config.gameId;
            frag.platform = Sdk.GetRuntimeEnvironment().ToString().ToLowerInvariant();
            frag.developerId = Sdk.config.devId;
			frag.torlaraAdId = TorlaraDisk.app.user.torlaraAdId;
			frag.sdkVersion = Sdk.version;
            frag.platformAdId = DeviceInfoBase.binding.uniqueId;
            frag.platformVersion = DeviceInfoBase.binding.platformVersion;
            frag.serveId = adServerResponse.serveId;
			frag.userSince = TorlaraDisk.app.user.userSince;
			frag.campaignId = adServerResponse.campaignId;
			frag.exposureCap = adServerResponse.native.exposureCap;
			// The "D" format applies only to integer types and produces plain digits without
			// separators.
			frag.sessionTimestamp = TimeUtil.GetUnixUtcNowUsingOffset().ToString("D");
			frag.TrySetLastSessionTimestamp(TorlaraDisk.app.user.lastSessionTimestamp);
			return frag;
		}

		/// <summary>
		/// Every SessionFrag field except mode is added, keyed by its JSON name, with the numeric
		/// fields boxed as their numeric types.
		/// </summary>
		internal static Dictionary<string, object> ToObjectDictionary(this SessionFrag session)
		{
			var dict = new Dictionary<string, object>();
			dict.Add("gameId", session.gameId);
			dict.Add("sdkVersion", session.sdkVersion);
            dict.Add("developerId", session.developerId);
            dict.Add("platform", session.platform);
			dict.Add("userSince", session.userSince);
			dict.Add("torlaraAdId", session.torlaraAdId);
			dict.Add("platformAdId", session.platformAdId);
			dict.Add("platformVersion", session.platformVersion);
			dict.Add("serveId", session.serveId);
			dict.Add("campaignId", session.campaignId);
			dict.Add("exposureCap", session.exposureCap);
			dict.Add("fragmentIndex", session.fragmentIndex);
			dict.Add("sessionDuration", session.sessionDuration);
			dict.Add("sessionTimestamp", session.sessionTimestamp);
			dict.Add("exposureDuration", session.exposureDuration);
			dict.Add("lastSessionTimestamp", session.lastSessionTimestamp);
			return dict;
		}

		internal static void ReInit(this SessionFrag frag)
		{
			// Identity fields are kept and the index advances, for example from 0 to 1, while both
			// durations restart at 0.
			frag.fragmentIndex++;
			frag.exposureDuration = 0f;
			frag.sessionDuration = 0f;
		}

		internal static void TrySetLastSessionTimestamp(this SessionFrag frag, string lastSessionTS)
		{
			// The field is always cleared first, so an empty argument wipes any earlier value.
			frag.lastSessionTimestamp = "";
			if (!lastSessionTS.IsNullOrEmpty())
				frag.lastSessionTimestamp = lastSessionTS;
		}

		internal static List<Pair<string, string>> GetImageAssetsDownloadMap(this AdServerResponse asr, string imageDirectory)
		{
			var map = new List<Pair<string,string>>();
			
			foreach(var creative in asr.native.creatives)
				asr.AddToDownloadMap(map, creative.src, imageDirectory);
			// Pads each section to seven entries. For example, three native creatives add four
			// "dummy" pairs, while eight creatives add none.
			for(int i = asr.native.creatives.Length; i < 7; i++)
				asr.AddToDownloadMap(map, "dummy", imageDirectory);

			foreach(var creative in asr.action.creatives)
				asr.AddToDownloadMap(map, creative.src, imageDirectory);
			for(int i = asr.action.creatives.Length; i < 7; i++)
				asr.AddToDownloadMap(map, "dummy", imageDirectory);
			
			return map;
		}

		private static void AddToDownloadMap(this AdServerResponse asr, List<Pair<string, string>> map, string url, string directory)
		{
			// The local path joins the directory with the file name taken from the URL, so every
			// "dummy" entry gets the same local path.
			map.Add(new Pair<string, string>(url, Path.Combine(directory, IO.GetFileNameFromPath(url))));
		}
	}
}
