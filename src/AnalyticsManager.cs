using UnityEngine;
using Analytics;

//This class is responsible for logging analytic events to the Flurry service.
public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager Instance; //Singleton.

    private const string FLURRY_API_KEY_ANDROID = "YOUR_FLURRY_ANDROID_API_KEY";
    private const string FLURRY_API_KEY_IOS = "YOUR_FLURRY_IOS_API_KEY";

    /// <summary>
    /// Instance is only set in Start, so callers in another object's Awake still see it as null.
    /// </summary>
    void Start()
    {
        Instance = this; //Singleton assignment.

        Flurry.Instance.StartSession(FLURRY_API_KEY_ANDROID, FLURRY_API_KEY_IOS); //Starts the Flurry Analytics session.

        Flurry.Instance.SetLogLevel(LogLevel.All); //Sets the desired log level for Flurry Analytics.

        //Specific Android calls...
        Analytics.FlurryAndroid.SetLogEnabled(true);
        Analytics.FlurryAndroid.SetLogLevel(LogLevel.All);
    }

    //Logs event Action and Category with label.
    public void LogEvent(string eventCategory, string eventAction, string eventLabel)
    {
        //Sets Flurry event parameters.
        Flurry.Instance.LogEvent(eventCategory, new System.Collections.Generic.Dictionary<string, string>
        {
            {"sub-category 1", eventAction},
            {"sub-category 2", eventLabel},
        });
    }

    //Logs event Action and Category.
    public void LogEvent(string eventCategory, string eventAction)
    {
        // This compares with the literal text "null"; a real null reference takes the parameter
        // branch.
        if (eventAction == "null")
        {
            // Log event page just has a category and no eventAction. eventAction is set to "null" from screens , to make event page work as event.
            Flurry.Instance.LogEvent(eventCategory);
        }
        else
        {
            //Sets Flurry event parameters.
            Flurry.Instance.LogEvent(eventCategory, new System.Collections.Generic.Dictionary<string, string>
            {
                {"sub-category", eventAction},
            });
        }
    }
    //Analytics_GamePlay
    //Pvp

    public void Pvp_Friend()
    {
        LogEvent("Head To Head", "Friend");
    }

    public void Pvp_Random()
    {
        LogEvent("Head To Head", "Random");
    }

    public void Pvp_Rematch()
    {
        LogEvent("Head To Head", "Rematch");
    }

    public void Pvp_AnotherOpponent()
    {
        LogEvent("Head To Head", "Another Opponent");
    }

    public void Pvp_GuestPlay()
    {
        LogEvent("Head To Head", "Guest Play");
    }

    //Partnership


    public void Pship_Friend()
    {
        LogEvent("Partnership", "Friend");
    }

    public void Pship_Random()
    {
        LogEvent("Partnership", "Random");
    }

    public void Pship_Rematch()
    {
        LogEvent("Partnership", "Rematch");
    }

    public void Pship_Play()
    {
        LogEvent("Partnership", "Play");
    }

    public void Pship_GuestPlay()
    {
        LogEvent("Partnership", "Guest Play");
    }
}
