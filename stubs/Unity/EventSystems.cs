// Stand-in for the Unity engine (UnityEngine.EventSystems): plain, no input module; the host delivers events.
namespace UnityEngine.EventSystems;

public interface IEventSystemHandler { }

public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

public class BaseEventData
{
    public BaseEventData(EventSystem eventSystem) { }
}

public class PointerEventData : BaseEventData
{
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

    public Vector2 position { get; set; }
}

public class EventSystem : MonoBehaviour
{
    public static EventSystem current { get; set; }
    public GameObject currentSelectedGameObject { get; private set; }

    public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    private void OnEnable() => current = this;

    private void OnDisable()
    {
        if (current == this)
            current = null;
    }
}

// Host-facing: hands a pointer event to the handlers on one object, as the input module would.
public static class ExecuteEvents
{
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(d as PointerEventData);
    public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(d as PointerEventData);
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(d as PointerEventData);

    // Every enabled T on target, while target is active in hierarchy; true when any ran.
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
    {
        bool any = false;
        if (target == null || !target.activeInHierarchy)
            return false;
        foreach (T handler in target.GetComponents<T>())
        {
            if (!(handler is Behaviour b) || b.isActiveAndEnabled)
            {
                functor(handler, eventData);
                any = true;
            }
        }
        return any;
    }
}
