// Stand-in for Amplify Color's camera effect, a renderer's effect: it only holds its settings.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public float BlendAmount;
    public Texture LutTexture;
    public Texture LutBlendTexture;
}
