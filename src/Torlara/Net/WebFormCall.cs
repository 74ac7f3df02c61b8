/*
 * Builds a form post on its own GameObject and sends it with a per-attempt timeout and retries.
 * Create initializes the base call with the url and meta info, and AddParam and AddParams collect
 * the fields. Send then either replays the configured stub after its delay or uploads the fields
 * through WebClient. The timer and the completion handler race on the shared isDone flag.
 * Whichever sees it clear first either reports or calls Send again with one fewer attempt, and
 * usedAttempts keeps growing across those retries.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Timers;
using Torlara.Engine;
using Torlara.Utils;
using UnityEngine;

namespace Torlara.Net
{
    /// <summary>
    /// Posts its fields as an url-encoded form; the callback receives success, the response text
    /// and the elapsed time in ms.
    /// </summary>
    internal class WebFormCall : WebCallBase
    {
        /// <summary>
        /// Holds the fields in the order they were added; Send posts this whole collection again on
        /// every attempt, including retries.
        /// </summary>
        private NameValueCollection parameters = new NameValueCollection();

        /// <summary>
        /// The private constructor leaves Create as the way to get an instance, which attaches the
        /// component to a new GameObject.
        /// </summary>
        private WebFormCall()
        {
           
        }

        internal static WebFormCall Create(string url, string metaInfo)
        {
            GameObject instance = GameObjectUtils.CreateGameObject("Web Form Call Object");
            WebFormCall call = instance.AddComponent<WebFormCall>();

            call.Initialize(metaInfo, url);

            return call;
        }

        internal WebFormCall AddParam(string key, object value)
        {
            // Add keeps repeated keys, so adding a key twice posts it as a list value; a null
            // value throws.
            parameters.Add(key, value.ToString());

            return this;
        }

        internal WebFormCall AddParams(NameValueCollection _params)
        {
            // Merges the other collection into this one, so a key already present gains the extra
            // values instead of being replaced.
            parameters.Add(_params);

            return this;
        }

        internal void Send(long timeout, int maxAttempts, Action<ReportArgs> callback)
        {
            // Cleared on each attempt, so a retry started from a handler re-arms the checks;
            // usedAttempts is not reset, so it counts the whole chain, e.g. 1 on the first call
            // and 2 on the first retry.
            isDone = false;
            usedAttempts++;

            if (IsStubbed())
            {
                // Stub delay is given in ms, e.g. 1500 becomes 1.5 seconds.
                float delay = (stubArgs.duration / 1000f);
                CoRoutine.ProceedWithDelay(delay, () =>
                {
                    // The stub's duration doubles as the reported elapsed time, and isDone is set
                    // only after the callback has run.
                    Report(callback, stubArgs.success, stubArgs.response, stubArgs.duration);
                    isDone = true;
                });
            }
            else
            {
                var webclient = new WebClient();

                try
                {
                    // The timer starts together with the upload, so the timeout bounds the whole
                    // attempt, connection time included.
                    var timer = new Timer(timeout);
                    var stopWatch = new Stopwatch();

                    timer.Elapsed += (sender, e) =>
                    {
                        timer.Stop();
                        if (isDone) return;

                        // Set before retrying so this attempt's late completion is ignored; the
                        // retry then clears it again in Send.
                        isDone = true;

                        // With maxAttempts at 1 the chain ends; otherwise Send runs again with one
                        // fewer attempt, so maxAttempts 3 allows at most three uploads.
                        if (maxAttempts == 1)
                            Report(callback, false, "Timed out after " + (usedAttempts + 1) + " attempts, each waiting for upto " + timeout + " ms", timeout * (usedAttempts + 1));
                        else Send(timeout, maxAttempts - 1, callback);
                    };

                    webclient.UploadValuesCompleted += (sender, e) =>
                    {
                        timer.Stop();
                        if (isDone) return;

                        isDone = true;

                        if (e.Cancelled || e.Error.IsNotNull())
                        {
                            if (maxAttempts == 1)
                                Report(callback, false, "WebClient had error : " + e.Error.Print(), timeout * usedAttempts + stopWatch.ElapsedMilliseconds);
                            else Send(timeout, maxAttempts - 1, callback);
                        }
                        else
                        {
                            try
                            {
                                string response = Encoding.UTF8.GetString(e.Result);
                                // The duration adds one full timeout per counted attempt to this
                                // attempt's elapsed time, e.g. timeout 5000, usedAttempts 2 and
                                // 300 ms elapsed give 10300.
                                Report(callback, true, response, timeout * usedAttempts + stopWatch.ElapsedMilliseconds);
                            }
                            catch (Exception ex)
                            {
                                // A decoding exception is caught and reported as a failure, so the
                                // callback still runs once.
                                Report(callback, false, "Error decoding response : " + ex.Print(), timeout * usedAttempts + stopWatch.ElapsedMilliseconds);
                            }
                        }
                    };

                    SubscribeToTermination(() =>
                    {
                        webclient.CancelAsync();
                        timer.Stop();
                        stopWatch.Stop();
                    });

                    timer.Start();
                    stopWatch.Start();
                    // The WebClient is disposed in the finally block right after this asynchronous
                    // upload starts.
                    webclient.UploadValuesAsync(new Uri(reportArgs.remoteUrl), parameters);
                }
                finally
                {
                    if (webclient != null)
                        webclient.Dispose();
                }
            }
        }

        /// <summary>
        /// Finalizes the shared reportArgs and hands that same object to the callback.
        /// </summary>
        private void Report(Action<ReportArgs> callback, bool succeess, string response, long duration)
        {
            reportArgs.Finalize(succeess, response, duration);
            callback.Invoke(reportArgs);
        }
    }
}
