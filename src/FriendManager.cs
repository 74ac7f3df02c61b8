/*
 * Lists the player's Facebook friends who also play under a chosen panel. LoadFriends clears the
 * previous entries and asks the Graph API for /me/friends. It then sends one searchPlayers event
 * per friend by name and adds an entry for each returned player whose fbId equals that friend's
 * id. The two public calls differ only in the parent panel and the partnership flag passed to each
 * entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using GameSparks.Api.Requests;
using GameSparks.Core;

/// <summary>
/// Fills the friends panels with the player's Facebook friends who play. A friend plays when a
/// player search by the friend's name finds the friend's Facebook id.
/// </summary>
public class FriendManager : MonoBehaviour
{
    public static FriendManager Instance;
    public GameObject entryPrefab;
    public GameObject friendsParent, friendsParentPvp;

    /// <summary>
    /// Shared by both panels, so loading either one removes the entries of the other.
    /// </summary>
    private List<GameObject> friendEntries = new List<GameObject>();

    void Start()
    {
        Instance = this;
    }

    public void GetFriends()
    {
        LoadFriends(friendsParent, true);
    }

    public void GetFriendsPvP()
    {
        LoadFriends(friendsParentPvp, false);
    }

    void LoadFriends(GameObject parent, bool partnership)
    {
        foreach (GameObject entry in friendEntries)
            Destroy(entry);
        friendEntries.Clear();

        FB.API("/me/friends", HttpMethod.GET, (result) =>
        {
            // On a failed friends call the panel stays empty, and nothing is reported.
            if (result.Error != null)
            {
                return;
            }
            foreach (IDictionary friend in (IList)result.ResultDictionary["data"])
            {
                string fbId = friend["id"] as string;
                // The id check leaves out other players who share the friend's name. Responses
                // arrive in any order, so entries follow response order, not the order of the
                // friends list.
                new LogEventRequest().SetEventKey("searchPlayers").SetEventAttribute("playerName", friend["name"] as string).SetEventAttribute("skipLimit", 0).Send((response) =>
                {
                    if (!response.HasErrors)
                    {
                        foreach (GSData data in response.ScriptData.GetGSDataList("Players"))
                        {
                            if (data.GetString("fbId") == fbId)
                            {
                                AddEntry(parent, data, partnership);
                            }
                        }
                    }
                });
            }
        });
    }

    void AddEntry(GameObject parent, GSData data, bool partnership)
    {
        GameObject entry = Instantiate(entryPrefab);
        entry.transform.SetParent(parent.transform);
        // Resets the local scale, which reparenting with the world transform kept may have
        // changed.
        entry.transform.localScale = Vector3.one;
        entry.GetComponent<FriendEntryPvP>().SetData(data.GetString("playerName"), data.GetString("fbId"), data.GetString("pid"), partnership);
        friendEntries.Add(entry);
    }
}
