// Stand-in for the AppLovin SDK, an ad service: loads always succeed on the next frame, a show uses the ad up,
// and events reach the listener object by name through SendMessage("onAppLovinEventReceived", event).
using System;
using UnityEngine;

public static class AppLovin
{
    public const float AD_POSITION_CENTER = -10000, AD_POSITION_BOTTOM = -50000;

    static bool interstitialLoaded, rewardedLoaded;
    static string listener;

    static void Send(string ev) => PlayerLoop.Later(() =>
    {
        Console.WriteLine("AppLovin: event " + ev);
        GameObject.Find(listener)?.SendMessage("onAppLovinEventReceived", ev);
    });

    public static void InitializeSdk() => Console.WriteLine("AppLovin: SDK initialized");

    public static void SetUnityAdListener(string gameObjectName) => listener = gameObjectName;

    public static void PreloadInterstitial() => PlayerLoop.Later(() => interstitialLoaded = true);

    public static void LoadRewardedInterstitial() => PlayerLoop.Later(() =>
    {
        rewardedLoaded = true;
        Send("LOADEDREWARDED");
    });

    public static bool HasPreloadedInterstitial() => interstitialLoaded;

    public static bool IsIncentInterstitialReady() => rewardedLoaded;

    public static void ShowInterstitial()
    {
        interstitialLoaded = false;
        Console.WriteLine("AppLovin: interstitial shown");
    }

    public static void ShowAd(float x, float y) => Console.WriteLine("AppLovin: banner shown");

    public static void ShowRewardedInterstitial()
    {
        rewardedLoaded = false;
        Console.WriteLine("AppLovin: rewarded ad shown");
        Send("REWARDAPPROVEDINFO");
        Send("HIDDENREWARDED");
    }
}
