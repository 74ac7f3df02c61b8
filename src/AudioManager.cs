/*
 * Holds the game's music and sound-effect AudioSources behind a singleton and plays them only when
 * the player's settings allow. One second after Start, CheckAudio copies the Music and SFX prefs
 * into the music and sfx flags. A value of 1 means on, and anything else, including a missing key,
 * means off. Music play methods also skip a source that is already playing, while the stop methods
 * ignore the music flag.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioSource gameMusic;
    public AudioSource crowdBoo;
    public AudioSource crowdCheer;
    public AudioSource backgroundScore;
    public AudioSource anotherOpponent;
    public AudioSource friend;
    public AudioSource random;
    public AudioSource rematch;
    public AudioSource findingMatch;
    public bool music;
    public bool sfx;


    // Use this for initialization
    void Start()
    {
        Instance = this;
        // Because of the one-second delay, play calls made in the first second use the inspector
        // values of the flags; calling CheckAudio again after a settings change refreshes them.
        Invoke("CheckAudio", 1);
    }

    public void CheckAudio()
    {
        if (PlayerPrefs.GetInt("Music") == 1)
        {
            music = true;
        }
        else
        {
            music = false;
        }

        if (PlayerPrefs.GetInt("SFX") == 1)
        {
            sfx = true;
        }
        else
        {
            sfx = false;
        }
    }

    public void PlayBackgroundScore()
    {
        if (!backgroundScore.isPlaying && music)
        {
            backgroundScore.Play();
        }
    }

    public void StopBackgroundScore()
    {
        if (backgroundScore.isPlaying)
        {
            backgroundScore.Stop();
        }
    }

    public void PlayGameMusic()
    {
        if (!gameMusic.isPlaying && music)
        {
            gameMusic.Play();
        }
    }

    public void StopGameMusic()
    {
        if (gameMusic.isPlaying)
        {
            gameMusic.Stop();
        }
    }

    public void CrowdBoo()
    {
        // Play restarts the clip if it is already playing, unlike StartFindingMatch below, which
        // leaves a running clip alone.
        if (sfx)
        {
            crowdBoo.Play();
        }
    }

    public void CrowdCheer()
    {
        if (sfx)
        {
            crowdCheer.Play();
        }
    }

    public void AnotherOpponent()
    {
        if (sfx)
        {
            anotherOpponent.Play();
        }
    }

    public void FriendGame()
    {
        if (sfx)
        {
            friend.Play();
        }
    }

    public void RandomGame()
    {
        if (sfx)
        {
            random.Play();
        }
    }

    public void Rematch()
    {
        if (sfx)
        {
            rematch.Play();
        }
    }

    public void StartFindingMatch()
    {
        if (sfx)
        {
            if (!findingMatch.isPlaying)
                findingMatch.Play();
        }
    }

    public void StopFindingMatch()
    {
        // The finding-match loop is stopped only while sfx is on, and ChallengeManager.instance is
        // dereferenced on every call.
        if (sfx)
        {
            findingMatch.Stop();
        }
        // The TorlaraAds object is hidden whether or not sfx is on.
        ChallengeManager.instance.TorlaraAds.SetActive(false);
    }


}
