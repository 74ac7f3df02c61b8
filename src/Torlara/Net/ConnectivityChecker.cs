/*
 * Polls a ping route from a single GameObject and keeps the last answer in static state for
 * IsOnline. Create spawns the component only while no instance exists. FixedUpdate adds up fixed
 * timesteps, and when no ping is in flight and at least one second has passed since the last
 * result, it sends a ping. The ping's callback records the result and resets the delay.
 */
using Torlara.Engine;
using Torlara.Glossary;
using UnityEngine;

namespace Torlara.Net
{
    internal class ConnectivityChecker : MonoBehaviour
    {
        private static readonly string k_PingUrl = ApiRouteGlossary.pingApi;
        private const long k_TimeoutMS = 5000;
        private const float k_RecheckDelay = 1;

        private float m_DelaySinceCheck;
        private bool m_IsWaiting;
        
        private static bool m_IsOnline;
        private static bool m_IsRunning;

        private static ConnectivityChecker instance;

        /// <summary>
        /// Stop leaves instance set, so a Create after Stop does nothing and checking stays off.
        /// </summary>
        internal static void Create()
        {
            if (instance.IsNull())
            {
                GameObject gameObject = GameObjectUtils.CreateGameObject("Connectivity Checker");
                instance = gameObject.AddComponent<ConnectivityChecker>();
                m_IsRunning = true;
            }
        }

        private void FixedUpdate()
        {
            if (m_IsRunning.IsFalse())
                return;

            m_DelaySinceCheck += Time.fixedDeltaTime;

            if (m_IsWaiting || m_DelaySinceCheck < k_RecheckDelay)
                return;

            TestConnectivity();
        }

        private void TestConnectivity()
        {
            m_IsWaiting = true;

            WebTextCall testCall = WebTextCall.Create(k_PingUrl, "connectionTest");
            testCall.Send(k_TimeoutMS, 1, (result) =>
            {
                m_IsWaiting = false;
                m_IsOnline = result.success;
                m_DelaySinceCheck = 0;
            });
        }

        internal static void Stop()
        {
            m_IsRunning = false;
        }

        /// <summary>
        /// False until the first ping result arrives.
        /// </summary>
        internal static bool IsOnline {get { return m_IsOnline; } }
    }
}
