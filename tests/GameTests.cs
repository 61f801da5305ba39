/*
 * Launches the game scene through the host harness, drives it with clicks, waits and direct method
 * calls, and checks player state, score texts, saved prefs, ring layout, time scale and ad events.
 * All tests share global state, including PlayerPrefs, Time.timeScale and the single scene.
 * Assembly-level parallelization is therefore off, so runs never overlap. Most tests call Launch
 * first, and several use DieOnFirstJump to reach the game-over flow before checking continue,
 * retry and countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using STATE = RottarPlayer.STATE;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the scene that example/ builds, driven through the host's commands.
public class GameTests
{
    /// <summary>
    /// The core is looked up on every access, so after a retry replaces it the getter returns the
    /// new instance. The retry test depends on this.
    /// </summary>
    static RottarCore core => Object.FindObjectOfType<RottarCore>();
    static RottarPlayer player => core.player;
    /// <summary>
    /// There is no null check, so an unknown name throws instead of returning null.
    /// </summary>
    static T Get<T>(string name) where T : Component => Host.Find(name).GetComponent<T>();

    /// <summary>
    /// Fresh launches wipe PlayerPrefs, so play count and best score start empty. The time scale is
    /// reset because SetGameSpeed and ads change it. Tests that expect ad preloading pass Android
    /// as the platform.
    /// </summary>
    static void Launch(RuntimePlatform platform = RuntimePlatform.WindowsEditor, bool fresh = true)
    {
        if (fresh) PlayerPrefs.DeleteAll();
        Time.timeScale = 1f;
        Host.Start(platform);
    }

    /// <summary>
    /// Returns the first active ring whose height is within 0.01 of y. Rings sit at index × 1.5, so
    /// Ring(1.5f) is map_1 and Ring(3f) is map_2. First throws if no ring matches.
    /// </summary>
    static RottarMapBase Ring(float y) => PlayerLoop.objects.Select(o => o.GetComponent<RottarMapBase>())
        .First(m => m != null && m.gameObject.activeInHierarchy && Math.Abs(m.transform.position.y - y) < 0.01f);

    // The ring above the first one is all blocks: the first jump ends in death.
    static void DieOnFirstJump()
    {
        // Layer 21 marks a block piece, as the difficulty test checks.
        foreach (var piece in Ring(1.5f).mapList) piece.layer = 21;
        Host.Click("startButton");
        // Two seconds cover the jump and the landing before the state is read.
        Host.Wait(2f);
        Assert.Equal(STATE.DEAD, player.state);
    }

    [Fact]
    public void LaunchOpensHelpOnceCountsPlaysAndPreloadsRings()
    {
        // The best score is seeded after the wipe and launched with fresh false, so the 7 survives
        // and shows in both best-score texts.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("maxScore", 7);
        Launch(fresh: false);
        Assert.Equal((1f, true), (core.helpView.alpha, core.helpView.blocksRaycasts));
        Assert.Equal(1, core.GetPlayCount());
        Assert.NotEqual(core.effect.LutTexture, core.effect.LutBlendTexture);
        Host.Wait(0.5f);
        // Launch starts a LUT blend between two textures, and the blend amount is back to 0 after
        // half a second.
        Assert.Equal(0f, core.effect.BlendAmount);
        // Ten map clones are preloaded and kept inactive.
        Assert.Equal(10, PlayerLoop.objects.Count(o => o.name == "mapObject(Clone)" && !o.activeSelf));
        Assert.Equal(("7", "7"), (core.maxScoreText.text, core.topMaxScoreText.text));
        // A second launch without wiping counts as play 2, and the help view stays hidden.
        Launch(fresh: false);
        Assert.Equal((0f, 2), (core.helpView.alpha, core.GetPlayCount()));
    }

    [Fact]
    public void PlayJumpsRingByRingAndReturnsFallenRings()
    {
        Launch();
        // With hitLayer set to 0, the run lasts the 20 seconds the test waits for and scores above
        // 5.
        player.hitLayer = 0;
        Host.Click("startButton");
        Host.Wait(0.5f);
        Assert.Equal(STATE.IDLE, player.state);
        Assert.False(Host.Find("startButton").activeSelf || Host.Find("topMaxScore").activeSelf);
        Assert.Equal(0f, core.titleText.alpha);
        Host.Wait(20f);
        while (player.state != STATE.IDLE) Host.Wait(0.1f);
        Host.Wait(0.4f);
        // For example, a createCount of 12 gives a score of 9, which must appear as "9" in all
        // three texts.
        var score = core.createCount - 3;
        Assert.True(score > 5);
        Assert.Equal((score.ToString(), score.ToString(), score.ToString()), (core.scoreText.text, core.nowScoreText.text, core.maxScoreText.text));
        var rings = PlayerLoop.objects.Select(o => o.GetComponent<RottarMapBase>()).Where(m => m != null && m.name != "map_0").ToList();
        var below = player.currentMap.transform.position.y;
        // Substring(4) drops "map_". For example, active map_4 must sit at y 6.0 to three digits.
        Assert.All(rings.Where(m => m.gameObject.activeSelf), m => Assert.Equal(int.Parse(m.name.Substring(4)) * 1.5f, m.transform.position.y, 3));
        // Rings below the player's current ring must have been returned as inactive objects.
        Assert.All(rings.Where(m => m.transform.position.y < below), m => Assert.False(m.gameObject.activeSelf));
        // The player rests about 0.1 above the ring it stands on.
        Assert.Equal(below + 0.1f, player.transform.position.y, 1);
    }

    [Fact]
    public void DifficultySetsBlocksRotationSpeedAndMusic()
    {
        Launch();
        var ring = Ring(3f);
        // With nonCreate false, Create(7) builds a difficulty-7 ring. It must rotate, hold exactly
        // one block with blockMaterial, and give every other piece throwMaterial.
        ring.nonCreate = false;
        ring.Create(7);
        Assert.True(ring.isRot);
        Assert.Single(ring.mapList, p => p.layer == 21 && p.GetComponent<Renderer>().material == ring.blockMaterial);
        Assert.All(ring.mapList.Where(p => p.layer != 21), p => Assert.Equal(ring.throwMaterial, p.GetComponent<Renderer>().material));
        var before = ring.mapList[0].transform.position;
        Host.Wait(1f);
        Assert.NotEqual(before.x, ring.mapList[0].transform.position.x);
        // After one second the ring has turned 30 degrees in either direction, compared to whole
        // degrees.
        Assert.Equal(30f, Math.Abs(ring.transform.localEulerAngles.y), 0);
        // With nonCreate true, every piece is layer 20 whatever the difficulty passed.
        ring.nonCreate = true;
        ring.Create(50);
        Assert.All(ring.mapList, p => Assert.Equal(20, p.layer));

        // Select is lazy, so Assert.Equal enumerates it in order and each SetGameSpeed runs just
        // before its timeScale read. For example, 45 gives 1.25 and 75 gives 1.4.
        var speeds = new[] { -1, 5, 15, 45, 65, 75 }.Select(i => { core.SetGameSpeed(i); return Time.timeScale; });
        Assert.Equal(new[] { 1f, 1.1f, 1.15f, 1.25f, 1.3f, 1.4f }, speeds);
        var audio = PlaylistController.InstanceByName("PlaylistController", true).ActiveAudioSource;
        core.SetGameSpeed(32);
        // Waits 3.1 / 1.25, about 2.48 s, and then expects music pitch 1.2 and a full LUT blend.
        Host.Wait(3.1f / 1.25f);
        Assert.Equal((1.2f, 1f), (audio.pitch, core.effect.BlendAmount));
        core.SetGameSpeed(32);
        Host.Wait(1f);
        // Dropping back to speed 0 returns the pitch to 1 within three seconds.
        core.SetGameSpeed(0);
        Host.Wait(3f);
        Assert.Equal(1f, audio.pitch);
    }

    [Fact]
    public void DeathFreezesPlayerShowsGameOverAndSavesBest()
    {
        Launch();
        DieOnFirstJump();
        Assert.False(player.playerMesh.enabled);
        Assert.True(player.rig.isKinematic);
        // The +1 makes the check mean exactly one active deadEffect object.
        Assert.Equal(2, PlayerLoop.objects.Count(o => o.name.StartsWith("deadEffect") && o.activeInHierarchy) + 1);
        Host.Wait(1f);
        Assert.Equal((1f, true), (core.gameOver.alpha, core.gameOver.blocksRaycasts));
        // Dying on the first jump stores 1 as the best score.
        Assert.Equal(1, core.GetMaxScore());
    }

    [Fact]
    public void CountdownRunsTenSecondsThenTheOfferLapses()
    {
        Launch();
        DieOnFirstJump();
        // Five seconds after death the offer is still open, the countdown reads between 4 and 7,
        // and the continue button is pulsing.
        Host.Wait(5f);
        Assert.Equal(RottarCore.GameOverState.CONTINUE, core.gstate);
        Assert.InRange(float.Parse(core.countDown.countDownText.text), 4f, 7f);
        Assert.NotEqual(1f, core.continueButton.transform.localScale.x);
        // Eleven seconds in total pass the ten-second countdown, so the offer ends, the text reads
        // "0.0" and the retry button shows.
        Host.Wait(6f);
        Assert.Equal(RottarCore.GameOverState.END, core.gstate);
        Assert.Equal(("0.0", 0f, 1f), (core.countDown.countDownText.text, core.countDownCanvas.alpha, Get<CanvasGroup>("retryButton").alpha));
    }

    [Fact]
    public void ContinueResumesAtTheRingThatKilled()
    {
        Launch();
        // The handler is invoked outside the game-over flow. The state must still be CONTINUE, and
        // the death that follows must proceed normally.
        core.continueButton.onClick.Invoke();
        Assert.Equal(RottarCore.GameOverState.CONTINUE, core.gstate);
        DieOnFirstJump();
        // Click returns false when the click is refused, as the offer test shows. On the editor
        // platform the continue is granted at once.
        Assert.True(Host.Click("continueButton"));
        Assert.Equal(RottarCore.GameOverState.END, core.gstate);
        Host.Wait(1f);
        Assert.Equal((0f, false), (core.gameOver.alpha, core.gameOver.blocksRaycasts));
        Assert.Equal((STATE.ALIVE, 1.5f), (player.state, player.transform.position.y));
        Assert.True(player.playerMesh.enabled);
        // Resuming hides the button. Two seconds later the score is 2 and the player stands near
        // 3.1, which is ring 2 at 3.0 plus 0.1.
        Assert.True(Host.Click("gameContinueButton"));
        Assert.False(core.gameContinueButton.gameObject.activeSelf);
        Host.Wait(2f);
        Assert.Equal("2", core.scoreText.text);
        Assert.Equal(3.1f, player.transform.position.y, 1);
    }

    [Fact]
    public void FinalDeathShowsPanelWithoutCountdownAndInterstitial()
    {
        Launch(RuntimePlatform.Android);
        DieOnFirstJump();
        Assert.True(Host.Click("continueButton"));
        Host.Wait(1f);
        // Turns the next ring into blocks too, so the second life also dies.
        foreach (var piece in Ring(3f).mapList) piece.layer = 21;
        Assert.True(Host.Click("gameContinueButton"));
        Host.Wait(1.5f);
        Assert.Equal(STATE.DEAD, player.state);
        Host.Wait(1f);
        // After the continue is used up, the second death brings the panel back with no preloaded
        // interstitial.
        Assert.False(AppLovin.HasPreloadedInterstitial());
        Assert.Equal((1f, 1f, true), (core.countDownCanvas.alpha, core.gameOver.alpha, core.gameOver.blocksRaycasts));
    }

    [Fact]
    public void RetryStartsANewSessionKeepingTheBest()
    {
        Launch(RuntimePlatform.Android);
        DieOnFirstJump();
        // Twelve seconds let the offer lapse, after which Android preloads an interstitial that
        // retry consumes.
        Host.Wait(12f);
        Assert.True(AppLovin.HasPreloadedInterstitial());
        var old = core;
        Assert.True(Host.Click("retryButton"));
        Assert.False(AppLovin.HasPreloadedInterstitial());
        Host.Wait(0.1f);
        // Unity's overloaded == reports a destroyed object as null, so the old core was destroyed
        // by the retry.
        Assert.True(old == null);
        // The new session counts play 2, keeps help hidden, resets the score and keeps the best of
        // 1.
        Assert.Equal((2, 0f, "0", "1"), (core.GetPlayCount(), core.helpView.alpha, core.scoreText.text, core.maxScoreText.text));
        DieOnFirstJump();
        // The cancel button also starts a new session, raising the play count to 3.
        Assert.True(Host.Click("gameContinueCanselButton"));
        Host.Wait(0.1f);
        Assert.Equal(3, core.GetPlayCount());
    }

    [Fact]
    public void OnlyTheOffersButtonsTakeClicksDuringTheOffer()
    {
        Launch();
        DieOnFirstJump();
        Host.Wait(1f);
        // During the offer, retry refuses clicks while the cancel button takes them. After the
        // offer lapses, the roles swap.
        Assert.False(Host.Click("retryButton"));
        Assert.True(Get<UnityEngine.UI.Image>("gameContinueCanselButton").raycastTarget);
        Host.Wait(11f);
        Assert.False(Host.Click("continueButton"));
        Assert.False(Get<UnityEngine.UI.Image>("gameContinueCanselButton").raycastTarget);
        Assert.True(Get<UnityEngine.UI.Image>("retryButton").raycastTarget);
    }

    [Fact]
    public void AdsManagerPassesEveryEventAndReloadsRewards()
    {
        Launch(RuntimePlatform.Android);
        var events = new List<string>();
        var manager = SingletonMonoBehaviour<AppLovinADManager>.Instance;
        // Subscribe returns a disposable, and the using declaration ends the subscription when the
        // test returns.
        using var _ = manager.rewardEvent.Subscribe(events.Add);
        Host.Wait(0.1f);
        Assert.True(AppLovin.IsIncentInterstitialReady());
        manager.ShowReward();
        // The expected list holds one approve-and-hide pair between two loads, so the second call
        // adds no pair of its own.
        manager.ShowReward();
        Host.Wait(0.1f);
        Assert.Equal(new[] { "LOADEDREWARDED", "REWARDAPPROVEDINFO", "HIDDENREWARDED", "LOADEDREWARDED" }, events);
        manager.ShowInterstitial();
        Assert.False(AppLovin.HasPreloadedInterstitial());
    }

    [Fact]
    public void RewardedAdGrantsTheContinue()
    {
        Launch(RuntimePlatform.Android);
        DieOnFirstJump();
        Assert.True(AppLovin.IsIncentInterstitialReady());
        Assert.True(Host.Click("continueButton"));
        // The player stays dead until the ad result arrives. Within a second the player is revived
        // at 1.5 and the in-game continue button appears.
        Assert.Equal(STATE.DEAD, player.state);
        Host.Wait(1f);
        Assert.Equal((STATE.ALIVE, RottarCore.GameOverState.END, 1.5f), (player.state, core.gstate, player.transform.position.y));
        Assert.True(core.gameContinueButton.gameObject.activeSelf);
    }

    [Fact]
    public void VideoAdPausesTheGameUntilItEnds()
    {
        Launch();
        // ShowAD stops time at once, and the time scale is back to 1 within 0.1 s when the ad
        // ends.
        Host.Call("RottarCore", "ShowAD");
        Assert.Equal(0f, Time.timeScale);
        Host.Wait(0.1f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void UiHelpersFollowPulseAndChangeLayer()
    {
        Launch();
        var overlay = Host.Find("playerOverlay");
        Assert.Equal((18, 0), (overlay.layer, Host.Find("playerOverlayText").layer));
        var y = overlay.transform.position.y;
        Host.Click("startButton");
        Host.Wait(1.5f);
        // After a jump the overlay has moved up with the player.
        Assert.True(overlay.transform.position.y > y);
        var pulse = core.continueButton.GetComponent<ScaleTweenEffect>();
        pulse.StartTween();
        Host.Wait(0.5f);
        // A second StartTween while pulsing still leaves the scale above 1. StopTween returns it
        // to exactly 1 within half a second.
        pulse.StartTween();
        Host.Wait(0.5f);
        Assert.True(pulse.transform.localScale.x > 1f);
        pulse.StopTween();
        Host.Wait(0.5f);
        Assert.Equal(1f, pulse.transform.localScale.x);
    }

    [Fact]
    public void EditorButtonsSetLutCountPlaysDeleteSavesAndJump()
    {
        Launch();
        Host.Call("RottarCore", "SetLut");
        Assert.NotEqual(core.effect.LutTexture, core.effect.LutBlendTexture);
        // A stored count of 999999 becomes 1 on the next debug save, and the save after that makes
        // it 2.
        PlayerPrefs.SetInt("playCount", 999999);
        Host.Call("RottarCore", "SavePlayCountDebug");
        Assert.Equal(1, core.GetPlayCount());
        Host.Call("RottarCore", "SavePlayCountDebug");
        Assert.Equal(2, core.GetPlayCount());
        Host.Call("RottarCore", "DeleteSAVE");
        Assert.Equal(0, core.GetPlayCount());
        Host.Call("RottarPlayer", "Jump");
        // A direct Jump from a fresh launch enters JUMP with createCount at 4.
        Assert.Equal((STATE.JUMP, 4), (player.state, core.createCount));
    }
}
