/*
 * Wraps an enumerator so it runs on the JobQueue's hidden runner object. The enumerator is stepped
 * by hand inside a try block, so an exception ends the routine and is logged instead of reaching
 * Unity's coroutine scheduler. ProceedWithDelay goes through JobQueue.Add, so the CoRoutine is
 * created on the main thread even when the call comes from a web thread.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Torlara.Engine
{
    /// <summary>
    /// A coroutine on the SDK's hidden runner. It starts when created; Running is false once it
    /// ends or fails.
    /// </summary>
    internal class CoRoutine
    {
        internal bool Running;

        private readonly IEnumerator routine;
        private bool started;

        internal CoRoutine(IEnumerator routine)
        {
            this.routine = routine;
            Start();
        }

        internal void Start()
        {
            // Start is called by the constructor, so later calls do nothing and one enumerator is
            // never stepped by two coroutines.
            if (started)
                return;

            started = true;
            Running = true;
            JobQueue.Runner.StartCoroutine(Step());
        }

        private IEnumerator Step()
        {
            while (true)
            {
                // C# forbids yield inside a try that has a catch, so only MoveNext is guarded and
                // the yield comes after the block.
                try
                {
                    if (!routine.MoveNext())
                        break;
                }
                catch (Exception e)
                {
                    Console.Error("A TORLARA coroutine failed. Error: ", e);
                    break;
                }
                yield return routine.Current;
            }
            // Reached both when the routine ends and after it throws.
            Running = false;
        }

        internal static void ProceedWithDelay(float seconds, Action action)
        {
            JobQueue.Add(() => new CoRoutine(Delay(seconds, action)));
        }

        private static IEnumerator Delay(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
