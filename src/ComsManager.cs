/////////////////////////////////////////////////////////////////
// ComsManager
/////////////////////////////////////////////////////////////////
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api.Messages;
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

//Handles loading scene and impacts of maintenance mode
public class ComsManager : MonoBehaviour 
{
	public GameObject noConnectionPopup;
	public GameObject loadingIndicator;
    public GameObject maintenanceIndicator;
    public Text timeLeft;
    public int timespan;

	void Start () 
	{
        // Each fresh load targets "Main". SetTargetScene can change the target before Load runs.
        MainMenuScript.targetScene = "Main"; 
        StartCoroutine("Load");
        ScriptMessage.Listener += MessageListener;
	}

    //Load coroutine - waits until fully loaded, test connection, try to load main scene, present menu on fail
    IEnumerator Load()
    {

        // The loading indicator appears only after the splash screen is gone. After that there is
        // a fixed 7-second wait.
        while (Application.isShowingSplashScreen)
            yield return null;
        loadingIndicator.SetActive(true);
        yield return new WaitForSeconds(7.0f);
        //if a maintenance mode was started within the 15 minute window while the app was closed, enable it now
        if (PlayerPrefs.HasKey("Maintenance") && PlayerPrefs.GetInt("Maintenance") == 1)
        {
            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            double timestamp = PlayerPrefsX.GetDouble("MaintenanceTime");
            DateTime newTime = epochStart.AddMilliseconds(timestamp).ToLocalTime();
            // timespan is the seconds since maintenance began. For example, a start 5 minutes ago
            // gives 300, and the countdown shows 10:00.
            timespan = (int)System.DateTime.Now.Subtract(newTime).TotalSeconds;
            // The maintenance window is 15 * 60 = 900 seconds.
            if(timespan <= 15 * 60)
            {
                SetTime(timespan);
                maintenanceIndicator.SetActive(true);
                // CountDown schedules itself every second until the window ends.
                CountDown();
                loadingIndicator.SetActive(false);
                yield break;
            }
            else
            {
                PlayerPrefs.SetInt("Maintenance", 0);
            }
        }
        yield return new WaitForSeconds(3.0f);
        if (GS.Available)
        {           
            // The listener is removed before the scene change.
            ScriptMessage.Listener -= MessageListener;
            Application.LoadLevel(1);
        }
        else
        {
            noConnectionPopup.SetActive(true);
        }
        loadingIndicator.SetActive(false);
    }


    //for general load event
    private void SetTargetScene(string message)
    {
        Debug.Log(" ******* Load " + message + " **********");
        MainMenuScript.targetScene = message;
        StartCoroutine("Load");
    }

    public void TryReloading()
    {
        noConnectionPopup.SetActive(false);
        StartCoroutine("Load");
    }

    //Server message received to enable/disable maintenance mode
    //if the event happened 15 minutes or less before, enable maintenance mode. Else disable
    private void MessageListener(ScriptMessage message)
    {
        if(message.ExtCode == "maintenanceStart")
        {
            double timestamp = message.Data.GetDouble("StartTime").Value;
            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            DateTime newTime = epochStart.AddMilliseconds(timestamp).ToLocalTime();
            timespan = (int)System.DateTime.Now.Subtract(newTime).TotalSeconds;
            if(timespan <= 15 * 60)
            {
                // Stopping by name works only because Load is always started by its string name.
                StopCoroutine("Load");
                PlayerPrefsX.SetDouble("MaintenanceTime", timestamp);
                SetTime(timespan);
                maintenanceIndicator.SetActive(true);
                CancelInvoke("CountDown");
                CountDown();
                PlayerPrefs.SetInt("Maintenance", 1);
                loadingIndicator.SetActive(false);
            }
            else
            {
                PlayerPrefs.SetInt("Maintenance", 0);
            }
        }
    }

    //Main function which allows for constant updates of timespan
    void CountDown()
    {
        SetTime(timespan);
        timespan++;
        // Past 900 seconds, the indicator is hidden and loading restarts.
        if(timespan <= 15 * 60)
            Invoke("CountDown", 1.0f);
        else
        {
            maintenanceIndicator.SetActive(false);
            StartCoroutine("Load");
        }
    }
    
    //showing remaining timespan in the right format
    void SetTime(int timePassed)
    {
        // totalSeconds is the time remaining. For example, 130 seconds passed gives 770, shown as
        // "12:50".
        int totalSeconds = 15 * 60 - timePassed;
        int minutes = totalSeconds/60;
        int seconds = totalSeconds % 60;

        timeLeft.text = minutes + ":" + seconds.ToString("00");
    }

    //No multitasking when maintenance mode is active
    private void OnApplicationPause(bool paused)
    {
        // While maintenance is shown, sending the app to the background quits it.
        if(paused && maintenanceIndicator.activeSelf)
        {
            Application.Quit();
        }
    }
}
