/*
 * Turns triggers set on the object's Animator into delayed calls on its other scripts. Update
 * reads each trigger added since the last frame once, and starts a Play coroutine for each one in
 * the events table. After ClipLength seconds, Play sets the Animator's freeze state for bowling
 * triggers, then calls the listed methods by name on every other script of the object that has
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Unity's part for the cricket clips: each trigger set on the object's Animator plays a clip, and at its end the
    /// clip's animation events call the object's scripts, as the clips in the scene would.
    /// </summary>
    public class ClipEvents : MonoBehaviour
    {
        const float ClipLength = 1.5f;

        static readonly Dictionary<string, string[]> events = new Dictionary<string, string[]> {
            { "Bowl", new[] { "ShowFreezeFrame", "ContinueGame" } },
            { "BowlFast", new[] { "ShowFreezeFrame", "ContinueGame" } },
            { "Out", new[] { "SendBallToBackLayer", "PlayBoo", "BringBallToFrontLayer", "PlayScoreCard", "ContinueGame", "Deactivate" } },
            { "Bat", new[] { "PlayCheer", "PlayScoreCard", "ContinueGame", "Deactivate" } },
            { "OpenSummary", new[] { "ScorecardLoaded" } }, { "Win", new[] { "ScorecardLoaded" } }, { "Lose", new[] { "ScorecardLoaded" } },
            { "Stop", new[] { "SetTargetLetter" } } };

        /// <summary>
        /// Count of triggers already read. The list is only read forward, so each trigger is
        /// handled once, and unlisted triggers are passed over but still counted.
        /// </summary>
        int seen;

        void Update()
        {
            var animator = GetComponent<Animator>();
            while (seen < animator.triggers.Count)
            {
                string trigger = animator.triggers[seen++];
                if (events.ContainsKey(trigger)) StartCoroutine(Play(animator, trigger));
            }
        }

        IEnumerator Play(Animator animator, string trigger)
        {
            yield return new WaitForSeconds(ClipLength);
            // StartsWith covers both bowling triggers: Bowl gives BowlFreeze and BowlFast gives
            // BowlFreeze_Fast.
            if (trigger.StartsWith("Bowl")) animator.state = trigger == "Bowl" ? "BowlFreeze" : "BowlFreeze_Fast";
            // Each event reaches all the object's other scripts before the next event runs, and a
            // script without that method is skipped.
            foreach (string method in events[trigger])
                foreach (var script in GetComponents())
                    script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
        }

        List<MonoBehaviour> GetComponents()
        {
            var list = new List<MonoBehaviour>();
            foreach (var mb in Engine.Behaviours()) if (mb.gameObject == gameObject && mb != this) list.Add(mb);
            return list;
        }
    }
}
