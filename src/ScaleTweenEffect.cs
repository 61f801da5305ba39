using DG.Tweening;
using UnityEngine;


public class ScaleTweenEffect : MonoBehaviour
{
    Tweener tw;
    public float scaleVal = 1.2f;
    public float tweenTime = 1.5f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void StartTween()
    {
        // Stop first so repeated calls don't stack tweens; -1 loops forever.
        StopTween();
        tw = transform.DOScale(scaleVal,tweenTime).SetLoops(-1,LoopType.Yoyo);
        
    }

    
    public void StopTween()
    {
        if (tw != null && tw.IsPlaying())
        {
            // Rewinding first puts the scale back, so the next pulse starts from it.
            tw.Rewind();
            tw.Kill();
        }
    }
}
