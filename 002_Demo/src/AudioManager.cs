/*
 * Plays sounds by name. Each request clones the audioSource prefab, picks a clip and volume by
 * name, plays it, and returns the new GameObject. Callers own that object and destroy it later,
 * for example with a timed Destroy. When the saved "audio" setting is off, callers get a silent,
 * unplayed object instead, so their Destroy calls still have a target. Background music uses a
 * single looping source that is created once and muted according to the same setting. Awake also
 * applies the saved "haptic" setting to the vibration library.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Prefab with an AudioSource component; it is cloned for every sound and for the music source.
    /// </summary>
    public GameObject audioSource;

    private Transform audioParent;

    public AudioClip brush;
    public AudioClip mud;

    public AudioClip poxIn;
    public AudioClip poxBow;

    public AudioClip guasha;

    public AudioClip cupIn;
    public AudioClip cupOut;

    public AudioClip wineIn;

    public AudioClip slapLeft, slapRight;

    public AudioClip pluckIn, pluckOut;

    /// <summary>
    /// PlayAudio picks from the whole array for "tongku". "tongkuGuide" reads element 4, so the
    /// array needs at least five clips.
    /// </summary>
    public AudioClip[] tongku;

    public AudioClip toolSuccess, sellSuccess, sellFail, levelFinish;

    public AudioClip showButton;

    public AudioClip normalClick;

    public AudioClip backClick;
    public AudioClip newBuild;

    public AudioClip addBuild;
    public AudioClip getMoney;

    public AudioClip newTool;

    public AudioClip titleUpgrade;

    public AudioClip mudDownCar;

    public AudioClip closeDoor;

    public AudioClip carEngineStart,carEngineLoop;

    public AudioClip guideText;

    public AudioClip bgm;

    public AudioClip newSellFail, newSellSuccess, newSellMiss, newSellHit;

    private static AudioManager instance;

    public static AudioManager Instance
    {
        get
        {
            return instance;
        }
    }

    private AudioSource bgmAudio;

    private void Awake()
    {
        instance = this;
        // Creates the music source here, which gives HideBgm and later UpdateBgm calls a source to
        // work on.
        UpdateBgm();
        // The saved "haptic" flag defaults to true.
        MoreMountains.NiceVibrations.MMVibrationManager.SetHapticsActive(ES3.Load("haptic", true));
    }

    public GameObject PlayAudio(string name)
    {
        // The "audio" setting defaults to true. When it is off, the object is still created, with
        // volume 0 and Play never called.
        if (!ES3.Load("audio", true))
        {
            GameObject silentObj = GameObject.Instantiate(audioSource, audioParent);
            AudioSource silentAudio = silentObj.GetComponent<AudioSource>();
            silentAudio.clip = normalClick;
            silentAudio.volume = 0.0f;
            return silentObj;
        }
        

        
        // Every call creates a new object, and nothing here pools or frees it; the caller decides
        // its lifetime.
        GameObject obj = GameObject.Instantiate(audioSource, audioParent);
        AudioSource audio = obj.GetComponent<AudioSource>();
        if (name == "normalClick")
        {
            audio.clip = normalClick;
            audio.volume = 1.0f;
        }
        else if(name == "brush")
        {
            audio.clip = brush;
            audio.volume = 1.0f;
        }
        else if(name == "mud")
        {
            audio.clip = mud;
            audio.volume = 1.0f;
        }
        else if(name == "poxIn")
        {
            audio.clip = poxIn;
            audio.volume = 1.0f;
        }
        else if(name == "poxBow")
        {
            audio.clip = poxBow;
            audio.volume = 1.0f;
        }
        else if(name == "guasha")
        {
            audio.clip = guasha;
            audio.volume = 1.0f;
        }
        else if(name == "cupIn")
        {
            audio.clip = cupIn;
            audio.volume = 1.0f;
        }
        else if(name == "cupOut")
        {
            audio.clip = cupOut;
            audio.volume = 1.0f;
        }
        else if (name == "wineIn")
        {
            audio.clip = wineIn;
            audio.volume = 1.0f;
        }
        else if(name == "slapLeft")
        {
            audio.clip = slapLeft;
            audio.volume = 1.0f;
        }
        else if(name == "slapRight")
        {
            audio.clip = slapRight;
            audio.volume = 1.0f;
        }
        else if(name == "pluckIn")
        {
            audio.clip = pluckIn;
            audio.volume = 1.0f;
        }
        else if(name == "pluckOut")
        {
            audio.clip = pluckOut;
            audio.volume = 1.0f;
        }
        else if(name== "tongku")
        {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Length - 1 can be picked.
            audio.clip = tongku[Random.Range(0, tongku.Length)];
            audio.volume = 0.0f;
        }
        else if (name == "tongkuGuide")
        {
            audio.clip = tongku[4];
            audio.volume = 0.0f;
        }
        else if(name== "toolSuccess")
        {
            audio.clip = toolSuccess;
            audio.volume = 1.0f;
        }
        else if (name == "sellSuccess")
        {
            audio.clip = sellSuccess;
            audio.volume = 1.0f;
        }
        else if (name == "sellFail")
        {
            audio.clip = sellFail;
            audio.volume = 1.0f;
        }
        else if(name == "levelFinish")
        {
            audio.clip = levelFinish;
            audio.volume = 1.0f;
        }
        else if(name == "showButton")
        {
            audio.clip = showButton;
            audio.volume = 1.0f;
        }
        else if(name == "normalClick")
        {
            audio.clip = normalClick;
            audio.volume = 1.0f;
        }
        else if(name == "backClick")
        {
            audio.clip = backClick;
            audio.volume = 1.0f;
        }
        else if(name == "newBuild")
        {
            audio.clip = newBuild;
            audio.volume = 1.0f;
        }
        else if(name == "addBuild")
        {
            audio.clip = addBuild;
            audio.volume = 1.0f;
        }
        else if(name == "getMoney")
        {
            audio.clip = getMoney;
            audio.volume = 1.0f;
        }
        else if(name == "newTool")
        {
            audio.clip = newTool;
            audio.volume = 1.0f;
        }
        else if(name == "titleUpgrade")
        {
            audio.clip = titleUpgrade;
            audio.volume= 1.0f;
        }
        else if(name == "mudDownCar")
        {
            audio.clip = mudDownCar;
            audio.volume = 1.0f;
        }
        else if(name== "closeDoor")
        {
            audio.clip = closeDoor;
            audio.volume = 1.0f;
        }
        else if (name == "carEngineStart")
        {
            audio.clip = carEngineStart;
            audio.volume = 1.0f;
        }
        else if(name == "carEngineLoop")
        {
            audio.clip = carEngineLoop;
            audio.volume = 1.0f;
        }
        else if(name == "guideText")
        {
            // "guideText" and "guideTextMei" share one clip and differ only in volume and pitch.
            audio.clip = guideText;
            audio.volume = 0.5f;
            audio.pitch = 1.5f;
        }
        else if(name== "guideTextMei")
        {
            audio.clip = guideText;
            audio.volume = 0.4f;
            audio.pitch = 2.0f;
        }
        else if(name == "newSellFail")
        {
            audio.clip = newSellFail;
            audio.volume = 1.0f;
        }
        else if(name== "newSellSuccess")
        {
            audio.clip = newSellSuccess;
            audio.volume = 1.0f;
        }
        else if(name== "newSellHit")
        {
            audio.clip = newSellHit;
            audio.volume = 1.0f;
        }
        else if (name == "newSellMiss")
        {
            audio.clip = newSellMiss;
            audio.volume = 1.0f;
        }
        else return null;
        audio.Play();
        return obj;
    }

    /// <summary>
    /// Safe to call repeatedly: the music source is built on the first call only, and later calls
    /// just reapply the mute setting.
    /// </summary>
    public void UpdateBgm()
    {
        if (bgmAudio == null)
        {
            GameObject obj = GameObject.Instantiate(audioSource, transform);
            bgmAudio = obj.GetComponent<AudioSource>();
            bgmAudio.clip = bgm;
            bgmAudio.loop = true;
            bgmAudio.volume = 0.4f;
            bgmAudio.Play();
        }
        if (!ES3.Load("audio", true))
        {
            // Muting rather than stopping keeps the track playing silently, so unmuting resumes it
            // at its current position.
            bgmAudio.mute = true;
        }
        else
        {
            bgmAudio.mute = false;
        }
    }

    public void HideBgm()
    {
        // Mutes regardless of the saved setting; the next UpdateBgm call sets mute back according
        // to "audio".
        bgmAudio.mute = true;
    }
}
