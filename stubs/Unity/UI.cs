// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): graphics and
// controls keep their values; UnityEvent.Invoke runs the persistent calls and the listeners, which is how a driver
// presses a button.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// A call set up in the editor (a prefab's data): a method without arguments, by name, on the target; on a
    /// GameObject, on the first of its components that has it.
    [Serializable]
    class PersistentCall
    {
        [SerializeField] Object m_Target;
        [SerializeField] string m_MethodName;

        internal void Invoke()
        {
            if (m_Target == null) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var go = m_Target as GameObject;
            var target = go == null ? (object)m_Target : go.m_components.Find(c => c.GetType().GetMethod(m_MethodName, flags, null, Type.EmptyTypes, null) != null);
            var method = target?.GetType().GetMethod(m_MethodName, flags, null, Type.EmptyTypes, null);
            if (method == null) { Debug.LogError("UnityEvent: no method " + m_MethodName + " on " + m_Target.name); return; }
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    [Serializable]
    class PersistentCallGroup
    {
        [SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();
        internal void Invoke() { foreach (var c in m_Calls.ToArray()) c.Invoke(); }
    }

    /// The persistent calls run first, then the listeners added at run time, as Unity's.
    [Serializable]
    public class UnityEvent
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        [NonSerialized] List<UnityAction> m_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveAllListeners() { m_listeners.Clear(); }
        public void Invoke() { m_PersistentCalls.Invoke(); foreach (var l in m_listeners.ToArray()) l(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void RemoveAllListeners() { m_listeners.Clear(); }
        /// <summary>
        /// Runs only the listeners: unlike UnityEvent above and Unity's own UnityEvent&lt;T0&gt;,
        /// there are no persistent calls, so calls set up in a prefab's data are not run.
        /// </summary>
        public void Invoke(T0 arg0) { foreach (var l in m_listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        /// <summary>
        /// A null value is stored as null here; Unity's Text stores an empty string instead.
        /// </summary>
        public virtual string text { get { return m_Text; } set { m_Text = value; } }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        /// Sizes the RectTransform to the sprite's pixel size.
        public void SetNativeSize()
        {
            // Takes the sprite's rect size as it is; Unity's SetNativeSize divides it by the
            // sprite's pixels per unit over the canvas's reference pixels per unit, which is 1
            // when both are 100.
            if (m_Sprite != null) rectTransform.sizeDelta = m_Sprite.m_rect.size;
        }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color disabledColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, disabledColor = Color.gray, fadeDuration = 0.1f };
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] Transition m_Transition = Transition.ColorTint;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        /// The target graphic; without one, the object's own Image (as the editor sets it up).
        public Image image { get { return m_TargetGraphic != null ? m_TargetGraphic as Image : GetComponent<Image>(); } set { m_TargetGraphic = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        /// Clamped to 0..1; setting a different value runs onValueChanged.
        public float value
        {
            get { return m_Value; }
            // Unity clamps to minValue..maxValue, 0 and 1 by default, and can round to whole
            // numbers; here the range is fixed.
            set { value = Mathf.Clamp01(value); if (m_Value == value) return; m_Value = value; m_OnValueChanged.Invoke(value); }
        }

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        /// <summary>
        /// Does nothing here; Unity's zeroes the scroll velocity.
        /// </summary>
        public void StopMovement() { }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1;
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
        public bool useGraphicAlpha { get { return m_UseGraphicAlpha; } set { m_UseGraphicAlpha = value; } }
    }

    public class Outline : Shadow { }
}
