namespace Torlara.Engine
{
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using Torlara.Utils;
	using UnityEngine;

	/// <summary>Cache for ad Textures<para>
	/// Singleton.</para></summary>
	internal class AdCache : MonoBehaviour
	{
		/// <summary>
		/// Guards map, which is touched from static calls and from Update.
		/// </summary>
		private static readonly object MAP_LOCK = new object();

		/// <summary>
		/// One entry per id. An entry may exist with subscribers but no path (LoadImage came
		/// first), or with a path but no subscribers.
		/// </summary>
		private static Dictionary<string, BroadcastableImageAd> map = new Dictionary<string, BroadcastableImageAd>();
		private static VideoAd videoAd = new VideoAd();
		private static AdCache instance;

		private CoRoutine cachingCo;
		/// <summary>
		/// Allows only one file read at a time. It is cleared at the end of CachingCo.
		/// </summary>
		private bool isCaching = false;

		private class VideoAd
		{
			internal string localPath;
			internal bool isReady;
		}

		/// <summary>
		/// Represents a ImageAd that has the capability of Broadcasting an Event upon being cached
		/// </summary>
		private class BroadcastableImageAd
		{
			internal CachableImageAd cachableAd;
			internal List<System.Action<Texture2D>> subscriptions;

			/// <summary>
			/// Starts with an empty path, so CanCache is false until AddImage supplies one.
			/// </summary>
			internal BroadcastableImageAd()
			{
				cachableAd = CachableImageAd.NullObject();
				subscriptions = new List<System.Action<Texture2D>>();
			}

			internal void OnCached(Texture2D texture)
			{
				cachableAd.texture = texture;
			}

			internal bool CanCache()
			{
				return !cachableAd.localPath.IsNullOrEmpty();
			}

			internal bool IsCached()
			{
				return cachableAd.texture.IsNotNull();
			}

			/// <summary>
			/// Each subscriber is removed after it is called, even if it throws, so it fires once.
			/// Subscribers added later are served on a later Update, because the texture stays
			/// cached.
			/// </summary>
			internal void Broadcast()
			{
				while (subscriptions.Count > 0)
				{
					try
					{
						subscriptions[0](cachableAd.texture);
					}
					catch (System.Exception e)
					{
						Console.PrivateLog("Unhandled ad cache event broadcast exception : " + e.Print());
					}
					finally
					{ 
						subscriptions.RemoveAt(0);   
					}
				}
			}
		}

		/// <summary>
		/// Represents a ImageAd that is Cachable
		/// </summary>
		private class CachableImageAd
		{
			internal Texture2D texture;
			internal string localPath;

			private CachableImageAd()
			{
			}

			internal CachableImageAd(string localPath)
			{
				this.localPath = localPath;
				this.texture = null;
			}

			internal static CachableImageAd NullObject()
			{
				return new CachableImageAd
				{
					texture = null,
					localPath = ""
				};
			}
		}
		
		internal static void Create()
		{
			if (instance.IsNull())
			{
				// Created disabled and activated only after instance is assigned.
				var cacheGo = GameObjectUtils.CreateGameObject("Ad Cache", HideFlags.HideAndDontSave, makePersistent:true, makeDisabled:true);
				instance = cacheGo.AddComponent<AdCache>();

				cacheGo.SetActive(true);
			}
		}

		private void Update()
		{
			// No entries are served or started while a caching coroutine is running.
			if (cachingCo.IsNotNull() && cachingCo.Running)
				return;

			lock(MAP_LOCK)
			{
				foreach (var imageAd in map)
				{
					if (imageAd.Value.IsCached())
						imageAd.Value.Broadcast();
					else
					if (imageAd.Value.CanCache() && !isCaching)
					{
						isCaching = true;
						cachingCo = new CoRoutine(CachingCo(imageAd.Value));
					}
				}
			}
		}

		private IEnumerator CachingCo(BroadcastableImageAd package)
		{
			yield return new WaitForSeconds(0.2f);

			// The 4x4 size is only a placeholder, because LoadImage resizes the texture to the
			// image in the file.
			Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, true);
			var cachableAd = package.cachableAd;

			try 
			{
				var fileBytes = File.ReadAllBytes (cachableAd.localPath);
				// Decoding and OnCached run when JobQueue runs the job, so IsCached stays false
				// until then. A path replaced by AddImage meanwhile is left for its own read.
				JobQueue.Add(() =>
				{
					tex.LoadImage (fileBytes);
					if (package.cachableAd == cachableAd) package.OnCached(tex);
					else Destroy(tex);
				});
			} 
			catch(System.Exception e) 
			{
				// The path is dropped, so the other entries are read; AddImage may give it again.
				cachableAd.localPath = "";
				Destroy(tex);
				Console.Error("Caching Error : " + e);
			}

			isCaching = false;
		}

		/// <summary>
		/// Determines if a image ad has already been added / cached / broadcast
		/// </summary>
		internal static bool HasImage(string id)
		{
			lock(MAP_LOCK)
			{
				return map.ContainsKey(id);
			}
		}

		/// <summary>Subscribes to the texture of the image ad with the given id.<para>The subscription is invoked once the texture is cached.</para></summary>
		internal static void LoadImage(string id, System.Action<Texture2D> subscription)
		{
			// The subscription is dropped for a null or empty id.
			if (id.IsNullOrEmpty())
			{
				Console.Error("ID received : " + id + " is null or empty");
				return;
			}
			lock(MAP_LOCK)
			{
				if (map.ContainsKey(id))
				{
					var broadcastableImageAd = map[id];
					// Duplicate subscriptions are kept, and each one fires.
					broadcastableImageAd.subscriptions.Add(subscription);
				}
				else
				{
					var broadcastableImageAd = new BroadcastableImageAd();
					broadcastableImageAd.subscriptions.Add(subscription);
					map.Add(id, broadcastableImageAd);
				}
			}
		}

		/// <summary>
		/// Adds an image ad to the cache.
		/// </summary>
		internal static void AddImage(string id, string localPath)
		{
			lock(MAP_LOCK)
			{
				if (map.ContainsKey(id))
				{
					var broadcastableImageAd = map[id];
					// Replacing the cachable ad discards any cached texture, so the image is
					// loaded again from the new path. Existing subscribers are kept.
					broadcastableImageAd.cachableAd = new CachableImageAd(localPath);
				}
				else
				{
					var broadcastableImageAd = new BroadcastableImageAd();
					broadcastableImageAd.cachableAd = new CachableImageAd(localPath);
					map.Add(id, broadcastableImageAd);
				}
			}				
		}

		/// <summary>
		/// Sets the local path of the Video file and marks it as ready.
		/// </summary>
		/// <param name="localPath">Local path.</param>
		internal static void AddVideo(string localPath)
		{
			videoAd.localPath = localPath;
			videoAd.isReady = true;
		} 

		/// <summary>
		/// Returns null until AddVideo has been called.
		/// </summary>
		internal static string GetVideo()
		{
			if (!videoAd.isReady)
				return null;

			return videoAd.localPath;
		}
	}
}   
