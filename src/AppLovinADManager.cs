/*
 * Wraps the AppLovin SDK. On Android, Init starts the SDK, preloads an interstitial and a rewarded
 * ad, and sets this object as the event listener. ShowInterstitial and ShowReward play an ad only
 * once it is ready. Every SDK event is then passed on through rewardEvent.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DG.Tweening;
using System;
using System.Linq;

public class AppLovinADManager :   SingletonMonoBehaviour<AppLovinADManager>{
  

    public Subject<string> rewardEvent = new Subject<string>();

  

    public void Init()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            AppLovin.InitializeSdk();
            AppLovin.PreloadInterstitial();
            AppLovin.LoadRewardedInterstitial();
            // Registers this GameObject's name as the listener that SDK events are delivered to.
            AppLovin.SetUnityAdListener(name);
        }
    }

    public void ShowInterstitial() {

        if (AppLovin.HasPreloadedInterstitial())
        {
            AppLovin.ShowInterstitial();
        }
    }

    public void ShowBanner()
    {
        AppLovin.ShowAd(AppLovin.AD_POSITION_CENTER, AppLovin.AD_POSITION_BOTTOM);
    }
    public void ShowReward() {
        if (AppLovin.IsIncentInterstitialReady())
        {
            AppLovin.ShowRewardedInterstitial();
        }
    }


    private void onAppLovinEventReceived(string ev)
    {
        if (ev.Contains("REWARDAPPROVEDINFO")) { }
        else if (ev.Contains("LOADEDREWARDED")) { }
        else if (ev.Contains("LOADREWARDEDFAILED")) { }
        else if (ev.Contains("HIDDENREWARDED"))
        {
            // Once a rewarded ad is closed, another is loaded so the next ShowReward call can find
            // one ready.
            AppLovin.LoadRewardedInterstitial();
        }

        // Every event, including those the branches above ignore, is forwarded to rewardEvent
        // subscribers.
        rewardEvent.OnNext(ev);
    }


    
 

}
