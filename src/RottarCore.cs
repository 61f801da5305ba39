/*
 * Runs one session of the ring-jumping game. On scene start it wires the UI buttons, ads and
 * reactive observers, then drives the score, the game speed and the game-over and continue flow.
 * The player calls Create after each jump, which rents a ring from the pool, sets the time scale
 * from createCount and places the ring 1.5 units above the one before. Changes to createCount
 * update the score text and the session best, which is saved to PlayerPrefs when the player dies.
 * Retry and cancel reload the scene, so everything resets except what PlayerPrefs holds.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine.Advertisements;
using Sirenix.OdinInspector;
using HedgehogTeam.EasyTouch;
using UnityEngine.Analytics;

public class RottarCore : MonoBehaviour {
	/// <summary>
	/// Whether the next death may still be continued. It is only ever set from CONTINUE to END, by
	/// a used continue or a finished countdown, and the scene reload is what brings it back to
	/// CONTINUE.
	/// </summary>
	public GameOverState gstate = GameOverState.CONTINUE;

	public enum GameOverState{
		CONTINUE,
		END
	}

    public GameObject mapObject;
    public Transform mapRoot;

    public RottarMapPool pool;

    /// <summary>
    /// Number of rings created so far. It is also the height index, since each ring sits at
    /// createCount * 1.5, and the shown score is createCount minus 3.
    /// </summary>
    public int createCount;

    public RottarPlayer player;

    public Button startButton;

    public Button retryButton;

    public Text scoreText;

    public Texture[] lutList;

    public AmplifyColorEffect effect;

    public CanvasGroup titleText;

    public CanvasGroup gameOver;

    public Image continueGaze;

    public Text maxScoreText;

     public Text nowScoreText;
    public CanvasGroup topMaxScore;
    public Text topMaxScoreText;
    public Button helpButton;
    public Button reviewButton;
    public Button continueButton;
    public Button gameContinueButton;
    public Button gameContinueCanselButton;

    public CanvasGroup helpView;

    /// <summary>
    /// The running pitch tween on the BGM, kept so that BGMTween can kill it before starting
    /// another one.
    /// </summary>
    Tweener bgmTween;

    /// <summary>
    /// One dictionary reused for every analytics event; SendStatus overwrites its two keys each
    /// time.
    /// </summary>
    Dictionary<string,object> analyticsData = new Dictionary<string,object>() ;

    public CountDown countDown;
    public CanvasGroup countDownCanvas;


    
    void Start(){

        // Captured by the closures below. A death in END state sets it to true after showing an
        // interstitial, and retry and cancel then pass false to RestartGame so a second ad is not
        // shown.
        var isShowInterstitial = false;
        if(Application.platform == RuntimePlatform.Android){
            SingletonMonoBehaviour<AppLovinADManager>.Instance.Init();
            // バナー広告を表示
            SingletonMonoBehaviour<AppLovinADManager>.Instance.ShowBanner();
            // A reward event whose text contains REWARDAPPROVEDINFO grants the continue. It takes
            // the same steps as the non-ad continue further down: mark END, fade the game-over
            // panel out after 0.5 s, revive the player at its ring's height and show the resume
            // button.
            SingletonMonoBehaviour<AppLovinADManager>.Instance.rewardEvent.Subscribe(x=>{

                if(x.Contains("REWARDAPPROVEDINFO")){
                    gstate = GameOverState.END;
                    gameOver.DOFade(0f ,0.2f).SetDelay(0.5f ).OnComplete(()=>{
                        
                        gameOver.blocksRaycasts = false;
                        player.state = RottarPlayer.STATE.ALIVE;
                        // Snaps the player's Y to the ring it died under, which the player stored
                        // in currentMap on death. X and Z are kept.
                        player.transform.position = new Vector3(player.transform.position.x , player.currentMap.transform.position.y , player.transform.position.z);
                        gameContinueButton.gameObject.SetActive(true);
                    });

                }
                else if(x.Contains("LOADEDREWARDED")){
                }
                else if(x.Contains("LOADREWARDEDFAILED")){
                }
                else if(x.Contains("HIDDENREWARDED")){
                }

                
            }).AddTo(gameObject);
        }
        

        // This is read before SavePlayCount increments it, so p counts the earlier sessions. A
        // value of 0 means first launch, which opens the help view.
        var p = GetPlayCount();

        if(p == 0){
                helpView.alpha =1f;
                      helpView.blocksRaycasts = true;
        }
        SavePlayCount();

        if(p % 3 == 0 && p > 0){
        }


        SetLut();
    
        // Best score for this session, starting from the saved best. The createCount observer
        // raises it, and it is written back only on death if it beats the stored value.
        var _maxScore = GetMaxScore();

     
        MasterAudio.StartPlaylist("MainBGM");
        // Fades the LUT blend to 0 so play starts on the first LUT. SetGameSpeed blends toward the
        // second LUT at ring 32.
        DOTween.To(() => effect.BlendAmount, n => effect.BlendAmount = n, 0f, 0.2f);
        
        pool = new RottarMapPool();
        pool.mapObject = mapObject;
        pool.PreloadAsync(10,1).Subscribe(_=>{
            Debug.Log("preload finished");
        });

        startButton.OnClickAsObservable().Subscribe(x => {
          
          // Setting IDLE starts play. The player's own state observer jumps after its delay, and
          // the observer below hides the title buttons.
          player.state = RottarPlayer.STATE.IDLE;
          
          MasterAudio.PlaySound("rottar");

          titleText.DOFade(0f , 0.2f);
            

        }).AddTo(gameObject);

        reviewButton.OnClickAsObservable().Subscribe(x => {

        }).AddTo(gameObject);

        retryButton.OnClickAsObservable().Subscribe(x => {

            RestartGame(isShowInterstitial == false);

        }).AddTo(gameObject);

        gameContinueCanselButton.OnClickAsObservable().Subscribe(x => {

            RestartGame(isShowInterstitial == false);

        }).AddTo(gameObject);
        

        // Acts only while the player is dead. On Android a ready rewarded ad is shown and the
        // continue happens in the reward handler. If no ad is ready, or in the editor, the
        // continue is granted at once.
        continueButton.OnClickAsObservable().Where(x=>player.state == RottarPlayer.STATE.DEAD).Subscribe(x =>{
            Debug.Log("コンティニュー");
            if(Application.platform == RuntimePlatform.Android){
                if(AppLovin.IsIncentInterstitialReady()){
                    SingletonMonoBehaviour<AppLovinADManager>.Instance.ShowReward();
                }
                else{
                    gstate = GameOverState.END;
                    gameOver.DOFade(0f ,0.2f).SetDelay(0.5f ).OnComplete(()=>{
                        
                        gameOver.blocksRaycasts = false;
                        player.state = RottarPlayer.STATE.ALIVE;
                        player.transform.position = new Vector3(player.transform.position.x , player.currentMap.transform.position.y , player.transform.position.z);
                        gameContinueButton.gameObject.SetActive(true);
                    });
                }
            }
            else if(Application.isEditor){
                    gstate = GameOverState.END;
                    gameOver.DOFade(0f ,0.2f).SetDelay(0.5f ).OnComplete(()=>{
                        
                        gameOver.blocksRaycasts = false;
                        player.state = RottarPlayer.STATE.ALIVE;
                        player.transform.position = new Vector3(player.transform.position.x , player.currentMap.transform.position.y , player.transform.position.z);
                        gameContinueButton.gameObject.SetActive(true);
                    });
            }

        }).AddTo(gameObject);

         // Resumes play after a continue. It stops the countdown, sets the player back to IDLE so
         // the jump loop restarts, and hides this button again.
         gameContinueButton.OnClickAsObservable().Subscribe(x =>{

                countDown.StopCountDown();

            player.Retry();
            gameContinueButton.gameObject.SetActive(false);


        }).AddTo(gameObject);


        // Fires on each change of player state. IDLE hides the title UI, and this repeats
        // harmlessly on every landing. DEAD with CONTINUE starts the continue countdown. DEAD with
        // END shows an interstitial on Android and sets the countdown canvas alpha to 1. In both
        // cases it then fades in the game-over panel, stops the BGM, saves the best score and
        // sends analytics.
        this.ObserveEveryValueChanged(x =>player.state).Subscribe(x =>{
            if(x == RottarPlayer.STATE.IDLE){
                startButton.gameObject.SetActive(false);
                helpButton.gameObject.SetActive(false);
                reviewButton.gameObject.SetActive(false);
                topMaxScore.gameObject.SetActive(false);
            }
            else if(x == RottarPlayer.STATE.DEAD){

                if(gstate == GameOverState.CONTINUE){
                    if(gstate == GameOverState.CONTINUE){
                        if(Application.platform == RuntimePlatform.Android){
                            countDown.StartCountDown();
                        }
                        else{
                            countDown.StartCountDown();
                        }
                    }
                }
                else{
                    if(Application.platform == RuntimePlatform.Android){
                        SingletonMonoBehaviour<AppLovinADManager>.Instance.ShowInterstitial();
                    }
                    isShowInterstitial = true;
                    countDownCanvas.alpha = 1f;
                }

                gameOver.blocksRaycasts = true;
                gameOver.DOFade(1f ,0.2f).SetDelay(0.5f );

                MasterAudio.StopAllPlaylists();

                // This is true only if the session set a new best. For example, with a stored best
                // of 12 and createCount reaching 18, _maxScore is 15 and gets saved.
                if(_maxScore > GetMaxScore()){
                    SaveScore(_maxScore);
                }

                SendStatus(_maxScore);
            }
            
        }).AddTo(gameObject);

        this.ObserveEveryValueChanged(x =>createCount).Subscribe(x =>{
            // With createCount at 3 the score reads 0; at 10 it reads 7.
            var tmp = createCount - 3;
            scoreText.text = tmp.ToString();
            nowScoreText.text = tmp.ToString();

            // Compares against the stored best, not the session best, so once the score passes the
            // saved value _maxScore follows it upward.
            if(tmp > GetMaxScore())
                _maxScore = tmp;

        }).AddTo(gameObject);

           this.ObserveEveryValueChanged(x =>_maxScore).Subscribe(x =>{
            maxScoreText.text = x.ToString();
            topMaxScoreText.text = x.ToString();

        }).AddTo(gameObject);

        // Take(1) means the first finished countdown ends the chance to continue, and later
        // completions are ignored.
        countDown.onComplate.Take(1).Subscribe(x =>{
            gstate = GameOverState.END;
        }).AddTo(gameObject);
    }

    /// <summary>
    /// Reloading the scene rebuilds this component, the player and the pool. When showAD is true,
    /// an interstitial is shown first, but only on Android.
    /// </summary>
    public void RestartGame(bool showAD = false){

          if(showAD && Application.platform == RuntimePlatform.Android){
                SingletonMonoBehaviour<AppLovinADManager>.Instance.ShowInterstitial();
            }


                UnityEngine.SceneManagement.SceneManager.LoadScene("RottarGame");

    }

    /// <summary>
    /// Called once per jump by the player. The speed is set from createCount before the increment,
    /// so ring n gets the speed band for n. The ring goes back to the pool when its Fall sequence
    /// completes.
    /// </summary>
    public void Create(){
        var instance = pool.Rent();
        instance.gameObject.transform.parent = mapRoot;
        instance.Reset();
        SetGameSpeed(createCount);
        instance.Create(createCount);
        instance.transform.SetPositionY(createCount * 1.5f);
        createCount ++;
        instance.onComplate.Take(1).Subscribe(x =>{
            pool.Return(x);
        }).AddTo(gameObject);
    }

    /// <summary>
    /// Maps the ring index to Time.timeScale in bands of ten, from 1.1 below 10 up to 1.4 from 70
    /// on. For example, cc 25 gives 1.2. At 32 the BGM pitch rises to 1.2 and the LUT blends fully
    /// to the second texture over 3 s. At 0 the pitch returns to 1 almost at once.
    /// </summary>
    public void SetGameSpeed(int cc){
        if(cc < 0){
            Time.timeScale = 1f;
        }
        else if(cc < 10){
            Time.timeScale = 1.1f;
        }
        else if(cc < 20){
            Time.timeScale = 1.15f;
        }
        else if(cc < 30){
            Time.timeScale = 1.2f;
        }
        else if(cc < 40){
            Time.timeScale = 1.25f;
        }
        else if(cc < 50){
            Time.timeScale = 1.25f;
        }
        else if(cc < 60){
            Time.timeScale = 1.3f;
        }
        else if(cc < 70){
            Time.timeScale = 1.3f;
        }
        else{
            Time.timeScale = 1.4f;
        }

        if(cc == 32){
            BGMTween(1.2f , 3f);
            DOTween.To(() => effect.BlendAmount, n => effect.BlendAmount = n, 1f, 3f);
        }
        else if(cc == 0){
            BGMTween(1f , 0.1f);
        }
    }

    /// <summary>
    /// Tweens the pitch of the playlist's active audio source to val over dulation seconds. It
    /// first kills any pitch tween still playing so that two tweens never fight.
    /// </summary>
    public void BGMTween(float val , float dulation){
        if (bgmTween != null && bgmTween.IsPlaying())
        {
            bgmTween.Kill();
        }

        bgmTween = DOTween.To(()=> PlaylistController.InstanceByName("PlaylistController",true).ActiveAudioSource.pitch, n => PlaylistController.InstanceByName("PlaylistController",true).ActiveAudioSource.pitch = n, val, dulation);


    }

    public void PlayScratch(Gesture gesture){
    }

    public int GetMaxScore(){
        return PlayerPrefs.GetInt("maxScore",0);
    }
    public void SaveScore(int val){
        PlayerPrefs.SetInt("maxScore",val);
    }

    public int GetPlayCount(){
        return PlayerPrefs.GetInt("playCount",0);
    }

    /// <summary>
    /// Wraps to 1 rather than 0, because 0 would count as a first launch in Start and reopen the
    /// help view.
    /// </summary>
    public void SavePlayCount(){
        
          var tmp = GetPlayCount();
          tmp++;
          if(tmp > 999999)
            tmp = 1;

          PlayerPrefs.SetInt("playCount",tmp);
    }

    [Button("lut set")]
    public void SetLut(){
        effect.LutTexture = lutList.RandomAt();
        // Picks a blend texture that differs from the main one, so lutList needs at least two
        // distinct textures for a choice to exist.
        effect.LutBlendTexture = lutList.Where(x=> x != effect.LutTexture).RandomAt();
    }

    /// <summary>
    /// Editor button that does the same increment as SavePlayCount and logs the new count.
    /// </summary>
    [Button("debug playCount")]
    public void SavePlayCountDebug(){
          var tmp = GetPlayCount();
          tmp++;
          if(tmp > 999999)
            tmp = 1;

        PlayerPrefs.SetInt("playCount",tmp);
        Debug.Log(tmp);
    }


    //---プレイ回数 スコア---///
    public void SendStatus(int score){
        // Sends the current play count, which already includes this session, together with the
        // session best.
        analyticsData["playCount"] =  GetPlayCount();
        analyticsData["score"] =  score;
        Analytics.CustomEvent("ゲームの状態",analyticsData);
    }

    /// <summary>
    /// Freezes time while the video ad plays. On any result it sets the time scale back to 1, not
    /// to the current speed band.
    /// </summary>
    public void ShowAD(){
        Debug.Log("広告");
        if (Advertisement.IsReady("video"))
        {
            Time.timeScale = 0.0f;
            Advertisement.Show("video", new ShowOptions()
            {
                resultCallback = (result) =>
                {
                    Time.timeScale = 1f;
                }
            });
        }

    }

    /// <summary>
    /// Editor button that wipes every PlayerPrefs key, including the best score and the play count.
    /// </summary>
    [Button("セーブを消す")]
    void DeleteSAVE () {
        PlayerPrefs.DeleteAll() ;
    }
}
