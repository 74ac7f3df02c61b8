/*
 * Serializable models mapped to JSON through JSONObject, JSONArray and JSONItem attributes, each
 * naming its key and type. They cover the saved app data (user info, session fragments and the
 * last ad server response) and the native and action ad sections of that response. Each field
 * starts as an empty string, zero, false, an empty array or a new object, so a freshly built model
 * holds no nulls.
 */
using System;
using Torlara.Utils;

namespace Torlara.Models
{
	using Device;
	using Torlara.Types;
	using UnityEngine;

	[Serializable]
	public class AppData
	{
		[JSONObject("user", typeof(UserInfo))]
		public UserInfo user = new UserInfo();

		/// <summary>
		/// A SessionFrag carries copies of user and response fields, filled in by
		/// FromAdServerResponse in Properties.
		/// </summary>
		[JSONArray("sessionFrags", typeof(SessionFrag))]
		public SessionFrag[] sessionFrags = new SessionFrag[0];

		[JSONObject("lastResponse", typeof(AdServerResponse))]
		public AdServerResponse lastResponse = new AdServerResponse();
	}

	[Serializable]
	public class UserInfo
	{
		[JSONItem("userSince", typeof(string))]
		public string userSince = "";


		[JSONItem("torlaraAdId", typeof(string))]
		public string torlaraAdId = "";
		

		[JSONItem("lastSessionTimestamp", typeof(string))]
		public string lastSessionTimestamp = "";

		/// <summary>
		/// Kept as a string like the other user fields, so any arithmetic on it needs parsing
		/// first.
		/// </summary>
		[JSONItem("clockAdjustment", typeof(string))]
		public string clockAdjustment = "";
	}

	[Serializable]
	public class ActionAd
	{
		/// <summary>
		/// Because these are const, they are not serialized fields and carry no JSON attribute.
		/// </summary>
		internal const string BROWSER = "BROWSER", NATIVE_CLICK = "NATIVE_CLICK";

		[JSONItem("mode", typeof(string))]
		public string mode = "";
		
		[JSONItem("onClickHandle", typeof(string))]
		public string onClickHandle = "";

        /// <summary>
        /// A targeting_link exists both here and on each Creative, so the action as a whole and
        /// each creative can carry one.
        /// </summary>
        [JSONItem("targeting_link", typeof(string))]
        public string targeting_link = "";

        /// <summary>
        /// Each creative's src is used as a download URL by GetImageAssetsDownloadMap.
        /// </summary>
        [JSONArray("creatives", typeof(ActionAd.Creative))]
		public ActionAd.Creative[] creatives = new ActionAd.Creative[0];

		[Serializable]
		public class Creative
		{
			[JSONItem("ratio", typeof(string))]
			public string ratio = "";

			[JSONItem("src", typeof(string))]
			public string src = "";

			[JSONItem("targeting_link", typeof(string))]
			public string targeting_link = "";
		}
	}

	[Serializable]
	public class NativeAd
	{
		/// <summary>
		/// FromAdServerResponse copies this value into SessionFrag.exposureCap.
		/// </summary>
		[JSONItem("exposureCap", typeof(float))]
		public float exposureCap = 0f;

		[JSONArray("creatives", typeof(NativeAd.Creative))]
		public NativeAd.Creative[] creatives = new NativeAd.Creative[0];

		[Serializable]
		public class Creative
		{
			[JSONItem("ratio", typeof(string))]
			public string ratio = "";

			[JSONItem("src", typeof(string))]
			public string src = "";
			
			[JSONItem("pixel_url", typeof(string))]
			public string pixel_url = "";
		}
	}

	[Serializable]
	public class AdServerResponse
	{
		[JSONItem("success", typeof(bool))]
		public bool success = false;

		[JSONItem("source", typeof(string))]
		public string source = "";

		[JSONItem("utc", typeof(string))]
		public string utc = "";

		[JSONItem("name", typeof(string))]
		public string name = "";
		
		[JSONItem("campaignId", typeof(string))]
		public string campaignId = "";

		/// <summary>
		/// serveId and campaignId are copied into each SessionFrag built from this response.
		/// </summary>
		[JSONItem("serveId", typeof(string))]
		public string serveId = "";

		[JSONItem("torlaraAdId", typeof(string))]
		public string torlaraAdId = "";

		[JSONItem("typeList", typeof(string))]
		public string[] typeList = new string[0];

		[JSONObject("native", typeof(NativeAd))]
		public NativeAd native = new NativeAd();

		[JSONObject("action", typeof(ActionAd))]
		public ActionAd action = new ActionAd();
	}

	[Serializable]
	public class SessionFrag
	{
		[JSONItem("mode", typeof(string))]
		public string mode = "";

        [JSONItem("developerId", typeof(string))]
        public string developerId = "";

        [JSONItem("gameId", typeof(string))]
		public string gameId = "";

		[JSONItem("sdkVersion", typeof(string))]
		public string sdkVersion = "";

		[JSONItem("campaignId", typeof(string))]
		public string campaignId = "";

		[JSONItem("serveId", typeof(string))]
		public string serveId = "";

		/// <summary>
		/// ReInit in Properties increments this for each new fragment of the same session.
		/// </summary>
		[JSONItem("fragmentIndex", typeof(int))]
		public int fragmentIndex = 0;

		[JSONItem("exposureCap", typeof(float))]
		public float exposureCap = 0f;

		[JSONItem("userSince", typeof(string))]
		public string userSince = "";

		/// <summary>
		/// Filled by FromAdServerResponse as a string of decimal digits for the current Unix time
		/// with the offset applied.
		/// </summary>
		[JSONItem("sessionTimestamp", typeof(string))]
		public string sessionTimestamp = "";

		[JSONItem("lastSessionTimestamp", typeof(string))]
		public string lastSessionTimestamp = "";

		/// <summary>
		/// ReInit sets sessionDuration and exposureDuration back to 0 for each new fragment.
		/// </summary>
		[JSONItem("sessionDuration", typeof(float))]
		public float sessionDuration = 0f;

		[JSONItem("exposureDuration", typeof(float))]
		public float exposureDuration = 0f;

		[JSONItem("platform", typeof(string))]
		public string platform = "";

		[JSONItem("platformAdId", typeof(string))]
		public string platformAdId = "";

		[JSONItem("platformVersion", typeof(string))]
		public string platformVersion = "";
		

		[JSONItem("torlaraAdId", typeof(string))]
		public string torlaraAdId = "";
	}
}
