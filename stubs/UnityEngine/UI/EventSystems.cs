// Stand-in for UnityEngine.EventSystems: the EventSystem keeping the current selection,
// event data, handler interfaces and the base classes of UI components.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    // Input modules are not modelled: the host or a test selects and clicks directly.
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        private GameObject _currentSelected;
        private bool _selecting;

        public static EventSystem current
        {
            get { return _systems.Count > 0 ? _systems[_systems.Count - 1] : null; }
            set
            {
                _systems.Remove(value);
                if (value != null)
                {
                    _systems.Add(value);
                }
            }
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool alreadySelecting => _selecting;

        private void OnEnable()
        {
            // Each enable makes this system current here, whereas Unity appends it to its list and
            // keeps the first enabled system as current.
            current = this;
        }

        private void OnDisable()
        {
            _systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _currentSelected)
            {
                return;
            }
            _selecting = true;
            try
            {
                GameObject previous = _currentSelected;
                Execute<IDeselectHandler>(previous, h => h.OnDeselect(pointer));
                _currentSelected = selected;
                Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally
            {
                _selecting = false;
            }
        }


        public static bool Execute<T>(GameObject target, Action<T> handler) where T : class, IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            bool any = false;
            foreach (Component component in target.GetComponents<Component>())
            {
                T h = component as T;
                if (h == null)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                // An exception in a handler stops the loop and reaches the caller here, while
                // Unity's ExecuteEvents logs it and goes on to the next handler.
                handler(h);
                any = true;
            }
            return any;
        }
    }
}
