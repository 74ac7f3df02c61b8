/*
 * Sends one text body on its own GameObject, with the same stub, per-attempt timeout and retry
 * flow as the form call. Text is gathered with AppendText before Send. Send posts it with
 * UploadStringAsync and reports the raw response string, so there is no decoding step. Retries
 * re-enter Send and share the isDone flag and the running usedAttempts count.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Timers;
using Torlara.Engine;
using Torlara.Utils;
using UnityEngine;

namespace Torlara.Net
{
    /// <summary>
    /// Posts one text body built with AppendText, with the same retry, timeout and stub handling as
    /// WebFormCall.
    /// </summary>
    internal class WebTextCall : WebCallBase
    {
        /// <summary>
        /// Starts empty, so calling Send without AppendText posts an empty body.
        /// </summary>
        private string textContent = "";

        internal static WebTextCall Create(string url, string metaInfo)
        {
            GameObject instance = GameObjectUtils.CreateGameObject("Web Text Call Object");
            WebTextCall call = instance.AddComponent<WebTextCall>();

            call.Initialize(metaInfo, url);

            return call;
        }

        internal void AppendText(string additionalContent)
        {
            // Text is only appended; content can't be cleared or replaced.
            textContent += additionalContent;
        }

        internal void Send(long timeout, int maxAttempts, Action<ReportArgs> callback)
        {
            // Reset per attempt while usedAttempts keeps counting, which is what the duration sums
            // below rely on.
            isDone = false;
            usedAttempts++;

            if (IsStubbed())
            {
                // The stub duration is in ms, e.g. 250 waits a quarter of a second before the
                // stubbed result is reported.
                float delay = (stubArgs.duration / 1000f);
                CoRoutine.ProceedWithDelay(delay,
                    () =>
                    {
                        reportArgs.Finalize(stubArgs.success, stubArgs.response, stubArgs.duration);
                        callback.Invoke(reportArgs);
                        isDone = true;
                    });
            }
            else
            {
                var webclient = new WebClient();

                try
                {
                    // The timer runs from the start of the upload; if it fires first, this
                    // attempt's late completion finds isDone set and is dropped.
                    var timer = new Timer(timeout);
                    var stopWatch = new Stopwatch();

                    timer.Elapsed += (sender, e) =>
                    {
                        timer.Stop();
                        if (isDone) return;

                        isDone = true;

                        // With maxAttempts at 1 the chain ends; otherwise Send runs again with one
                        // fewer attempt.
                        if (maxAttempts == 1)
                            Report(callback, false, "Timed out after " + (usedAttempts + 1) + " attempts, each waiting for upto " + timeout + " ms", timeout * (usedAttempts + 1));
                        else
                            Send(timeout, maxAttempts - 1, callback);
                    };

                    webclient.UploadStringCompleted += (sender, e) =>
                    {
                        timer.Stop();
                        if (isDone) return;

                        isDone = true;

                        // Errors and cancellations are handled alike, either retrying or, on the
                        // last attempt, reporting the error text.
                        if (e.Error.IsNotNull() || e.Cancelled)
                        {
                            if (maxAttempts == 1)
                                Report(callback, false, "WebClient had error : " + e.Error.Print(), timeout * usedAttempts + stopWatch.ElapsedMilliseconds);
                            else Send(timeout, maxAttempts - 1, callback);
                        }
                        else Report(callback, true, e.Result, timeout * usedAttempts + stopWatch.ElapsedMilliseconds);
                    };

                    // Unlike WebFormCall, termination cancels only the request and leaves the
                    // timer running.
                    SubscribeToTermination(() => { webclient.CancelAsync(); });

                    timer.Start();
                    stopWatch.Start();
                    // The WebClient is disposed in the finally block right after this asynchronous
                    // upload starts.
                    webclient.UploadStringAsync(new Uri(reportArgs.remoteUrl), textContent);
                }
                finally
                {
                    if (webclient != null)
                        webclient.Dispose();
                }
            }
        }

        /// <summary>
        /// Finalizes the shared reportArgs and invokes the callback with it.
        /// </summary>
        internal void Report(Action<ReportArgs> callback, bool success, string response, long duration)
        {
            reportArgs.Finalize(success, response, duration);
            callback.Invoke(reportArgs);
        }
    }
}
