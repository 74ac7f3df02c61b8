/*
 * Plays an opponent's animation clips by firing the animator triggers "Bowl", "Out" and "Bat", and
 * shows or hides a freeze-frame object.
 */
using UnityEngine;

public class OpponentClipPlayer : MonoBehaviour
{

    public static OpponentClipPlayer Instance;

    public Animator animator;
    public GameObject freezeFrameTarget;

	// Use this for initialization
	void Start ()
    {
		
	}

    /// <summary>
    /// Registers itself as Instance and fetches its Animator again on every enable, replacing any
    /// Inspector value; the copy enabled most recently wins.
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
        animator = GetComponent<Animator>();
    }

    public void ShowFreezeFrame()
    {
        freezeFrameTarget.SetActive(true);
    }

    public void HideFreezeFrame()
    {
        freezeFrameTarget.SetActive(false);
    }

    public void PlayRunUpClip()
    {
        animator.SetTrigger("Bowl");
    }

    public void PlayOutClip()
    {
        animator.SetTrigger("Out");
    }

    public void PlayRunsScored()
    {
        animator.SetTrigger("Bat");
    }

    public void ContinueGame()
    {
    }

    public void Deactivate()
    {
    }
}
