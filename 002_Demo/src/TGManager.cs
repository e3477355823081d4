/*
 * Wraps the TGSDK ad service. Start initializes it, preloads ads and retries the preload up to
 * three times on failure. ShowAd and ShowFullAd show a rewarded or full-screen ad when one is
 * ready. They pause game time and music while it plays and restore both on close; when no ad is
 * ready they show a warning tip and sound instead.
 */
using UnityEngine;
using Together;
using System;

public class TGManager : MonoBehaviour
{
    private static TGManager instance;
    public static TGManager Instance => instance;
    private string rewardId = "YOUR_REWARD_AD_SCENE_ID";
    private string fullId = "YOUR_FULLSCREEN_AD_SCENE_ID";
    private void Awake()
    {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        Together.TGSDK.Initialize("YOUR_TGSDK_APP_ID");
        TGSDK.PreloadAd();
        // Captured by the callback, so the count persists across failures; after three retries,
        // later failures are only logged.
        int errorCount = 0;
        TGSDK.PreloadAdFailedCallback = (string error) =>
        {
            Debug.Log("tzerror:" + error);
            if (errorCount < 3)
            {
                TGSDK.PreloadAd();
                errorCount++;
            }
        };
    }
    public void ShowAd(Action startAction, Action awardAction)
    {
        if (TGSDK.CouldShowAd(rewardId))
        {
            TGSDK.ShowAd(rewardId);
            // Assigning the callbacks replaces any set by an earlier call, so only this call's
            // actions run.
            TGSDK.AdShowSuccessCallback = (string scene, string name) =>
            {
                Time.timeScale = 0;
                AudioManager.Instance.HideBgm();
                startAction.Invoke();
            };
            TGSDK.AdCloseCallback = (string scene, string name, bool award) =>
            {
                // awardAction runs only when the SDK reports the reward as earned; closing the ad
                // early gives nothing.
                if (award)
                {
                    // Every rewarded ad counts toward the shop's shared ad total.
                    ES3.Save("totalAdCount", ES3.Load("totalAdCount", 0) + 1);
                    awardAction.Invoke();
                }
                Time.timeScale = 1;
                AudioManager.Instance.UpdateBgm();
            };
        }
        else
        {
            TipPop.GenerateTip("广告未准备好", 0.5f);
            AudioManager.Instance.PlayAudio("警告");
        }
    }
    public void ShowFullAd(Action startAction, Action awardAction)
    {
        if (TGSDK.CouldShowAd(fullId))
        {
            TGSDK.ShowAd(fullId);
            TGSDK.AdShowSuccessCallback = (string scene, string name) =>
            {
                Time.timeScale = 0;
                AudioManager.Instance.HideBgm();
                startAction.Invoke();
            };
            TGSDK.AdCloseCallback = (string scene, string name, bool award) =>
            {
                // No reward flag is checked here, so awardAction runs on every close.
                awardAction.Invoke();
                Time.timeScale = 1;
                AudioManager.Instance.UpdateBgm();
            };
        }
        else
        {
            TipPop.GenerateTip("广告未准备好", 0.5f);
            AudioManager.Instance.PlayAudio("警告");
        }
    }
}
