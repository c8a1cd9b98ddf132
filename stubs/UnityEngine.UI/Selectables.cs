// Stand-in for Unity UI (UnityEngine.UI): Selectable, Button, Toggle, ToggleGroup, Slider, InputField, ScrollRect; state only, but a ScrollRect drags its content.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick ??= new ButtonClickedEvent(); } set { m_OnClick = value; } }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get { return m_OnValueChanged ??= new ToggleEvent(); } set { m_OnValueChanged = value; } }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null)
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
        void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

        // Turning a grouped toggle on turns the others in its group off; a change raises onValueChanged.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
                m_IsOn = value;
                if (value && m_Group != null) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        internal void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        internal bool AnyOtherOn(Toggle toggle) { return m_Toggles.Exists(t => t != toggle && t.isOn); }

        internal void NotifyToggleOn(Toggle toggle)
        {
            // Off goes to the others only after the group allows it: one is on now.
            bool keep = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle t in m_Toggles.ToArray())
                if (t != toggle) t.isOn = false;
            m_AllowSwitchOff = keep;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; this.value = m_Value; } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged ??= new SliderEvent(); } set { m_OnValueChanged = value; } }

        // Clamped to [minValue, maxValue] and rounded when wholeNumbers; a change raises onValueChanged.
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_WholeNumbers) v = Mathf.Round(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = string.Empty;

        /// <summary>
        /// Setting text raises no event in this stub, unlike Unity's InputField, which raises
        /// onValueChanged when the text changes.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] RectTransform m_Content;
        bool? m_Dragging;   // for the finger down: whether it drags this (it began on no graphic above)

        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        /// <summary>
        /// Here the normalized positions are plain stored values that neither move the content nor
        /// follow it; in Unity, setting them moves the content and reading them reflects where it
        /// is.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }

        // A one-finger drag that begins on no graphic of another canvas moves the content by the touch's movement,
        // held so that the content, at its scale, still covers this rect (the viewport).
        void Update()
        {
            // Unity's ScrollRect is moved by drag events, with inertia and elastic bounds by
            // default. This stub instead polls a single touch each frame and clamps the content
            // hard, with no inertia.
            if (m_Content == null || Input.touchCount != 1) { m_Dragging = null; return; }
            Touch t = Input.GetTouch(0);
            m_Dragging ??= !Covered(t.position - t.deltaPosition);
            if (m_Dragging == false || t.phase != TouchPhase.Moved) return;
            Vector2 room = ((Vector2)Vector3.Scale(m_Content.rect.size, m_Content.localScale) - ((RectTransform)transform).rect.size) / 2;
            Vector3 c = m_Content.parent.InverseTransformPoint(transform.position), p = m_Content.localPosition - c;
            if (m_Horizontal) p.x = Mathf.Clamp(p.x + t.deltaPosition.x, -Mathf.Max(0, room.x), Mathf.Max(0, room.x));
            if (m_Vertical) p.y = Mathf.Clamp(p.y + t.deltaPosition.y, -Mathf.Max(0, room.y), Mathf.Max(0, room.y));
            m_Content.localPosition = p + c;
        }

        bool Covered(Vector2 position)
        {
            var hits = new List<RaycastResult>();
            foreach (GraphicRaycaster r in FindObjectsOfType<GraphicRaycaster>())
                if (r.isActiveAndEnabled && !r.transform.IsChildOf(m_Content)) r.Raycast(new PointerEventData(null) { position = position }, hits);
            return hits.Count > 0;
        }
    }
}
