/*
 * Builds the form calls the SDK sends to its ad server: link clicks, video progress, ad requests
 * and session uploads. Each factory takes its route from ApiRouteGlossary, creates a WebFormCall
 * tagged with metaInfo, and adds fields from the SDK config, the device binding and the passed
 * response or session. It then runs ApplyStub and AddMode in that order and returns the call
 * unsent. Every factory needs a non-null StubConfiguration, because ApplyStub reads its fields
 * directly.
 */
using System;
using System.Globalization;
using Torlara.Device;
using Torlara.Glossary;
using Torlara.Models;
using Torlara.QA;
using Torlara.Utils;
using UnityEngine;

namespace Torlara.Net
{
    internal class ApiCallPresets
    {
        /// <summary>
        /// Reports a click on an ad; the ids come from the server response that served it, so
        /// adServerResponse must be non-null.
        /// </summary>
        internal static WebFormCall CreateLinkReportCall(string metaInfo, AdServerResponse adServerResponse,
            string clickUrl, string clickSourceTag, StubConfiguration stubConfig)
        {
            string url = ApiRouteGlossary.clickResponseApi;

            WebFormCall call = WebFormCall.Create(url, metaInfo);
            call.AddParam("gameId", Sdk.config.gameId);
            call.AddParam("serveId", adServerResponse.serveId);
            call.AddParam("clickItem", clickSourceTag);
            call.AddParam("torlaraAdId", adServerResponse.torlaraAdId);
            call.AddParam("campaignId", adServerResponse.campaignId);
            call.AddParam("platformAdId", DeviceInfoBase.binding.uniqueId);
            call.AddParam("clickUrl", clickUrl);
            call.AddParam("timestamp", TimeUtil.GetUnixUtcNowUsingOffset());

            ApplyStub(call, stubConfig);
            AddMode(call);

            return call;
        }

        /// <summary>
        /// Reports video progress; percentage and played go out in the invariant number format.
        /// </summary>
        internal static WebFormCall CreateVideoReportCall(string metaInfo, AdServerResponse adServerResponse,
            float percentage, float played, bool completed, StubConfiguration stub)
        {
            string url = ApiRouteGlossary.videoReportApi;

            WebFormCall call = WebFormCall.Create(url, metaInfo);
            call.AddParam("dtStamp", TimeUtil.GetUnixUtcNowUsingOffset());
            call.AddParam("gameId", Sdk.config.gameId);
            call.AddParam("campaignId", adServerResponse.campaignId);
            call.AddParam("serveId", adServerResponse.serveId);
            call.AddParam("torlaraAdId", adServerResponse.torlaraAdId);
            call.AddParam("percentage", percentage.ToString(CultureInfo.InvariantCulture));
            call.AddParam("played", played.ToString(CultureInfo.InvariantCulture));
            call.AddParam("completed", completed);

            ApplyStub(call, stub);
            AddMode(call);

            return call;
        }

        internal static WebFormCall CreateAdRequestCall(string metaInfo, StubConfiguration stubConfig)
        {
            string url = ApiRouteGlossary.adRequestApi;

            WebFormCall call = WebFormCall.Create(url, metaInfo);
            // The device flake list here, and the hardware info below, are each flattened into a
            // single parameter through GetElementsSeparatedBy with a comma.
            call.AddParam("flake", DeviceInfoBase.binding.flake.GetElementsSeparatedBy(','));
            call.AddParam("gameId", Sdk.config.gameId);
            call.AddParam("developerId", Sdk.config.devId);
            // Location goes out as one "x,y" string: x 12.5 and y -3.25 give "12.5,-3.25", and the
            // invariant culture stops a comma-decimal locale from producing "12,5,-3,25".
            call.AddParam("gps", DeviceInfoBase.binding.location.x.ToString(CultureInfo.InvariantCulture) + "," + DeviceInfoBase.binding.location.y.ToString(CultureInfo.InvariantCulture));
            call.AddParam("language", DeviceInfoBase.binding.language);
            // The runtime environment's name is lowercased with the invariant culture, so the
            // value does not vary with the device locale.
            call.AddParam("platform", Sdk.GetRuntimeEnvironment().ToString().ToLowerInvariant());
            call.AddParam("torlaraAdId", TorlaraDisk.app.user.torlaraAdId);
            call.AddParam("sdkVersion", Sdk.version);
            call.AddParam("deviceInfo", DeviceInfoBase.binding.hardwareInfo.GetElementsSeparatedBy(','));
            call.AddParam("networkType", DeviceInfoBase.binding.networkType);
            call.AddParam("platformAdId", DeviceInfoBase.binding.uniqueId);
            call.AddParam("platformVersion", DeviceInfoBase.binding.platformVersion);

            ApplyStub(call, stubConfig);
            AddMode(call);

            return call;
        }

        /// <summary>
        /// Sends the session's fields as form parameters, converted through ToObjectDictionary and
        /// ToNvc rather than listed by hand.
        /// </summary>
        internal static WebFormCall CreateSessionUploadCall(string metaInfo, SessionFrag session, StubConfiguration stubConfig)
        {
            string url = ApiRouteGlossary.adReportApi;

            WebFormCall call = WebFormCall.Create(url, metaInfo);
            call.AddParams(session.ToObjectDictionary().ToNvc());

            ApplyStub(call, stubConfig);
            AddMode(call);

            return call;
        }

        /// <summary>
        /// Adds the SDK mode to every call; a fixed key parameter is added as well, but only when
        /// the mode is exactly "DEVELOPMENT", compared case-sensitively.
        /// </summary>
        private static void AddMode(WebFormCall call)
        {
            call.AddParam("mode", Sdk.mode);

            if (Sdk.mode.Equals("DEVELOPMENT"))
                call.AddParam("key", "YOUR_DEV_KEY");
        }

        /// <summary>
        /// An ip parameter is added only when the stub names one; the network is faked only when
        /// fakeNetwork is set, and the call then gets the stub's success flag, response text and
        /// delay.
        /// </summary>
        private static void ApplyStub(WebFormCall call, StubConfiguration stubConfig)
        {
            if (!stubConfig.ip.IsNullOrEmpty())
                call.AddParam("ip", stubConfig.ip);

            if (stubConfig.fakeNetwork)
                call.EnableStub(stubConfig.success, stubConfig.response, stubConfig.networkDelay);
        }
    }
}
