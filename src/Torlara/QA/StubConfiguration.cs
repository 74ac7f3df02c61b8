/*
 * Holds QA overrides for outgoing calls: a fake IP and an optional faked network result. The
 * defaults change nothing, and both builders return this so they chain, as in new
 * StubConfiguration().AddFakeIP(ip).AddFakeResponse(false, text, 500).
 */
using UnityEngine;

namespace Torlara.QA
{
    internal class StubConfiguration
    {
        internal string ip;
        internal bool fakeNetwork;
        internal long networkDelay;
        internal string response;
        internal bool success;

        internal StubConfiguration()
        {
            ip = "";
            fakeNetwork = false;
            networkDelay = 0;
            response = "";
            success = true;
        }

        internal StubConfiguration AddFakeIP(string ip)
        {
            this.ip = ip;
            return this;
        }

        internal StubConfiguration AddFakeResponse(bool success, string response, long delay)
        {
            fakeNetwork = true;
            this.success = success;
            this.response = response;
            this.networkDelay = delay;
            return this;
        }
    }
}
