// Stand-in for UnityEngine.UI.GraphicRaycaster: a canvas's switch for taking pointer input, kept as set.
namespace UnityEngine.UI
{
    public class GraphicRaycaster : MonoBehaviour
    {
    }
}
