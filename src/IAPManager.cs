using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bails wallet. A logged-in account starts from its Currency1; after that the balance is kept
/// on this device under the player's Facebook id. Guests have none.
/// </summary>
public class IAPManager : MonoBehaviour
{
    public static IAPManager Instance;
    public GameObject bailsHolder;
    public GameObject restoredPopup;
    public Text bailsText;

    int bails;

    void Start()
    {
        Instance = this;
    }

    public int GetBails()
    {
        return bails;
    }

    public void SetBails(int b)
    {
        SaveBails(PlayerPrefs.GetInt("Bails" + UserManager.instance.facebookId, b));
    }

    public void SetBailsToZero()
    {
        bails = 0;
        bailsText.text = "0";
    }

    public void AddBails(int b)
    {
        SaveBails(bails + b);
    }

    public void UseBails(int b)
    {
        SaveBails(bails - b);
    }

    void SaveBails(int b)
    {
        bails = b;
        PlayerPrefs.SetInt("Bails" + UserManager.instance.facebookId, bails);
        bailsText.text = bails.ToString();
    }

    public void ShowBails()
    {
        bailsHolder.SetActive(true);
    }

    public void HideBails()
    {
        bailsHolder.SetActive(false);
    }
}
