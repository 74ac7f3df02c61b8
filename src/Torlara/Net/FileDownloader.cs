/*
 * Downloads one file from a URL to a local path on its own GameObject, retrying on failure or
 * timeout and reporting the outcome through a callback. Create stores the paths and prepares an
 * OnDoneEventArgs that starts out as failed. Download starts an asynchronous WebClient transfer
 * guarded by a timer. Completion, error or timeout sets isDone, after which Update destroys the
 * object and OnDestroy runs the termination callback, which cancels the latest transfer and stops
 * its timer.
 */
using System;
using System.Net;
using Torlara.Engine;
using UnityEngine;
using System.Timers;

namespace Torlara.Net
{
    internal class FileDownloader : MonoBehaviour
    {

        private string sourcePath;
        private string destinationPath;
        private bool isDone;
        private OnDoneEventArgs args;
        private Action terminationEvent;

        internal static FileDownloader Create(string meta, string source, string dest)
        {
            GameObject instance = GameObjectUtils.CreateGameObject("FileDownloader");

            FileDownloader fileDownloader = instance.AddComponent<FileDownloader>();
            fileDownloader.sourcePath = source;
            fileDownloader.destinationPath = dest;
            // The same args object is reused across every attempt, so each attempt overwrites
            // success and response, and the callback sees whatever the last attempt wrote.
            fileDownloader.args = new OnDoneEventArgs();
            fileDownloader.args.meta = meta;
            fileDownloader.args.source = source;
            fileDownloader.args.dest = dest;
            fileDownloader.args.success = false;
            fileDownloader.args.response = "Null URL";

            return fileDownloader;
        }

        private void Update()
        {
            if (isDone)
            {
                Destroy(this.gameObject);
            }
        }

        private void OnDestroy()
        {
            if (terminationEvent != null)
                terminationEvent();
        }

        /// <summary>
        /// Holds a single callback; each new attempt replaces the previous one, so destruction
        /// reaches only the latest client and timer.
        /// </summary>
        internal void SubscribeToTermination(Action callback)
        {
            terminationEvent = callback;
        }

        internal void Download(Action<OnDoneEventArgs> callback, float timeout)
        {
            // Defaults to three attempts in total.
            Download(callback, timeout, 3);
        }

        /// <summary>
        /// Attempts count down through recursion: with trialsAllowed 3, a first failure retries
        /// with 2, a second retries with 1, and a third invokes the callback with success false.
        /// The timeout is the interval of a System.Timers.Timer, so it is in milliseconds.
        /// </summary>
        internal void Download(Action<OnDoneEventArgs> callback, float timeout, int trialsAllowed)
        {
            isDone = false;
            var wc = new WebClient();

            try
            {
                var timer = new Timer(timeout);

                timer.Elapsed += (sender, e) =>
                {
                    timer.Stop();
                    if (isDone) return;
                    
                    // On the last attempt the timeout is reported; otherwise a fresh attempt
                    // starts. isDone is set before the retry, which clears it again, so the retry
                    // goes on and only its own end lets Update destroy this object.
                    isDone = true;
                    if (trialsAllowed == 1)
                    {
                        args.success = false;
                        args.response = "Timed out";
                        callback.Invoke(args);
                    }
                    else Download(callback, timeout, trialsAllowed - 1);
                };

                // The timer is started from progress events, so the timeout clock runs once data
                // has begun to arrive.
                wc.DownloadProgressChanged += (sender, e) => { timer.Start(); };

                wc.DownloadDataCompleted += (sender, e) =>
                {
                    timer.Stop();
                    // Returns early when the timer has already ended this attempt, so the two
                    // handlers do not both report or retry it.
                    if (isDone) return;
                    
                    isDone = true;
                    if (e.Error != null || e.Cancelled)
                    {
                        if (trialsAllowed == 1)
                        {
                            args.success = false;
                            args.response = "Download had network error or was cancelled. Error : " + e.Error;
                            callback.Invoke(args);
                        }
                        else Download(callback, timeout, trialsAllowed - 1);
                    }
                    else
                    {
                        try
                        {
                            // A successful transfer is written to destinationPath in one piece; a
                            // write failure is reported without a retry, with the exception
                            // message and stack trace in response.
                            System.IO.File.WriteAllBytes(destinationPath, e.Result);
                            args.success = true;
                            args.response = "Downloaded";
                            callback.Invoke(args);
                        }
                        catch (Exception ex)
                        {
                            args.success = false;
                            args.response = "Could not write file: " + ex.Message + "=>" + ex.StackTrace;
                            callback.Invoke(args);
                        }
                    }
                };

                SubscribeToTermination(() =>
                {
                    wc.CancelAsync();
                    timer.Stop();
                    timer.Enabled = false;
                });

                wc.DownloadDataAsync(new Uri(sourcePath));
            }
            finally
            {
                if (wc != null)
                    wc.Dispose();
            }
        }


        internal class OnDoneEventArgs
        {
            internal string meta;
            internal string source;
            internal string dest;
            internal bool success;
            internal string response;
        }
    }
}
