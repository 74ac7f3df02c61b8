/*
 * Tracks the current page of a ScrollSnap carousel with a row of dots: the current dot is fully
 * opaque and the dot it leaves drops to half alpha. Left and Right move the highlight under a 0.2
 * s cooldown that raises a blocker, and Reset scrolls back to the first page one step at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ScreenshotScript_2 : MonoBehaviour {

    public static ScreenshotScript_2 Instance;
    public GameObject blocker;
    public Image[] dots;
    public ScrollSnap scroll;

    /// <summary>
    /// cooldown and the blocker together block input for 0.2 s after each step.
    /// </summary>
    bool cooldown;
    int currentDot;
    void Start () {
        Instance = this;
    }

    public void Reset(){
        StartCoroutine(ResetCoroutine());
    }

    /// <summary>
    /// Dims the current dot, then moves back one page every 0.2 s until page 0, and finally lights
    /// dot 0.
    /// </summary>
    IEnumerator ResetCoroutine(){
        Color col = dots[currentDot].color;
        col.a = 0.5f;
        dots[currentDot].color = col;
        while (currentDot > 0)
        {
            scroll.PreviousScreen();
            yield return new WaitForSeconds(0.2f);
            currentDot--;
        }
        col = dots[currentDot].color;
        col.a = 1f;
        dots[currentDot].color = col;
        yield return null;
    }

    /// <summary>
    /// currentDot indexes dots directly, so it must stay between 0 and dots.Length - 1.
    /// </summary>
    public void Right(){
        if(cooldown){
            return;
        }
        cooldown = true;
        blocker.SetActive(true);
        Color col = dots[currentDot].color;
        col.a = 0.5f;
        dots[currentDot].color = col;
        currentDot++;
        col = dots[currentDot].color;
        col.a = 1f;
        dots[currentDot].color = col;
        // CooldownComplete lifts both the cooldown and the blocker.
        Invoke("CooldownComplete", 0.2f);
    }

    public void Left(){
        if(cooldown){
            return;
        }
        cooldown = true;
        blocker.SetActive(true);
        Color col = dots[currentDot].color;
        col.a = 0.5f;
        dots[currentDot].color = col;
        currentDot--;
        col = dots[currentDot].color;
        col.a = 1f;
        dots[currentDot].color = col;
        Invoke("CooldownComplete", 0.2f);
    }

    void CooldownComplete(){
        cooldown = false;
        blocker.SetActive(false);
    }
}
