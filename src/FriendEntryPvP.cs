using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One friend in a friends panel. Choosing it challenges the friend; a PvP choice stays the
/// activeInstance that an offline start reads.
/// </summary>
public class FriendEntryPvP : MonoBehaviour
{
    public static FriendEntryPvP activeInstance;
    public string userName, facebookId, userId;
    public Image profilePicture;
    public Text userNameLabel;
    public bool partnership;

    public void SetData(string name, string fbId, string pid, bool forPartnership)
    {
        userName = name;
        facebookId = fbId;
        userId = pid;
        partnership = forPartnership;
        userNameLabel.text = name;
        PictureLoader.Instance.LoadPicture(profilePicture, facebookId);
    }

    public void Challenge()
    {
        if (partnership)
        {
            ChallengeManager.instance.PartnershipChallenge_Friend(new List<string> { userId }, userName);
        }
        else
        {
            activeInstance = this;
            ChallengeManager.instance.PvP_Friend(new List<string> { userId });
        }
    }
}
