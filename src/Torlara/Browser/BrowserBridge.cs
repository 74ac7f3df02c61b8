using Torlara.Engine;
using UnityEngine;

namespace Torlara.Browser
{
    /// <summary>
    /// Receives messages from an in-app browser. The desktop has none, so none arrive.
    /// </summary>
    internal class BrowserBridge : MonoBehaviour
    {
        private static BrowserBridge instance;

        internal static void Create()
        {
            if (instance.IsNull())
                instance = GameObjectUtils.CreateGameObject("Torlara Browser Bridge").AddComponent<BrowserBridge>();
        }
    }
}
