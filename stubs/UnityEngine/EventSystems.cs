// Stand-in for the Unity engine (not Unity itself): the event system that the host points at UI objects.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : Behaviour
    {
        public static EventSystem current;
        GameObject pointed;
        GameObject entered;

        /// <summary>True while the host points at a UI object.</summary>
        public bool IsPointerOverGameObject() => pointed != null;

        /// <summary>The host points at a UI object, or at none with null.</summary>
        public void Point(GameObject target) => pointed = target;

        // Enter and exit when the pointed object changes; a click on releasing the left button.
        internal void Process()
        {
            var data = new PointerEventData(this);
            if (entered != pointed)
            {
                Send<IPointerExitHandler>(entered, h => h.OnPointerExit(data));
                entered = pointed;
                Send<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
            }
            if (Input.GetMouseButtonUp(0))
            {
                Send<IPointerClickHandler>(pointed, h => h.OnPointerClick(data));
            }
        }

        static void Send<T>(GameObject target, Action<T> call)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            foreach (T handler in target.components.OfType<T>().Where(h => !(h is Behaviour b) || b.enabled).ToArray())
            {
                Engine.Guard(() => call(handler));
            }
        }
    }
}
