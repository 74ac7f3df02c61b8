// Stand-in for Unity's UnityEngine.EventSystems, UnityEngine.Events and UnityEngine.SceneManagement namespaces.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.Events
{
    // The files import this namespace but use nothing from it.
    internal static class Placeholder
    {
    }
}

namespace UnityEngine.SceneManagement
{
    // The files import this namespace but use nothing from it.
    internal static class Placeholder
    {
    }
}
