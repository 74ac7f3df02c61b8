// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation Send()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            // The fetched data and any fault are dropped here, so callers see only completion.
            WWW.Fetch(url, (data, fault) => op.Finish());
            return op;
        }

        public void Dispose()
        {
        }
    }
}
