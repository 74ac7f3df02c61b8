/*
 * Shows four leaderboards (runs, wins, perfect and partnership) on one panel and loads their rows
 * in pages of 16 from GameSparks. GetLeaderBoardData clears any earlier rows and starts one
 * first-page fetch per board. Each reply lowers the shared load counter, and the reply that brings
 * it to zero reveals the screen and hides the shared preloader. The scroll handlers fetch further
 * pages from the current row count when a list reaches its end. The toggle methods show or hide
 * each board's content and its button bar.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScript : MonoBehaviour
{

    /// <summary>
    /// Assigned in Start, so it stays unset until this component's Start has run.
    /// </summary>
    public static LeaderboardScript Instance;

    public GameObject leaderboadPanel, pvpData, partnershipData, pvpButtonImageBar, partnershipButtonImageBar;
    public GameObject winsData, perfectData, runsData, winsButtonImageBar, perfectButtonImageBar, runsButtonImageBar;
    public GameObject winsDataParent, perfectDataParent, runsDataParent, partnershipDataParent, pvpBoardPrefab, partnershipBoardPrefab;
    public GameObject winPreloader, perfectPreloader, runsPreloader, partnershipPreloader, guestMessage;
    /// <summary>
    /// Each count is both the number of rows shown and the offset of the next page request.
    /// </summary>
    public int winCount, runsCount, perfectCount, partnershipCount;
    public List<GameObject> winEntries = new List<GameObject>();
    public List<GameObject> runsEntries = new List<GameObject>();
    public List<GameObject> perfectEntries = new List<GameObject>();
    public List<GameObject> partnershipEntries = new List<GameObject>();

    /// <summary>
    /// Each flag stops a second request for its board while one is still pending.
    /// </summary>
    private bool winsLoading = false, runsLoading = false, perfectLoading = false, partnershipLoading = false;

    /// <summary>
    /// The number of first-page replies still to arrive before the screen is revealed;
    /// GetLeaderBoardData sets it to 4.
    /// </summary>
    private int load = 0;

    void Start()
    {
        Instance = this;   
    }
  

    public void GetLeaderBoardData()
    {
        // When the facebookId equals "X", the guest message is shown, and the reveal is delayed 3
        // seconds through ShowLeaderboard.
        if (UserManager.instance.facebookId == "X")
        {
            guestMessage.SetActive(true);
        }
        MainMenuScript.Instance.ToggleSidePanel();
        AnalyticsManager.Instance.LogEvent("Leaderboard", "Opened");
        MainMenuScript.currentMenu = "None";
        // This shared preloader stays active until the last first-page reply arrives, and the
        // reply handlers test it before revealing anything.
        ChallengeManager.instance.partnershipPreloader.SetActive(true);
        leaderboadPanel.SetActive(true);

        // Rows are destroyed and the counts zeroed, so reopening without closing fetches from
        // offset 0 again.
        foreach (GameObject entry in runsEntries)
        {
            Destroy(entry);
        }
        runsEntries.Clear();
        runsCount = 0;

        foreach (GameObject entry in perfectEntries)
        {
            Destroy(entry);
        }
        perfectEntries.Clear();
        perfectCount = 0;

        foreach (GameObject entry in winEntries)
        {
            Destroy(entry);
        }
        winEntries.Clear();
        winCount = 0;



        foreach (GameObject entry in partnershipEntries)
        {
            Destroy(entry);
        }
        partnershipEntries.Clear();
        partnershipCount = 0;


        // The flags are cleared so that the four opening fetches below are sent even if an earlier
        // request has not replied yet.
        winsLoading = false;
        runsLoading = false;
        perfectLoading = false;
        partnershipLoading = false;
        load = 4;
        GetData_PerfectBoard(16);
        GetData_RunsBoard(16);
        GetData_WinBoard(16);
        GetData_PartnershipBoard(16);



    }

    /// <summary>
    /// Only the counts are reset here. The rows stay in the hierarchy until the next
    /// GetLeaderBoardData destroys them.
    /// </summary>
    public void CloseLeaderboard()
    {
        runsCount = 0;
        winCount = 0;
        perfectCount = 0;
        partnershipCount = 0;
        leaderboadPanel.SetActive(false);
        MainMenuScript.Instance.DetermineScreen();
        if (MainMenuScript.currentMenu == "Main")
        {
            MainMenuScript.Instance.ShowMainPanel();
        }
    }

    public void WinBoardScroll(Vector2 pos)
    {
        // The next page is requested only at the list's bottom end (pos.y under 0.001) and only
        // when the count is a whole multiple of 16. For example, 32 rows request offset 32. At 40
        // rows, 40 % 16 = 8, so a short final page has arrived and nothing more is fetched.
        if (pos.y < 0.001f && winCount % 16 == 0)
        {
            GetData_WinBoard(16);
        }
    }

    public void RunsBoardScroll(Vector2 pos)
    {
        Debug.Log(pos.y + "   ***   " + (runsCount % 16));
        if (pos.y < 0.001f && runsCount % 16 == 0)
        {
            GetData_RunsBoard(16);
        }
    }

    public void PerfectBoardScroll(Vector2 pos)
    {

        if (pos.y < 0.001f && perfectCount % 16 == 0)
        {
            GetData_PerfectBoard(16);
        }
    }

    public void PartnershipBoardScroll(Vector2 pos)
    {
        if (pos.y < 0.001f && partnershipCount % 16 == 0)
        {
            GetData_PartnershipBoard(16);
        }
    }

    /// <summary>
    /// The runs, wins and perfect loaders follow the same pattern and differ only in short code,
    /// parent, list, count and score field. Here the score comes from the "runs" value, while the
    /// wins and perfect boards read "count".
    /// </summary>
    void GetData_RunsBoard(int EntriesToLoad)
    {
        if (!runsLoading)
        {
            runsLoading = true;
            runsPreloader.SetActive(true);
            // The offset is the current row count, so pages join on in order. A page shorter than
            // EntriesToLoad marks the end for the scroll handlers.
            new LeaderboardDataRequest().SetLeaderboardShortCode("runsBoard").SetEntryCount(EntriesToLoad).SetOffset(runsCount).Send((response) =>
            {
                foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
                {
                    GameObject newEntry = Instantiate(pvpBoardPrefab);
                    newEntry.transform.SetParent(runsDataParent.transform);
                    newEntry.transform.localScale = Vector3.one;
                    // The rank is the server's rank, and the avatar id comes from the "FB"
                    // external id.
                    newEntry.GetComponent<PvpBoardEntry>().SetData(entry.UserName, entry.ExternalIds.GetString("FB"), entry.Rank.ToString(), entry.GetNumberValue("runs").ToString(), entry.UserId);
                    runsEntries.Add(newEntry);
                    runsCount++;
                };
                // Scroll-triggered pages also pass through this decrement, not just the four
                // opening fetches.
                load--;
                if (load == 0 && ChallengeManager.instance.partnershipPreloader.activeSelf)
                {
                    if (UserManager.instance.facebookId == "X")
                    {
                        // ShowLeaderboard is called by name through Invoke, so renaming that
                        // method breaks this call without a compile error.
                        Invoke("ShowLeaderboard", 3f);

                    }
                    else
                    {
                        MainMenuScript.currentMenu = "Leaderboard";
                        MainMenuScript.Instance.HideMainPanel();
                        ChallengeManager.instance.partnershipPreloader.SetActive(false);
                    }
                }
                // The board's own preloader and flag are cleared last, after rows are built and
                // the reveal check has run.
                runsPreloader.SetActive(false);
                runsLoading = false;
            });
        }
    }


    void GetData_WinBoard(int EntriesToLoad)
    {
        if (!winsLoading)
        {
            winsLoading = true;
            winPreloader.SetActive(true);
            new LeaderboardDataRequest().SetLeaderboardShortCode("winBoard").SetEntryCount(EntriesToLoad).SetOffset(winCount).Send((response) =>
            {
                foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
                {
                    GameObject newEntry = Instantiate(pvpBoardPrefab);
                    newEntry.transform.SetParent(winsDataParent.transform);
                    newEntry.transform.localScale = Vector3.one;
                    newEntry.GetComponent<PvpBoardEntry>().SetData(entry.UserName, entry.ExternalIds.GetString("FB"), entry.Rank.ToString(), entry.GetNumberValue("count").ToString(), entry.UserId);
                    winEntries.Add(newEntry);
                    winCount++;
                };
                load--;
                if (load == 0 && ChallengeManager.instance.partnershipPreloader.activeSelf)
                {
                    if (UserManager.instance.facebookId == "X")
                    {
                        Invoke("ShowLeaderboard", 3f);

                    }
                    else
                    {
                        MainMenuScript.currentMenu = "Leaderboard";
                        MainMenuScript.Instance.HideMainPanel();
                        ChallengeManager.instance.partnershipPreloader.SetActive(false);
                    }
                }
                winPreloader.SetActive(false);
                winsLoading = false;
            });
        }
    }

    void GetData_PerfectBoard(int EntriesToLoad)
    {
        if (!perfectLoading)
        {
            perfectLoading = true;
            perfectPreloader.SetActive(true);
            new LeaderboardDataRequest().SetLeaderboardShortCode("perfectBoard").SetEntryCount(EntriesToLoad).SetOffset(perfectCount).Send((response) =>
            {
                foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
                {
                    GameObject newEntry = Instantiate(pvpBoardPrefab);
                    newEntry.transform.SetParent(perfectDataParent.transform);
                    newEntry.transform.localScale = Vector3.one;
                    newEntry.GetComponent<PvpBoardEntry>().SetData(entry.UserName, entry.ExternalIds.GetString("FB"), entry.Rank.ToString(), entry.GetNumberValue("count").ToString(), entry.UserId);
                    perfectEntries.Add(newEntry);
                    perfectCount++;
                };
                load--;
                if (load == 0 && ChallengeManager.instance.partnershipPreloader.activeSelf)
                {
                    if (UserManager.instance.facebookId == "X")
                    {
                        Invoke("ShowLeaderboard", 3f);

                    }
                    else
                    {
                        MainMenuScript.currentMenu = "Leaderboard";
                        MainMenuScript.Instance.HideMainPanel();
                        ChallengeManager.instance.partnershipPreloader.SetActive(false);
                    }
                }
                perfectPreloader.SetActive(false);
                perfectLoading = false;
            });
        }
    }

    /// <summary>
    /// Partnership rows come from a LogEventRequest script event rather than a leaderboard request.
    /// Paging is passed as "EntryCount" and "skipLimit" attributes, and rows are read from a "Data"
    /// list in ScriptData.
    /// </summary>
    void GetData_PartnershipBoard(int EntriesToLoad)
    {
        if (!partnershipLoading)
        {
            partnershipLoading = true;
            partnershipPreloader.SetActive(true);
            new LogEventRequest().SetEventKey("partnershipLeaderboardData").SetEventAttribute("EntryCount", EntriesToLoad).SetEventAttribute("skipLimit", partnershipCount).Send((response) =>
            {
                // An empty or failed reply adds no rows, but still counts towards load, so the
                // screen is revealed when it is the last reply.
                if (response.ScriptData == null || response.ScriptData.GetGSDataList("Data") == null)
                {
                    partnershipPreloader.SetActive(false);
                    partnershipLoading = false;
                    if (--load == 0 && ChallengeManager.instance.partnershipPreloader.activeSelf)
                        Invoke("ShowLeaderboard", UserManager.instance.facebookId == "X" ? 3f : 0f);
                    return;
                }

                foreach (GSData entry in response.ScriptData.GetGSDataList("Data"))
                {
                    GameObject newEntry = Instantiate(partnershipBoardPrefab);
                    newEntry.transform.SetParent(partnershipDataParent.transform);
                    newEntry.transform.localScale = Vector3.one;
                    // The rank is computed here from row order, not taken from the reply. With 16
                    // rows already shown, the first row of the next page gets "17".
                    newEntry.GetComponent<PartnershipBoardEntry>().SetData(
                        entry.GetString("p1name"),
                        entry.GetString("p2name"),
                        entry.GetString("p1fbId"),
                        entry.GetString("p2fbId"),
                        (partnershipCount + 1).ToString(),
                        entry.GetInt("score").ToString(),
                        entry.GetString("player1"),
                        entry.GetString("player2"));
                    partnershipEntries.Add(newEntry);
                    partnershipCount++;
                };
                load--;
                if (load == 0 && ChallengeManager.instance.partnershipPreloader.activeSelf)
                {
                    if (UserManager.instance.facebookId == "X")
                    {
                        Invoke("ShowLeaderboard", 3f);

                    }
                    else
                    {
                        MainMenuScript.currentMenu = "Leaderboard";
                        MainMenuScript.Instance.HideMainPanel();
                        ChallengeManager.instance.partnershipPreloader.SetActive(false);
                    }
                }
                partnershipPreloader.SetActive(false);
                partnershipLoading = false;
            });

            
        }
    }


    /// <summary>
    /// Used as the delayed reveal path. It also hides the guest message that GetLeaderBoardData may
    /// have shown.
    /// </summary>
    void ShowLeaderboard()
    {
        MainMenuScript.currentMenu = "Leaderboard";
        ChallengeManager.instance.partnershipPreloader.SetActive(false);
        MainMenuScript.Instance.HideMainPanel();
        guestMessage.SetActive(false);
    }

    /// <summary>
    /// The partnership and PvP toggles show the button bar together with the data.
    /// </summary>
    public void PartnershipDataToggle(bool active)
    {
        if (active)
        {
            partnershipData.SetActive(true);
            partnershipButtonImageBar.SetActive(true);
        }
        else
        {
            partnershipData.SetActive(false);
            partnershipButtonImageBar.SetActive(false);
        }

    }

    public void PvpDataToggle(bool active)
    {
        if (active)
        {
            pvpData.SetActive(true);
            pvpButtonImageBar.SetActive(true);
        }
        else
        {
            pvpData.SetActive(false);
            pvpButtonImageBar.SetActive(false);
        }

    }

    /// <summary>
    /// In the wins, perfect and runs toggles the bar is inverted: it is visible while the data is
    /// hidden and hidden while the data is shown.
    /// </summary>
    public void WinsDataToggle(bool active)
    {
        if (!active)
        {
           
            winsData.SetActive(false);
            winsButtonImageBar.SetActive(true);
        }else
        {
            winsData.SetActive(true);
            winsButtonImageBar.SetActive(false);
        }

    }

    /// <summary>
    /// Same inverted pairing as WinsDataToggle, applied to the perfect board's data and bar.
    /// </summary>
    public void PerfectDataToggle(bool active)
    {
        if (!active)
        {
            
            perfectData.SetActive(false);
            perfectButtonImageBar.SetActive(true);
        }
        else
        {
            
            perfectData.SetActive(true);
            perfectButtonImageBar.SetActive(false);
        }

    }

    /// <summary>
    /// Same inverted pairing as WinsDataToggle, applied to the runs board's data and bar.
    /// </summary>
    public void RunsDataToggle(bool active)
    {
        if (!active)
        {
           
            runsData.SetActive(false);
            runsButtonImageBar.SetActive(true);
        }
        else
        {
           
            runsData.SetActive(true);
            runsButtonImageBar.SetActive(false);
        }

    }

}
