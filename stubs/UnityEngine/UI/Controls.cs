// Stand-in for part of the game engine (UnityEngine.UI): Dropdown, InputField, ScrollRect and ContentSizeFitter.
// They keep their values and fire their events as the engine does; nothing is drawn and no popup list is built.
// InputField: ActivateInputField focuses it; DeactivateInputField (or OnSubmit while focused) ends the edit and fires
// onEndEdit (and onSubmit for OnSubmit) with the text, as the player pressing Enter would.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool sendCallback)
        {
            // This compares the clamped value with the current one, so an input out of range that
            // clamps to the current value sends nothing. Unity compares the raw input before
            // clamping.
            int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (v == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData shown = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (captionText != null)
            {
                captionText.text = shown?.text ?? "";
            }
            if (captionImage != null)
            {
                captionImage.sprite = shown?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            AddOptions(options.ConvertAll(t => new OptionData(t)));
        }

        public void AddOptions(List<Sprite> options)
        {
            AddOptions(options.ConvertAll(s => new OptionData(s)));
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }
    }

    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private int m_CharacterLimit;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); }
        }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string input, bool sendCallback)
        {
            string t = Filter(input ?? "");
            if (m_CharacterLimit > 0 && t.Length > m_CharacterLimit)
            {
                t = t.Substring(0, m_CharacterLimit);
            }
            if (t == m_Text)
            {
                return;
            }
            m_Text = t;
            if (textComponent != null)
            {
                textComponent.text = t;
            }
            if (placeholder != null)
            {
                placeholder.enabled = t.Length == 0;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(t);
            }
        }

        // Number fields keep digits, a leading minus and (decimal) one point; integer and decimal like the engine's validation.
        private string Filter(string input)
        {
            // Only number and Pin fields are filtered in this stub. Unity also filters
            // Alphanumeric, Name and EmailAddress text, and it treats Pin as an integer field,
            // which admits a leading minus. char.IsDigit also lets through Unicode digits other
            // than 0 to 9.
            if (contentType != ContentType.IntegerNumber && contentType != ContentType.DecimalNumber && contentType != ContentType.Pin)
            {
                return input;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in input)
            {
                bool ok = char.IsDigit(c)
                    || (c == '-' && sb.Length == 0 && contentType != ContentType.Pin)
                    || (c == '.' && contentType == ContentType.DecimalNumber && sb.ToString().IndexOf('.') < 0);
                if (ok)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This focuses the field at once in this stub. Unity only marks the field to be activated
        /// on its next update, and it also needs a textComponent with a font.
        /// </summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                isFocused = true;
            }
        }

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                isFocused = false;
                onEndEdit.Invoke(m_Text);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused)
            {
                ActivateInputField();
                return;
            }
            if (!readOnly)
            {
                onSubmit.Invoke(m_Text);
            }
            DeactivateInputField();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 m_Normalized = new Vector2(0f, 1f);

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }

        // Kept as set (0 = left/bottom, 1 = right/top); content is not moved.
        public Vector2 normalizedPosition
        {
            get => m_Normalized;
            set
            {
                if (value != m_Normalized)
                {
                    m_Normalized = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public float horizontalNormalizedPosition
        {
            get => m_Normalized.x;
            set => normalizedPosition = new Vector2(value, m_Normalized.y);
        }

        public float verticalNormalizedPosition
        {
            get => m_Normalized.y;
            set => normalizedPosition = new Vector2(m_Normalized.x, value);
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        public virtual void SetLayoutHorizontal()
        {
            Fit(RectTransform.Axis.Horizontal, horizontalFit);
        }

        public virtual void SetLayoutVertical()
        {
            Fit(RectTransform.Axis.Vertical, verticalFit);
        }

        // Sizes the rectangle to the Text on the same object (its rough preferred size); MinSize gives 0.
        private void Fit(RectTransform.Axis axis, FitMode mode)
        {
            RectTransform rt = transform as RectTransform;
            Text t = GetComponent<Text>();
            if (rt == null || mode == FitMode.Unconstrained)
            {
                return;
            }
            float size = mode == FitMode.MinSize || t == null ? 0f : axis == RectTransform.Axis.Horizontal ? t.preferredWidth : t.preferredHeight;
            rt.SetSizeWithCurrentAnchors(axis, size);
        }
    }
}
