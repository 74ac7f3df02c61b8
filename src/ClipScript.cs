/////////////////////////////////////////////////////////////////
// ClipScript
/////////////////////////////////////////////////////////////////
using UnityEngine;
using GameSparks.Api.Messages;

//each video gets this script attached to it
public class ClipScript : MonoBehaviour
{
    public static ClipScript Instance;
	public Animator animator;
	public Animator scoreCardAnimator;
    public bool isPvP;
    public SpriteRenderer ads;
    public RectTransform ball;
    public GameObject freezeFrameTarget;

    void Start()
	{
        // Instance is assigned in Start, so it is null before this object has started.
        Instance = this;
        isPvP = false;
		animator = GetComponent<Animator>();
	}

    //Called in freezeframe to open the ads panel over a frozen player
    private void ShowFreezeFrame()
    {
        freezeFrameTarget.SetActive(true);
        ads.enabled = true;
    }

    //Called during out animation to make sure the ball goes inbetween stumps
    public void SendBallToBackLayer()
    {
        // Siblings at higher indices draw over the ball.
        ball.SetSiblingIndex(1);
    }

    //Called for end of out animation to make sure ball goes in front of stumps
    public void BringBallToFrontLayer()
    {
        // Index 3 draws the ball over siblings at lower indices.
        ball.SetSiblingIndex(3);
    }

    //Called after the player has closed ads modal, trigger plays fadeout instead of fadein
	public void HideFreezeFrame()
	{
        animator.SetTrigger("Hide");
	}

    //Starts the bowl clip - randomizes between bowl and bowl fast
	public void PlayRunUpClip()
	{
        // All triggers are cleared first. Otherwise one left over from the previous ball could
        // fire a transition during this run-up.
        animator.ResetTrigger("BowlFast");
        animator.ResetTrigger("Bowl");
        animator.ResetTrigger("Out");
        animator.ResetTrigger("Bat");
        animator.ResetTrigger("Hide");
        // The integer Range excludes the maximum, so this is 0 or 1, an even split.
        if (Random.Range(0, 2) == 0)
        {
            animator.SetTrigger("Bowl");
        }
        else
        {
            animator.SetTrigger("BowlFast");
        }
    }

    //Starts the out clip with a bat style variation
	public void PlayOutClip()
	{
        // BatStyle is 0 to 3. The Animator needs an out transition for each value.
        animator.SetInteger("BatStyle", Random.Range(0, 4));
        animator.SetTrigger("Out");
	}

    //Starts a bat clip which has been produced with either 1, 2 or 4 Runs
	public void PlayRunsScored(int runs)
	{
        if (runs != 6)
        {
            // The number of bat variants depends on the run count and on whether the fast bowl is
            // frozen. Non-six runs get 0–5 fast or 0–4 otherwise. A six gets 0–3 fast or 0–2
            // otherwise.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("BowlFreeze_Fast"))
                animator.SetInteger("BatStyle", Random.Range(0, 6));
            else
                animator.SetInteger("BatStyle", Random.Range(0, 5));
        }
        else
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("BowlFreeze_Fast"))
                animator.SetInteger("BatStyle", Random.Range(0, 4));
            else
                animator.SetInteger("BatStyle", Random.Range(0, 3));
        }
        animator.SetTrigger("Bat");
	}

    //Start game again - either Question Clip or starting from frawgtown
    public void ContinueGame()
    {
        QuestionManager.Instance.ContinueGame();
    }

    //Animation event for videos only to make sure player frame is only hidden if videoclip is not PVP
    public void Deactivate()
    {
        if(!isPvP)
		    freezeFrameTarget.SetActive(false);
	}

    //Call from freezeframe clip for either out in pvp clip or partnership score card pops up
    public void PlayScoreCard()
    {
        scoreCardAnimator.SetTrigger("Toggle");
    }

    //crowd cheer
	public void PlayCheer()
	{
        AudioManager.Instance.CrowdCheer();
    }

    //crowd gets disappointed for out ball
	public void PlayBoo()
	{
        AudioManager.Instance.CrowdBoo();
	}
}
