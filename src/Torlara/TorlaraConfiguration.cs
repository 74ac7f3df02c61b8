using UnityEngine;

namespace Torlara
{
    /// <summary>
    /// The game's SDK settings, loaded from the resource "Torlara Configuration".
    /// </summary>
    public class TorlaraConfiguration : ScriptableObject
    {
        public string gameId;
        public string devId;
        public string bundle;
        public bool testMode;

        internal bool IsComplete()
        {
            return !string.IsNullOrEmpty(gameId) && !string.IsNullOrEmpty(devId) && !string.IsNullOrEmpty(bundle);
        }
    }
}
