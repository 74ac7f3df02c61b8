// Stand-in for the OneAudience SDK component: prints the app id it is started with.
using UnityEngine;

public class OneAudienceUnity : MonoBehaviour
{
    public void init(string appId)
    {
        Debug.Log("OneAudience: init " + appId);
    }
}
