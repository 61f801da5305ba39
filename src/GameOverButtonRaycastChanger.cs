using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GameOverButtonRaycastChanger : MonoBehaviour
{
    public RottarCore core;
    public bool continueItem;
    public Image img;
    // Start is called before the first frame update
    void Start()
    {
        // This also fires once for the starting value. During CONTINUE only continue-item images
        // take clicks, at END only the others, and other states leave raycastTarget as it is.
        this.ObserveEveryValueChanged(x => core.gstate).Subscribe(x => {

             if(x == RottarCore.GameOverState.CONTINUE)
            {
                if (continueItem)
                {
                    img.raycastTarget = true;
                }
                else {
                    img.raycastTarget = false;
                }
            }else if(x==RottarCore.GameOverState.END)
            {
                if (continueItem)
                {
                    img.raycastTarget = false;
                }
                else
                {
                    img.raycastTarget =true;
                }
            }
        }).AddTo(gameObject);
    }

   
}
