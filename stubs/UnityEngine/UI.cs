// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and
// the immediate-mode GUI, written from the project's callers. Nothing is drawn; the widgets keep
// their state and raise their events as the engine's do, and the EventSystem's raycast tests the
// pointer against the screen rectangles of raycast-target graphics under a Canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added at run time are not copied by Instantiate (only a scene's persistent calls would be).</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 arg) { foreach (var c in m_Calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();

        /// <summary>Raycast-target graphics under a Canvas whose screen rectangle holds the point, topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (var g in FindObjectsOfType<UI.Graphic>().Reverse())
            {
                if (!g.raycastTarget || g.GetComponentInParentCanvas() == null || !(g.transform is RectTransform rt)) continue;
                // The hit box is sizeDelta scaled by lossyScale and centred on the world position,
                // so it matches the drawn rectangle only for a centred pivot, unstretched anchors
                // and a screen-space overlay Canvas. Unity's GraphicRaycaster tests the
                // rectangle's real corners, and a Canvas is hit only when it carries a
                // GraphicRaycaster.
                var size = Vector3.Scale(rt.sizeDelta, rt.lossyScale);
                var p = rt.position;
                if (Mathf.Abs(eventData.position.x - p.x) <= size.x / 2 && Mathf.Abs(eventData.position.y - p.y) <= size.y / 2)
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        public bool IsPointerOverGameObject()
        {
            var r = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, r);
            return r.Count > 0;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        internal Canvas GetComponentInParentCanvas()
        {
            for (var t = transform; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return t.GetComponent<Canvas>();
            return null;
        }
    }

    public class Text : Graphic
    {
        [SerializeField] internal string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        /// <summary>
        /// This Button has no pointer or submit handling, so onClick fires only when invoked
        /// directly; Unity's Button invokes it when clicked or submitted while interactable.
        /// </summary>
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] internal string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        static InputField s_Focused;

        /// <summary>Setting the text raises onValueChanged when it changes, as typing does.</summary>
        public string text
        {
            get => m_Text;
            set { var v = value ?? ""; if (v == m_Text) return; m_Text = v; onValueChanged.Invoke(v); }
        }
        public bool isFocused => s_Focused == this && isActiveAndEnabled;
        /// <summary>The field takes the focus at the next frame, as in the engine.</summary>
        public void ActivateInputField() => EngineHost.RunOnMainThread(() => s_Focused = this);
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        /// <summary>Clamped to the options; a change raises onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                var v = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> options) => m_Options.AddRange(options.Select(o => new OptionData(o)));
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public float minValue = 0f, maxValue = 1f;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => m_Value;
            set { var v = Mathf.Clamp(value, minValue, maxValue); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// A plain field in this stub: setting it moves no content, whereas Unity's ScrollRect
        /// property scrolls the content to that position.
        /// </summary>
        public Vector2 normalizedPosition;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>Layout is not computed here (nothing is drawn).</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine
{
    public class GUIStyleState { public Texture2D background; }
    public class GUIStyle { public GUIStyleState normal = new GUIStyleState(); }
    public class GUISkin { public GUIStyle box = new GUIStyle(); }

    /// <summary>Immediate-mode GUI: nothing is drawn; a text area gives back its text unchanged.</summary>
    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        public static string TextArea(Rect position, string text) => text;
        public static void Box(Rect position, string text, GUIStyle style) { }
    }
}
