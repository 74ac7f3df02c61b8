using System.Diagnostics;
using Torlara.Engine;
using Torlara.Net;
using UnityEngine;

namespace Torlara
{
    /// <summary>
    /// Starts the client online as soon as the connectivity check succeeds, or offline from the
    /// stored campaign when it has not succeeded in time. Without a stored campaign it reports no
    /// ads and keeps waiting for the server.
    /// </summary>
    internal class Initializer : MonoBehaviour
    {
        // The first check starts after 1 s and may wait 5 s for its answer.
        private const long k_OfflineAfterMS = 7000;

        private static Initializer instance;

        private readonly Stopwatch m_Waited = new Stopwatch();
        private bool m_TriedOffline;

        internal static void Create()
        {
            if (instance.IsNull())
                instance = GameObjectUtils.CreateGameObject("Torlara Initializer").AddComponent<Initializer>();
        }

        private void Awake()
        {
            m_Waited.Start();
        }

        private void Update()
        {
            if (Sdk.GetState() != Sdk.State.Initializing)
            {
                Finish();
                return;
            }

            if (ConnectivityChecker.IsOnline)
            {
                Sdk.InitOnline();
                Finish();
                return;
            }

            if (m_TriedOffline || m_Waited.ElapsedMilliseconds < k_OfflineAfterMS)
                return;

            m_TriedOffline = true;
            Sdk.InitOffline();
            if (Sdk.GetState() == Sdk.State.Initializing)
                Sdk.SendAdAvailabilityCallback(false);
        }

        private void Finish()
        {
            // Nothing else reads the connectivity check.
            ConnectivityChecker.Stop();
            Destroy(gameObject);
        }
    }
}
