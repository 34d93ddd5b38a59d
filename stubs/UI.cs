// A plain stand-in for Unity 6's UI (uGUI), its event system and events, and TextMeshPro's text:
// buttons, sliders, images and texts keep their state; selection and clicks call the handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Component
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Listeners added at run time, called in the order added; a clone starts with none.
    /// </summary>
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _calls;

        private List<UnityAction> Calls => _calls ??= new();

        public void AddListener(UnityAction call) => Calls.Add(call);

        public void RemoveAllListeners() => Calls.Clear();

        public void Invoke()
        {
            foreach (var call in Calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> _calls;

        private List<UnityAction<T0>> Calls => _calls ??= new();

        public void AddListener(UnityAction<T0> call) => Calls.Add(call);

        internal void Invoke(T0 arg0)
        {
            foreach (var call in Calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>
    /// The scene's selection; current is the first one enabled (a later duplicate does not take
    /// over), none once it is disabled.
    /// </summary>
    public class EventSystem : Behaviour
    {
        [NonSerialized] private GameObject _selected, _hovered;

        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject => _selected;

        private void OnEnable()
        {
            if (current == null) current = this;
        }

        private void OnDisable()
        {
            if (current == this) current = Engine.Live<EventSystem>().FirstOrDefault(e => e != this && e.isActiveAndEnabled);
        }

        public void SetSelectedGameObject(GameObject selected) => Select(selected, new BaseEventData());

        /// <summary>
        /// Host: selects go (null clears) with this event data: OnDeselect on the old object's
        /// handlers, then OnSelect on the new one's; the same object again does nothing.
        /// </summary>
        internal void Select(GameObject go, BaseEventData data)
        {
            if (go == _selected) return;
            var old = _selected;
            _selected = go;
            if (old) foreach (var h in Handlers<IDeselectHandler>(old)) h.OnDeselect(data);
            if (go) foreach (var h in Handlers<ISelectHandler>(go)) h.OnSelect(data);
        }

        /// <summary>
        /// Host: the pointer moves onto go (null: off every object): OnPointerExit on the old
        /// object's handlers, then OnPointerEnter on the new one's.
        /// </summary>
        internal void Hover(GameObject go)
        {
            if (go == _hovered) return;
            var old = _hovered;
            var data = new PointerEventData();
            _hovered = go;
            if (old) foreach (var h in Handlers<IPointerExitHandler>(old)) h.OnPointerExit(data);
            if (go) foreach (var h in Handlers<IPointerEnterHandler>(go)) h.OnPointerEnter(data);
        }

        private static List<T> Handlers<T>(GameObject go) => go.components.Where(c => !c.destroyed).OfType<T>().ToList();
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Shows the target colour at once; the alpha stays unless useAlpha.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
    }

    public class Image : Graphic
    {
        public Sprite sprite { internal get; set; }
    }

    public struct Navigation
    {
        public enum Mode
        {
            Explicit = 4
        }

        public Mode mode { internal get; set; }

        public Selectable selectOnDown { internal get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { internal get; set; } = true;

        public Navigation navigation { internal get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new();

        /// <summary>
        /// Host: a mouse click: selects the button with a PointerEventData, then invokes onClick when
        /// the button is active, enabled and interactable.
        /// </summary>
        internal void Click()
        {
            if (!isActiveAndEnabled) return;
            EventSystem.current.Select(gameObject, new PointerEventData());
            if (interactable) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;

        /// <summary>
        /// Host: the range that value is clamped to.
        /// </summary>
        internal float minValue, maxValue = 1f;

        public SliderEvent onValueChanged { get; } = new();

        /// <summary>
        /// Clamped to the range; a change fires onValueChanged.
        /// </summary>
        public float value
        {
            get => _value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Strikethrough = 64
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";

        public FontStyles fontStyle { get; set; }

        /// <summary>
        /// The size auto-sizing picked; the host sets it.
        /// </summary>
        public float fontSize { get; internal set; } = 36f;

        public float fontSizeMax { internal get; set; } = 72f;

        /// <summary>
        /// Lays out nothing: fontSize keeps its value.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }
}
