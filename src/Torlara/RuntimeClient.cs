/*
 * Runs one ad session against the ad server. Sdk creates a RuntimeClient and calls
 * InitInOnlineMode or InitInOfflineMode, which get an AdServerResponse either by request or from
 * the copy saved on disk. An online response is parsed, checked and turned into m_SessionFrag
 * before BeginSDKOperations reports ads as available and queues the image downloads and the upload
 * of stored fragments. m_SessionFrag then gathers exposure time, and on pause or quit it is
 * uploaded or appended to TorlaraDisk.app.sessionFrags for a later start. Clicks on action ads
 * build a filled clickout link, report it, then open it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Globalization;

using UnityEngine;
using UnityEngine.Networking;

using Torlara.Device;
using Torlara.Engine;
using Torlara.Net;
using Torlara.Glossary;
using Torlara.Models;
using static Torlara.Models.ActionAd;
using Torlara.Utils;
using Torlara.Types;
using Torlara.QA;
using Torlara.Browser;

namespace Torlara{

	internal class RuntimeClient {
		/// <summary>
		/// Current session fragment, null until FromAdServerResponse builds it; the pause and
		/// exposure methods check for null before using it.
		/// </summary>
		SessionFrag m_SessionFrag;
		/// <summary>
		/// Set by parsing an online reply or by loading the saved one; the methods below read it
		/// without a null check, so an init path must have set it first.
		/// </summary>
		AdServerResponse m_AdServerResponse;

		internal void InitInOnlineMode(){
			RequestServerForAds();
		}

		internal void InitInOfflineMode(){
			// Only a saved response whose success flag was true is reused; otherwise the client
			// returns without reporting availability.
			if(TorlaraDisk.app.lastResponse.IsNull() || TorlaraDisk.app.lastResponse.success.IsFalse()){
				Console.Log("No offline stored campaigns found. The SDK will operate if connection with server is established.");
				return;
			}

			m_AdServerResponse = TorlaraDisk.app.lastResponse;
			UseAdServerResponseOffline();
		}

		internal void ReInit(){
			LifecycleHelper.ReInit();
			// A fragment exists only after an online or offline start, so a resume before that
			// rebuilds nothing here.
			if(m_SessionFrag.IsNotNull()) Properties.ReInit(m_SessionFrag);
		}
			
		private void RequestServerForAds(){

			Console.Log("Requesting Torlara server for ads...");

			WebFormCall request = ApiCallPresets.CreateAdRequestCall("adrequest", new StubConfiguration());
			// A reply must both parse and validate before it is used, and every failure path ends
			// in OnAdRequestFail.
			request.Send(10000, 2, (result)=>{
				if(result.success){
					Console.Log("Server response received in " + result.duration + " ms.");
					Console.PrivateLog("Response : " + result.response.FormatJson()); 

					if(ParseAdServerResponse(result.response).IsFalse()){
						OnAdRequestFail();
						return;
					}

					if(ValidateAdServerResponse().IsFalse()){
						OnAdRequestFail();
						return;
					}

					UseAdServerResponseOnline();

				}else{
					Console.Error("Ad request had error or timed-out : \n" + result.response);
					OnAdRequestFail();
				}
			});
		}

		/// <summary>
		/// Returns false instead of throwing, so any JSON error is routed to OnAdRequestFail; a
		/// failed parse leaves the previous m_AdServerResponse in place.
		/// </summary>
		private bool ParseAdServerResponse(string response){
			try{
				m_AdServerResponse = Utils.JSON.Deserialize<AdServerResponse>(response);
				return true;
			}catch(Exception e){

				Console.Error("Could not parse server response contents. The response data may be currupted.");
				Console.PrivateLog("Error:\n" + e.Print());

				return false;
			}
		}

		/// <summary>
		/// Builds the session fragment first, then rejects the response if its success flag is
		/// false, if its campaign id resolves outside the image asset directory, or if no exposure
		/// is left for the campaign.
		/// </summary>
		private bool ValidateAdServerResponse(){
			
			try{
				m_SessionFrag = Models.Properties.FromAdServerResponse(m_SessionFrag, m_AdServerResponse);
			}catch(Exception e){
				
				Console.Error("Could not create session fragment from ad server response!");
				Console.PrivateLog("Error:\n" + e.Print());
				return false;
			}

			if(m_AdServerResponse.success.IsFalse()){
				Console.Error("Server response success flag is false.");
				return false;
			}

			// The campaign id later becomes a folder under imageAssetDir, so an id such as "../x"
			// or an absolute path that resolves elsewhere is refused here.
			if(IsInsideDirectory(TorlaraDisk.imageAssetDir, m_AdServerResponse.campaignId).IsFalse()){
				Console.Error("Server response contains an invalid campaign id.");
				return false;
			}



			// Subtracts exposure already spent on this campaign in fragments still waiting on
			// disk: a cap of 60 with stored fragments of 25 and 20 for the same campaign leaves
			// 15.
			if(TorlaraDisk.app.sessionFrags.IsNotNull()){
				foreach(var frag in TorlaraDisk.app.sessionFrags){
					if(frag.campaignId.Equals(m_AdServerResponse.campaignId))
						m_SessionFrag.exposureCap -= frag.exposureDuration;
				}
			}

			if(m_SessionFrag.exposureCap <= 0){
				Console.Log("This campaign has reached its daily limit on this device.");
				return false;
			}

			return true;
		}

		private void UseAdServerResponseOffline(){
			// Restores the clock offset saved by the last online start; long.Parse throws if the
			// stored text is not a whole number.
			TimeUtil.SetOffset(long.Parse(TorlaraDisk.app.user.clockAdjustment));
			m_SessionFrag = Properties.FromAdServerResponse(m_SessionFrag, m_AdServerResponse);
			BeginSDKOperations();
		}

		private void UseAdServerResponseOnline(){
			// The server timestamp must sync the clock before GetOffset saves the offset for later
			// offline starts.
			TimeUtil.SyncUsingTimestamp(m_AdServerResponse.utc);
			TorlaraDisk.app.user.torlaraAdId = m_AdServerResponse.torlaraAdId;
			TorlaraDisk.app.user.clockAdjustment = TimeUtil.GetOffset().ToString();
			Properties.TrySetUserSince(TorlaraDisk.app.user, m_AdServerResponse.utc);
			m_SessionFrag.torlaraAdId = TorlaraDisk.app.user.torlaraAdId;
			m_SessionFrag.userSince = TorlaraDisk.app.user.userSince;

			// Kept so InitInOfflineMode can reuse this response when the server is unreachable; it
			// reaches disk when TorlaraDisk.Save runs.
			TorlaraDisk.app.lastResponse = m_AdServerResponse;

			BeginSDKOperations();
		}

		/// <summary>
		/// Shared by both start paths: creates the campaign folders, reports ads as available, then
		/// queues the asset fetch and the stored-fragment upload, in that order, as one job.
		/// </summary>
		private void BeginSDKOperations(){
			TorlaraDisk.EnsureCampaignDirectories(m_AdServerResponse.campaignId);

			Sdk.SendAdAvailabilityCallback(true);
			Sdk.SetState(Sdk.State.InOperation);

			Console.Log("Ads are available. Downloading TORLARA ad files");
			Sdk.SetState(Sdk.State.InOperation);

			JobQueue.Add(() => {
				FetchCampaignImageAssets();
				UploadStoredSessions();
			});
		}

		/// <summary>
		/// Sdk invokes the availability callback only once, so this reaches the game only if no
		/// earlier report was made.
		/// </summary>
		private void OnAdRequestFail(){
			Sdk.SetState(Sdk.State.Failed);
			Sdk.SendAdAvailabilityCallback(false);
		}

		/// <summary>
		/// Clears the disk list before uploading, then puts back any fragment whose upload fails,
		/// so the next save keeps only the fragments not yet uploaded.
		/// </summary>
		private	void UploadStoredSessions(){
			var fragsFromDisk = TorlaraDisk.app.sessionFrags;
			TorlaraDisk.app.sessionFrags = null;
			if(fragsFromDisk.IsNull()) return;

			int storedFragCount = fragsFromDisk.Length;
			int deletionIndex = 0;
			int successCount = 0;
			int failureCount = 0;

			for(int i = 0; i < storedFragCount; i++){
				// Held in a local so each callback re-adds its own fragment; the loop variable i
				// is shared by all iterations.
				SessionFrag frag = fragsFromDisk[i];
				WebFormCall request = ApiCallPresets.CreateSessionUploadCall("storedsessionupload" + i, fragsFromDisk[i], new StubConfiguration());
				request.Send(5000, 1, (result) => {

					if(result.success) {
						successCount++;
					}else{
						failureCount++;
						deletionIndex++;
						lock(fragsFromDisk) TorlaraDisk.app.sessionFrags = TorlaraDisk.app.sessionFrags.Add(frag);
					}

					// The counters are shared by all callbacks, so the summary logs once, when the
					// last reply arrives, e.g. "3 of 4" after one failure.
					if(failureCount + successCount == storedFragCount){
						Console.PrivateLog(successCount + " of " + storedFragCount + " stored session fragments successfully uploaded.");
					}
				});
			}
		}

		/// <summary>
		/// Each entry of the download map is skipped if its source is empty or "dummy" or its
		/// destination leaves the campaign folder, reused if the file already exists, and otherwise
		/// downloaded and added to AdCache under its tag.
		/// </summary>
		private void FetchCampaignImageAssets(){
			if(IsInsideDirectory(TorlaraDisk.imageAssetDir, m_AdServerResponse.campaignId).IsFalse()){
				Console.Error("Campaign id does not map to a directory inside the image asset directory.");
				return;
			}

			string dirCampaignImage = System.IO.Path.Combine(TorlaraDisk.imageAssetDir, m_AdServerResponse.campaignId);
			List< Pair<string, string> > downloadMap = Properties.GetImageAssetsDownloadMap(m_AdServerResponse, dirCampaignImage);

			for(int i = 0; i < downloadMap.Count; ++i){
				string source = downloadMap[i].First;

				string dest = downloadMap[i].Second;

				// Tags are paired with map entries by position, so the glossary order must match
				// the order GetImageAssetsDownloadMap returns.
				string tag = CreativeTagGlossary.tags[i];

				if(source.IsNullOrEmpty() || source == "dummy") continue;

				// Checks each destination on its own, apart from the campaign id check above.
				if(IsInsideDirectory(dirCampaignImage, dest).IsFalse()){
					Console.Error("Image with tag " + tag + " has a destination outside the campaign directory.");
					continue;
				}

				// A pixel request goes out only for indexes below the smaller of 7 and the native
				// creative count, and it is sent even when the image is already on disk.
				if(i < Mathf.Min(7, m_AdServerResponse.native.creatives.Length))
					new CoRoutine( PingUrl(m_AdServerResponse.native.creatives[i].pixel_url) ).Start();     

				if(File.Exists(dest)){
					AdCache.AddImage(tag, dest);
					Console.PrivateLog("Image with tag " + tag + " found on disk");
					continue;
				}

				// The tag travels as metadata and comes back as result.meta, which keys the image
				// in AdCache.
				FileDownloader fileDownload = FileDownloader.Create(tag, source, dest);
				fileDownload.Download((result) => {
					if(result.success) {
						AdCache.AddImage(result.meta, result.dest);
						Console.PrivateLog("Downloadad image with tag " + result.meta);
					}
					else Console.Error("Failed to download image with tag " + result.meta + ".\nIssue :" + result.response);

				}, 30000, 1);
			}
		}

		/// <summary>
		/// Resolves both paths to absolute form and compares them ordinally; the root gets exactly
		/// one trailing separator so a sibling like /assets2 does not match /assets. An absolute
		/// path replaces baseDir in Combine and passes only if it lies under root, and any
		/// exception from a malformed path counts as outside.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string path){
			try{
				string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
				root = root.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir ?? "", path));
				return full.StartsWith(root, StringComparison.Ordinal);
			}catch(Exception){
				return false;
			}
		}

		/// <summary>
		/// Sends a GET to the URL and ignores the reply; the using block disposes the request once
		/// it finishes.
		/// </summary>
		System.Collections.IEnumerator PingUrl(string url){
			using(UnityWebRequest www = UnityWebRequest.Get(url)){
				yield return www.Send();
			}
		}

		/// <summary>
		/// Picks the action creative whose ratio appears in the click's source tag, taking the
		/// creative's own link over the campaign-wide one. If several match, the last one wins; if
		/// none match, url stays empty and is still reported.
		/// </summary>
		internal void OnActionAdClick(string sourceTag){
			string clickoutUrl = "";

			string url = "";

			foreach(Creative creative in m_AdServerResponse.action.creatives){
				// The ratio is lowercased but sourceTag is not, so the tag must already hold the
				// ratio in lower case.
				if(!sourceTag.Contains(creative.ratio.ToLowerInvariant()))
					continue;

				if(creative.targeting_link.IsNullOrEmpty())
					clickoutUrl = m_AdServerResponse.action.targeting_link;
				else
					clickoutUrl = creative.targeting_link;
				
				url = BuildActionLink(new LinkBuilder(clickoutUrl));
			}

			WebFormCall linkLog = ApiCallPresets.CreateLinkReportCall("", m_AdServerResponse, url, sourceTag, new StubConfiguration());
			// The link is opened only after the report succeeds; a failed report opens nothing.
			linkLog.Send(3000, 1, (result) => {
				if(result.success) {
					JobQueue.Add(() => {
						string mode = m_AdServerResponse.action.mode;
						// BROWSER opens the in-app web view and NATIVE_CLICK the system browser;
						// any other mode opens nothing.
						if(mode == ActionAd.BROWSER){
							ShowWebviewAd(url);
						}else if(mode == ActionAd.NATIVE_CLICK){
							ShowBrowserAd(url);
						}
					});
				}
			});                       
		}

		private string BuildActionLink(LinkBuilder builder){
			// The click id is a new GUID on each call, so every click gives a distinct link.
			builder.Fill("[torlara_click_id]", Guid.NewGuid().ToString(), "click_id");
			builder.Fill("[torlara_game_id]", Sdk.config.gameId, "game_id");
			builder.Fill("[torlara_time_stamp]", TimeUtil.GetUnixUtcNowUsingOffset(), "time_stamp");
			builder.Fill("[torlara_client]", "torlara", "torlara");
			builder.Fill("[torlara_deviceOS]", Sdk.GetRuntimeEnvironment(), "deviceOS");
			builder.Fill("[torlara_appBundle]", Sdk.config.bundle, "appBundle");				
			builder.Fill("[torlara_ad_id]", TorlaraDisk.app.user.torlaraAdId, "torlaraAdId");
			builder.Fill("[torlara_deviceId]", DeviceInfoBase.binding.uniqueId, "deviceId");
			// Invariant culture keeps a dot as the decimal mark on comma-decimal locales, giving
			// "52.5,13.4" rather than "52,5,13,4".
			builder.Fill("[torlara_geo]", DeviceInfoBase.binding.location.x.ToString(CultureInfo.InvariantCulture) + "," + DeviceInfoBase.binding.location.y.ToString(CultureInfo.InvariantCulture), "0,0");
			builder.Fill("[torlara_lat]", DeviceInfoBase.binding.location.x, "0");
			builder.Fill("[torlara_long]", DeviceInfoBase.binding.location.y, "0");
			builder.Fill("[torlara_screen_width]", Screen.width, "0");
			builder.Fill("[torlara_screen_height]", Screen.height, "0");

			return builder.GetFilledUrl();
		}

		/// <summary>
		/// Charges this fragment's exposure against its cap before uploading, then hands the upload
		/// result to the caller, which decides whether to keep the fragment on disk.
		/// </summary>
		private void ReportCurrSessionFrag(Action<bool> _callback){
			m_SessionFrag.sessionDuration = LifecycleHelper.fragDuration;
			m_SessionFrag.exposureCap -= m_SessionFrag.exposureDuration;
			TorlaraDisk.app.user.lastSessionTimestamp = m_SessionFrag.sessionTimestamp;

			int index = m_SessionFrag.fragmentIndex;

			Console.PrivateLog("Uploading session frag index " + index + " : \n" + JSON.Serialize(m_SessionFrag).FormatJson());
			WebFormCall request = ApiCallPresets.CreateSessionUploadCall(index.ToString(), m_SessionFrag, new StubConfiguration());
			request.Send(3000, 1, (result) => {
				Console.PrivateLog("Session frag index " + result.meta + " upload success : " + result.success);
				_callback(result.success);
			});
		}

		/// <summary>
		/// Records the fragment's duration and appends it to the list saved on disk, where
		/// UploadStoredSessions picks it up on a later start.
		/// </summary>
		private void AppendCurrSessionFrag(){
			m_SessionFrag.sessionDuration = LifecycleHelper.fragDuration;
			SessionFrag fragCopy = JSON.Duplicate(m_SessionFrag);
			Console.PrivateLog("Saving session fragment index " + m_SessionFrag.fragmentIndex + " : \n" + JSON.Serialize(fragCopy).FormatJson());
			TorlaraDisk.app.sessionFrags = TorlaraDisk.app.sessionFrags.Add(fragCopy);
		}

		internal void IncrementUpdateDuration(){
			if(m_SessionFrag.IsNull()) return;

			//increment updaet duration only if not being capped
			if(m_SessionFrag.exposureDuration <= m_SessionFrag.exposureCap)
				m_SessionFrag.exposureDuration += Time.fixedDeltaTime;
		}

		internal bool IsExposureAboveCap(){
			// With no fragment there is no cap to exceed, so this returns false.
			if(m_SessionFrag.IsNull()) return false;
			return m_SessionFrag.exposureDuration > m_SessionFrag.exposureCap;
		}

		private void ShowWebviewAd(string link){
			// Page settings for the in-app browser; the open itself runs later as a queued job.
			BrowserWrapper.DisplayOptions options = new BrowserWrapper.DisplayOptions();
			options.displayURLAsPageTitle = false;
			options.hidesTopBar = false;
			options.pageTitle = "Ads by TORLARA™";
			options.titleFontSize = "8";  
			options.backButtonText = "  X  ";
			options.backButtonLeftRightMargin = "8";
			JobQueue.Add(()=> BrowserWrapper.OpenURL(link, options));
		}

		private void ShowBrowserAd(string link){
			JobQueue.Add(()=> Application.OpenURL(link));
		}



		/// <summary>
		/// Uploads the current fragment on pause; if that fails the fragment is appended to the
		/// disk list, the disk is saved either way, and logs are stored too in debug mode.
		/// </summary>
		internal void OnDetectUnityPause(){
			Console.Log("Game paused");
			if(m_SessionFrag.IsNull()) return;

			ReportCurrSessionFrag( (success) => {
				if(success.IsFalse()) AppendCurrSessionFrag();
				TorlaraDisk.Save();
				if(RuntimeOverrides.GetDebugModeStatus()) TorlaraDisk.StoreLogs( Console.GetLogs() );
			});

		}

		/// <summary>
		/// On quit there is no upload: the fragment is appended and saved, and the SDK moves to
		/// Terminated.
		/// </summary>
		internal void Backup(){
			AppendCurrSessionFrag();
			TorlaraDisk.Save();
			Sdk.SetState(Sdk.State.Terminated);
		}
	}

}
