/*
 * Stores doubles in PlayerPrefs as round-trip "R" strings so that they read back exactly; a
 * missing key reads as 0.
 */
using UnityEngine;

public class PlayerPrefsX : MonoBehaviour
{
    public static double GetDouble(string key)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return 0;
        }
        return double.Parse(PlayerPrefs.GetString(key));
    }

    public static void SetDouble(string key, double value)
    {
        PlayerPrefs.SetString(key, value.ToString("R"));
    }
}
