/*
 * Moves its own GameObject onto layer 18 once, when it starts.
 */
using UnityEngine;

public class LayerChanger : MonoBehaviour
{
    void Start()
    {
        //레이어를 Overlay_UI로..
        this.gameObject.layer = 18;


    }
}
