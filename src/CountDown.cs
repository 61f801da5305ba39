/*
 * Runs a retry countdown. StartCountDown empties a fill image and, half a second later, starts
 * filling it each frame while showing the time left. When the image is full, StopCountDown fades
 * the retry group out, fades the retry button in and emits true on onComplate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class CountDown : MonoBehaviour
{

    public Image image;

    bool countDownStart = false;

    public float countDownValue = 0.1f;
    public Text countDownText;


    public Subject<bool> onComplate = new Subject<bool>();
    public CanvasGroup retryCanvasGroup;
    public CanvasGroup retryButton;

    public UnityEvent startEvent;


    void Start()
    { 
        this.UpdateAsObservable().Where(x => true == countDownStart).Where(x => image.fillAmount <= 1).Subscribe(x => {

            image.fillAmount += countDownValue * Time.deltaTime;
            // At the default rate of 0.1 per second the fill takes ten seconds, so this shows
            // seconds left; a fill of 0.25 shows 7.5.
            float num = (1 - image.fillAmount )*10;
            countDownText.text = num.ToString("N1");

            if (image.fillAmount >= 1)
            {
                StopCountDown();
            }
        }).AddTo(gameObject);
    }

    public void StopCountDown() {
        countDownStart = false;
        image.fillAmount = 1;
        countDownText.text = "0.0";
        retryCanvasGroup.DOFade(0,0.2f);
        retryButton.DOFade(1, 0.2f);
        onComplate.OnNext(true);
    }

    public void StartCountDown() {
        image.fillAmount =0f;
        Observable.Return(0).Delay(TimeSpan.FromSeconds(0.5f)).Take(1).Subscribe(x => {
            countDownStart = true;
            startEvent.Invoke();
        }).AddTo(gameObject);
    }
}
