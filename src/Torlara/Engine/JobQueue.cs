using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torlara.Engine
{
    /// <summary>
    /// Runs jobs on the main thread: at once when added there, otherwise on the next Update of a
    /// hidden, persistent object.
    /// </summary>
    internal class JobQueue : MonoBehaviour
    {
        private static readonly Queue<Action> jobs = new Queue<Action>();
        private static JobQueue instance;

        /// <summary>
        /// The hidden object, also used to run CoRoutines.
        /// </summary>
        internal static JobQueue Runner { get { CreateJQ(); return instance; } }

        internal static void CreateJQ()
        {
            if (instance.IsNull())
                instance = GameObjectUtils.CreateGameObject("Torlara Job Queue").AddComponent<JobQueue>();
        }

        internal static void Add(Action job)
        {
            if (LifecycleHelper.IsOnMainThread())
                Run(job);
            else
                lock (jobs)
                    jobs.Enqueue(job);
        }

        private void Update()
        {
            // Jobs added while these run wait for the next frame.
            Action[] batch;
            lock (jobs)
            {
                batch = jobs.ToArray();
                jobs.Clear();
            }

            foreach (Action job in batch)
                Run(job);
        }

        private static void Run(Action job)
        {
            try
            {
                job();
            }
            catch (Exception e)
            {
                Console.Error("A TORLARA job failed. Error: ", e);
            }
        }
    }
}
