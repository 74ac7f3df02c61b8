/*
 * Gives web call components a shared lifecycle: each call lives on its own GameObject, which
 * Update destroys once a subclass sets isDone. OnDestroy then runs the single termination callback
 * a subclass registered. Subclasses keep their outcome in ReportArgs, and EnableStub switches a
 * call into stub mode.
 */
using Torlara.Engine;
using System;
using UnityEngine;

namespace Torlara.Net
{
    internal abstract class WebCallBase : MonoBehaviour
    {
        protected bool isDone;
        protected int usedAttempts = -1;
        protected ReportArgs reportArgs;
        protected StubArgs stubArgs;
        private Action terminationEvent;

        protected void Initialize(string _meta, string _remoteUrl)
        {
            reportArgs = new ReportArgs(_meta, _remoteUrl);
        }

        internal void EnableStub(bool success, string response, long duration)
        {
            stubArgs = new StubArgs(success, response, duration);
        }

        /// <summary>
        /// True once EnableStub has run on this call; until then stubArgs is null.
        /// </summary>
        protected bool IsStubbed()
        {
            return stubArgs.IsNotNull();
        }

        private void Update()
        {
            if (isDone)
            {
                Destroy(this.gameObject);
            }
        }

        protected void OnDestroy()
        {
            if (terminationEvent != null)
                terminationEvent();
        }

        /// <summary>
        /// Replaces any earlier callback; only the last one registered runs on destroy.
        /// </summary>
        protected void SubscribeToTermination(Action callback)
        {
            terminationEvent = callback;
        }

        internal class ReportArgs
        {
            internal string meta;
            internal string remoteUrl;
            internal bool success;
            internal string response;
            internal long duration;

            internal ReportArgs(string meta, string remoteUrl)
            {
                this.meta = meta;
                this.remoteUrl = remoteUrl;
                success = false;
                response = null;
            }

            /// <summary>
            /// Records the outcome when a call ends; until then success stays false and response
            /// stays null.
            /// </summary>
            internal void Finalize(bool _success, string _response, long _duration)
            {
                success = _success;
                response = _response;
                duration = _duration;
            }
        }

        internal class StubArgs
        {
            internal bool success;
            internal string response;
            internal long duration;

            internal StubArgs(bool success, string response, long duration)
            {
                this.success = success;
                this.response = response;
                this.duration = duration;
            }
        }
    }
}
