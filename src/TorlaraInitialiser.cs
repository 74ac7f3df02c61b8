using UnityEngine;
using System;
using Torlara;

/// <summary>
/// Starts the Torlara SDK as this object's Start runs.
/// </summary>
public class TorlaraInitialiser : MonoBehaviour 
{
	private static Action<bool> ko;
	
	void Start () 
	{
		// Torlara sdk initialise
		Sdk.Init((hasAds) => 
		{
			if (!hasAds)
			{
				Debug.LogWarning("Torlara SDK does not have ads. Do something else here?");
			}
			else
			{
				Debug.Log("TORLARA has ads");
			}
		});
	}
}
