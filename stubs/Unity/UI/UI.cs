// Stand-in for UnityEngine.UI (uGUI), CanvasGroup and Canvas: the widgets keep their state and raise their events, by
// Unity's rules; nothing is drawn and nothing is laid out. Their state lives in [SerializeField] fields (as Unity's
// m_Text, m_IsOn, ...) so that Instantiate copies it. A click (Button, Toggle) is IPointerClickHandler.OnPointerClick.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>Unity fades the renderer's alpha, apart from color; nothing is rendered here, so nothing is kept.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] TextAnchor m_Alignment;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;
		Sprite overrideSpriteField;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return overrideSpriteField != null ? overrideSpriteField : m_Sprite; } set { overrideSpriteField = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		/// <summary>No EventSystem keeps a selection here; an InputField takes the focus.</summary>
		public virtual void Select() { }

		// Unity's rule: interactable, and no CanvasGroup above it says otherwise (up to one that ignores its parents).
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>A click: onClick runs when the button is active and interactable.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// The event's button is not checked here. Unity answers only a left click, and any
			// other button leaves onClick unrun.
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		[SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isOn { get { return m_IsOn; } set { Set(value); } }
		public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); } }

		protected override void OnEnable() { SetToggleGroup(m_Group, false); }
		protected override void OnDisable() { SetToggleGroup(null, false); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		// Unity's rule: in an active group one toggle stays on unless the group allows switching all off.
		void Set(bool value)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			m_OnValueChanged.Invoke(m_IsOn);
		}

		/// <summary>A click: flips isOn when the toggle is active and interactable.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// As with Button, the pressed button is not checked. Unity flips isOn only on a left
			// click.
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		internal void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
		internal void UnregisterToggle(Toggle t) { toggles.Remove(t); }
		/// <summary>
		/// Nothing here checks that the toggle belongs to the group. Unity throws an
		/// ArgumentException when it does not.
		/// </summary>
		internal void NotifyToggleOn(Toggle on) { foreach (Toggle t in toggles.ToList()) if (t != on) t.isOn = false; }
		internal bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = "";
		[SerializeField] int m_CharacterLimit;
		[SerializeField] ContentType m_ContentType;
		[SerializeField] Text m_TextComponent;
		[SerializeField] Graphic m_Placeholder;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		bool focused;

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
		public bool isFocused { get { return focused; } }
		/// <summary>No Escape key here: editing is never canceled.</summary>
		public bool wasCanceled { get { return false; } }

		// As Unity's SetText: the first characterLimit characters, each kept if the content type accepts it.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				// Line breaks and tabs are kept here. Unity's single-line field, which is its
				// default line type, drops them.
				value = (value ?? "").Replace("\0", "");
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
				string kept = "";
				foreach (char c in value) if (Accepts(kept, c)) kept += c;
				m_Text = kept;
				UpdateLabel();
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		bool Accepts(string before, char c)
		{
			switch (m_ContentType)
			{
				case ContentType.IntegerNumber:
				case ContentType.Pin: return char.IsDigit(c) || (c == '-' && before.Length == 0);
				case ContentType.DecimalNumber: return char.IsDigit(c) || (c == '-' && before.Length == 0) || (c == '.' && !before.Contains('.'));
				case ContentType.Alphanumeric: return c < 128 && char.IsLetterOrDigit(c);
				// Name, EmailAddress, Autocorrected, Standard and Custom keep every character
				// here. Unity's own name and email validation is not done.
				default: return true;
			}
		}

		void UpdateLabel()
		{
			if (m_TextComponent != null)
				m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
		}

		/// <summary>Takes the focus (typing goes in through text).</summary>
		public override void Select() { if (IsActive() && IsInteractable()) focused = true; }

		/// <summary>Ends editing, as Unity's: onEndEdit gets the text.</summary>
		public void DeactivateInputField()
		{
			if (!focused) return;
			focused = false;
			UpdateLabel();
			if (IsInteractable()) m_OnEndEdit.Invoke(m_Text);
		}

		protected override void OnDisable() { DeactivateInputField(); }
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[Serializable]
		public class OptionDataList
		{
			[SerializeField] List<OptionData> m_Options = new List<OptionData>();
			public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] Text m_CaptionText;
		[SerializeField] int m_Value;
		[SerializeField] OptionDataList m_Options = new OptionDataList();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
		public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		void Start() { RefreshShownValue(); }

		void RefreshShownValue()
		{
			if (m_CaptionText != null) m_CaptionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] float m_VerticalNormalizedPosition = 1f;
		[SerializeField] float m_HorizontalNormalizedPosition;

		public float verticalNormalizedPosition { get { return m_VerticalNormalizedPosition; } set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); } }
		public float horizontalNormalizedPosition { get { return m_HorizontalNormalizedPosition; } set { m_HorizontalNormalizedPosition = Mathf.Clamp01(value); } }
	}

	public abstract class LayoutGroup : UIBehaviour { }
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class ContentSizeFitter : UIBehaviour { }
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	/// <summary>No touch screen here: its keyboard never shows.</summary>
	public static class TouchScreenKeyboard
	{
		public static bool visible { get { return false; } }
	}

	public sealed class Canvas : Behaviour
	{
		[SerializeField] int m_SortingOrder;
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
	}
}
