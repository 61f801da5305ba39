using UnityEngine;

/// <summary>
/// Position is reset every frame in screen pixels, so the element follows the target.
/// </summary>
public class UIController_Overlay : MonoBehaviour
{
    public Transform targetTfm;  //타겟 위치를 알아낸다.

    RectTransform myRectTfm;   //나의 RectTransform
    /// <summary>
    /// This must be the camera that renders targetTfm.
    /// </summary>
    public Camera targetCamera;

    //타겟 트랜스폼에 대한 보정
    public Vector3 offset = new Vector3(0, 1.5f, 0);

    // Start is called before the first frame update
    void Start()
    {
        //나의 렉트 트랜스폼을 알아낸다
        myRectTfm = GetComponent<RectTransform>();
      

        
        
    }

    // Update is called once per frame
    void Update()
    {
        //타겟의 위치를 스크린 위치로 한다.
        myRectTfm.position = RectTransformUtility.WorldToScreenPoint(targetCamera, targetTfm.position + offset);
        
    }
}
