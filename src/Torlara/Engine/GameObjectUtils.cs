/*
 * Creates hidden GameObjects that can optionally persist across scene loads, and returns a
 * component of a given type, adding it only if none exists.
 */
namespace Torlara.Engine
{
	using System;
	using UnityEngine;

	internal class GameObjectUtils
	{
		internal static GameObject CreateGameObject(string name, HideFlags hideFlags = HideFlags.HideAndDontSave, bool makePersistent = true, bool makeDisabled = false)
		{
			var go = new GameObject(name);
			// The object stays inactive while its flags and persistence are set, and only then
			// takes the active state that makeDisabled asks for.
			go.SetActive(false);

			go.hideFlags = hideFlags;
			if (makePersistent)
				UnityEngine.Object.DontDestroyOnLoad(go);

			go.SetActive(!makeDisabled);
			return go;
		}

		internal static Component EnsureComponent(GameObject go, Type t)
		{
			if(go.GetComponent(t))
				return go.GetComponent(t);
			else return go.AddComponent(t);
		}
	}
}
