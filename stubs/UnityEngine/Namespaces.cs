// Stand-ins for the Unity namespaces the scripts import: the uGUI raycaster they switch on and off, and one type each
// in the namespaces they import but use nothing from (a namespace of a referenced assembly exists only through its types).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    /// <summary>Lets the uGUI canvas take pointer input while enabled; no input reaches it here.</summary>
    public class GraphicRaycaster : EventSystems.BaseRaycaster
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
    }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
    }
}

namespace UnityEditor
{
    public static class EditorApplication
    {
    }
}
