/*
 * A single hidden MonoBehaviour that persists across scene loads and turns Unity's pause, focus
 * and quit callbacks into Sdk.OnDetectUnityPause, OnDetectUnityResume and OnDetectUnityQuit calls.
 * It also counts a session duration, records which thread counts as the main thread, and saves and
 * restores the audio volume for muting. The static flags paused, destroyed and isMuted make each
 * event act once per change of state. Create must run before fragDuration or ReInit are used,
 * because both read the instance.
 */
namespace Torlara.Engine
{
	using System.Threading;
	using UnityEngine;

	/// <summary>
	/// Attach this to a GameObject to check if a new session was created. <para>
	/// Instantiate Sdk after this so that it listens for OnDetect* Events and transmits accordingly</para>
	/// </summary>
	internal class LifecycleHelper : MonoBehaviour
	{
		private static LifecycleHelper instance;

		/// <summary>
		/// This reads the instance directly, so it throws if Create has not run yet.
		/// </summary>
		internal static float fragDuration {
			get {
				return instance.sessionDuration;
			}
		}
		internal float sessionDuration;

		internal static Thread mainThread = null;

		private static bool paused = false;
		private static bool destroyed = false;
		private static float audioVolumeMemento;
		private static bool isMuted = false;
		
		// This MonoBehaviour persists across scene loads.
		internal static void Create()
		{
			if (!instance.IsNull())
				return;

			var lifecycleGo = GameObjectUtils.CreateGameObject("Torlara Lifecycle Helper", HideFlags.HideAndDontSave, makePersistent:true, makeDisabled:false);
			instance = lifecycleGo.AddComponent<LifecycleHelper>();
		}

		void Awake()
		{
			// The count starts from the real time since startup at Awake. FixedUpdate then adds to
			// it, and ReInit sets it back to 0.
			sessionDuration = Time.realtimeSinceStartup;
			GetMainThreadInstance();
		}

		/// <summary>
		/// Only the first thread to call this is stored. Awake therefore records Unity's main
		/// thread only if no other thread called IsOnMainThread earlier.
		/// </summary>
		private static void GetMainThreadInstance()
		{
			if (mainThread == null)
				mainThread = Thread.CurrentThread;
		}

		internal static void ReInit()
		{
			instance.sessionDuration = 0;
		}

		internal static bool IsOnMainThread()
		{
			GetMainThreadInstance();
			return Thread.CurrentThread == mainThread;
		}

		internal static void Mute()
		{
			// This guard keeps a second Mute from overwriting the saved volume with the 0 it set
			// itself.
			if (isMuted)
				return;

			audioVolumeMemento = AudioListener.volume;
			AudioListener.volume = 0;

			isMuted = true;
		}

		internal static void Unmute()
		{
			if(isMuted)
			{
				AudioListener.volume = audioVolumeMemento;
				isMuted = false;
			}
		}

		private void FixedUpdate ()
		{
			// The fixed step is added once per physics step, so this follows game time rather than
			// real time.
			sessionDuration += Time.fixedDeltaTime;
		}

		private void OnApplicationPause(bool pause)
		{
			// Pause and focus share the paused flag, so whichever callback sees the change first
			// notifies Sdk and the other does nothing. For example, losing focus and then pausing
			// sends only one OnDetectUnityPause.
			if(pause && !paused)
			{
				paused = true;
				Sdk.OnDetectUnityPause();
			}
			else
			if(!pause && paused)
			{
				paused = false;
				Sdk.OnDetectUnityResume();
			}
		}

		private void OnApplicationFocus(bool focus)
		{
			if(paused && focus)
			{
				paused = false;
				Sdk.OnDetectUnityResume();
			}
			else
			if(!paused && !focus)
			{
				paused = true;
				Sdk.OnDetectUnityPause();
			}
		}

		private void OnApplicationQuit()
		{
			// The destroyed flag makes OnDetectUnityQuit fire at most once.
			if(destroyed)
				return;
			destroyed = true;
			Sdk.OnDetectUnityQuit();
		}
	}
}
