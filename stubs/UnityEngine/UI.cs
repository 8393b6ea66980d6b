// Stand-in for the Unity engine: UnityEngine.UI. Button, Toggle (with ToggleGroup), InputField,
// Scrollbar and ScrollRect behave; the visual components keep plain stored values.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField, BlankFill] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        private Sprite m_OverrideSprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        [SerializeField, BlankFill] private Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Texture mainTexture { get { return m_Texture; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
        /// <summary>
        /// Reads the flag alone; Unity also honours parent CanvasGroups that block interaction.
        /// </summary>
        internal bool IsInteractable() { return m_Interactable; }
        /// <summary>
        /// Both handlers do nothing here; Unity's Selectable selects itself and updates its
        /// transition state on press and release.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { }
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Ignores which pointer button clicked; Unity's Button reacts only to the left button.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    // Without allowSwitchOff (never set by the game): one toggle of the group stays on.
    public class ToggleGroup : UIBehaviour
    {
        // The live, enabled toggles of this group (Unity registers them while enabled).
        internal Toggle[] Members()
        {
            System.Collections.Generic.List<Toggle> list = new System.Collections.Generic.List<Toggle>();
            foreach (Toggle t in FindObjectsOfType<Toggle>())
                if (t.group == this && t.isActiveAndEnabled) list.Add(t);
            return list.ToArray();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private Graphic m_Graphic;
        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Graphic graphic { get { return m_Graphic; } set { m_Graphic = value; } }
        public ToggleGroup group { get { return m_Group; } set { m_Group = value; if (m_IsOn && value != null && isActiveAndEnabled) NotifyGroup(); } }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                bool inGroup = m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled;
                if (!value && inGroup && !OtherMemberOn()) return; // the group keeps one on
                m_IsOn = value;
                if (value && inGroup) NotifyGroup();
                m_OnValueChanged.Invoke(value);
            }
        }

        private bool OtherMemberOn()
        {
            foreach (Toggle t in m_Group.Members()) if (t != this && t.m_IsOn) return true;
            return false;
        }

        private void NotifyGroup()
        {
            foreach (Toggle t in m_Group.Members())
                if (t != this && t.m_IsOn) { t.m_IsOn = false; t.m_OnValueChanged.Invoke(false); }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Ignores the pointer button, unlike Unity's Toggle, which answers only the left one.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); } }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        [SerializeField] private int m_NumberOfSteps;
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; } }

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set
            {
                float old = this.value;
                m_Value = Mathf.Clamp01(value);
                if (old != this.value) m_OnValueChanged.Invoke(this.value);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField, BlankFill] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        private Vector2 m_NormalizedPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public Vector2 normalizedPosition
        {
            // Stored apart from the content: dragging never changes it and setting it moves
            // nothing, whereas Unity derives it from the content's place in the viewport and
            // applies it there.
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null) return;
            Vector2 d = eventData.delta;
            // Adds the raw pointer delta to anchoredPosition, with none of the elasticity, inertia
            // or clamping that Unity's ScrollRect applies.
            m_Content.anchoredPosition = m_Content.anchoredPosition + new Vector2(m_Horizontal ? d.x : 0f, m_Vertical ? d.y : 0f);
        }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
    }
}
