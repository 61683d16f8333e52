// Stand-in for Unity Standard Assets' BlurOptimized image effect: an effect that is switched on or off and draws nothing.
namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : UnityEngine.MonoBehaviour
    {
    }
}
