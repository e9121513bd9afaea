/*
 * Drives a button's look from pointer and selection events: text colour, image sprite and tint, a
 * gamepad indicator and an input prompt, plus an optional animation and a click sound. Awake
 * caches the components that every handler and state method uses, so it must run before any of
 * them is called. The _selected flag records whether the event system has this button selected, so
 * that pointer exit and pointer up do not wipe the selected look. The shared
 * SelectionUtils.ShouldAnimate flag lets SelectAndClear(true) silence the next OnSelect, and
 * OnSelect then sets the flag back to true. OnEnable resets the look to selected, disabled or
 * normal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/**
* Script for buttons that provides animation and images on the selected,
* pressed, and disabled states.
*/
public class ButtonUI : MonoBehaviour,
	IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
	ISelectHandler, IDeselectHandler
{
/* Variables */
	public Button BaseButton { get { return _button; } }
	// Components
	[Header("Sprite")]
	public Sprite spriteNormal;
	public Sprite spriteSelected;
	public Sprite spriteHighlight;
	public Sprite spritePressed;
	public Sprite spriteDisabled;
	[Header("Color")]
	public Color colorNormal;
	public Color colorSelected;
	public Color colorHighlight;
	public Color colorPressed;
	public Color colorDisabled;
	/// <summary>
	/// When true, the state colours also tint the Image; the TextMeshPro child always takes the
	/// state colour when one exists.
	/// </summary>
	public bool spriteColors = false;
	[Header("Animation")]
	public bool animate;
	/// <summary>
	/// These are passed with animationTime to SelectionUtils.AnimateAngles on this button's
	/// RectTransform whenever Animate plays.
	/// </summary>
	public float[] animationAngles;
	public float animationTime;
	[Header("Navigation")]
	public ActionType action;
	public Image indicator;
	public Image prompt;
	/// <summary>
	/// Always shows the prompt whenever gamepad input exists and the button is enabled; Indicator
	/// shows it only together with the indicator; Never leaves its sprite unchanged.
	/// </summary>
	public ButtonUIPrompt showPrompt;
/* Variables (private) */
	private Button _button;
	private Image _image;
	private AudioSource _source;
	private Selectable _selectable;
	private TextMeshProUGUI _text;
	private RectTransform _transform = null;
	private Coroutine _coroutine = null;
	private Settings _settings;
	/// <summary>
	/// This is true from OnSelect until OnDeselect, and OnEnable also sets it from the current
	/// selection.
	/// </summary>
	private bool _selected;

/* Methods */
	public void RefreshPrompt()
	{
		// Without gamepad input the prompt keeps its current visibility and sprite. The code uses
		// prompt without a null check, so it expects prompt to be assigned when gamepad input is
		// present.
		if (!Platform.HasGamepadInput) { return; }

		if (showPrompt == ButtonUIPrompt.Always)
		{
			prompt.gameObject.SetActive(true);
		}

		if (showPrompt != ButtonUIPrompt.Never)
		{
			var sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, action, false);
			// If no sprite is found for the controller type, the previous sprite stays.
			if (sprite != null)
			{
				prompt.sprite = sprite;
			}
		}
	}

	public void Animate(bool play_anim, bool play_sound)
	{
		if (play_anim)
		{
			// The running animation is stopped first, so two coroutines never drive the same
			// transform at once.
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}
			_coroutine = StartCoroutine(SelectionUtils.AnimateAngles(_transform, animationAngles, animationTime));
		}

		// The sound plays only at SoundLevel.Full and only if the object has an AudioSource.
		if (play_sound && _source != null && _settings.Sound == SoundLevel.Full)
		{
			_source.Play();
		}
	}

	public void SelectAndClear(bool clear)
	{
		// Clearing the flag makes the OnSelect that follows Select() show the selected look
		// without animation or sound.
		if (clear)
		{
			SelectionUtils.ShouldAnimate = false;
		}
		_selectable.Select();
	}

	public void SetToggled(bool toggled)
	{
		// A toggled button becomes non-interactable, so the pointer handlers return early and it
		// keeps the pressed look and indicator.
		_button.interactable = !toggled;
		if (toggled)
		{
			ToggleIndicator(true);
			SetPressed();
		}
		else
		{
			SetNormal();
		}
	}

	public void SetDisabled(bool disabled)
	{
		_button.interactable = !disabled;

		if (disabled)
		{
			if (_image != null)
			{
				if (spriteDisabled) { _image.sprite = spriteDisabled; }
				if (spriteColors) { _image.color = colorDisabled; }
			}
			if (_text != null) { _text.color = colorDisabled; }
			if (prompt != null) { prompt.gameObject.SetActive(false); }
		}
		else
		{
			if (_image != null)
			{
				if (spriteNormal) { _image.sprite = spriteNormal; }
				if (spriteColors) { _image.color = colorNormal; }
			}
			if (_text != null) { _text.color = colorNormal; }
			// Re-enabling brings the prompt back only in Always mode; Indicator mode waits for
			// selection.
			if (prompt && Platform.HasGamepadInput)
			{
				prompt.gameObject.SetActive(showPrompt == ButtonUIPrompt.Always);
			}
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
		// The pointer handlers ignore non-interactable buttons so that the disabled or toggled
		// look is not overwritten.
		if (!_button.interactable) { return; }
		if (_selected) { return; }

		// If a different button is selected, deselect it properly
		if (EventSystem.current.currentSelectedGameObject != gameObject)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}

		// Hovering animates and plays the sound as well, because SetHighlight calls Animate.
		SetHighlight();
	}

	public void OnPointerExit(PointerEventData data)
	{
		if (!_button.interactable) { return; }
		if (!_selected) { SetNormal(); }
	}

	public void OnPointerDown(PointerEventData data)
	{
		if (!_button.interactable) { return; }
		SetPressed();
	}

	public void OnPointerUp(PointerEventData data)
	{
		if (!_button.interactable) { return; }
		// While the button is selected, the look left by pointer down stays after pointer up.
		if (!_selected) { SetNormal(); }
	}

	public void OnSelect(BaseEventData data)
	{
		// The flag is read before it is reset, so only this one selection is silenced.
		SetSelected(SelectionUtils.ShouldAnimate);
		_selected = true;
		SelectionUtils.ShouldAnimate = true;
	}

	public void OnDeselect(BaseEventData data)
	{
		SetNormal();
		_selected = false;
	}

	private void SetNormal()
	{
		if (_text != null) { _text.color = colorNormal; }
		ToggleIndicator(false);

		if (_image != null)
		{
			if (spriteNormal) { _image.sprite = spriteNormal; }
			if (spriteColors) { _image.color = colorNormal; }
		}
	}

	private void SetSelected(bool enable_animation)
	{
		if (_text != null) { _text.color = colorSelected; }
		ToggleIndicator(true);

		if (_image != null)
		{
			if (spriteSelected) { _image.sprite = spriteSelected; }
			if (spriteColors) { _image.color = colorSelected; }
		}

		// When false, both the animation and the sound are skipped; when true, the sound plays
		// even if animate is false.
		if (enable_animation) { Animate(animate, true); }
	}

	private void SetHighlight()
	{
		if (_text != null) { _text.color = colorHighlight; }

		if (_image != null)
		{
			if (spriteHighlight) { _image.sprite = spriteHighlight; }
			if (spriteColors) { _image.color = colorHighlight; }
		}

		Animate(animate, true);
	}

	private void SetPressed()
	{
		if (_text != null) { _text.color = colorPressed; }

		if (_image != null)
		{
			if (spritePressed) { _image.sprite = spritePressed; }
			if (spriteColors) { _image.color = colorPressed; }
		}
	}

	private void ToggleIndicator(bool show)
	{
		// The indicator appears only with gamepad input; hiding it also hides an Indicator-mode
		// prompt.
		bool active = show && Platform.HasGamepadInput;
		if (indicator != null) { indicator.gameObject.SetActive(active); }
		
		if (prompt != null)
		{
			if (showPrompt == ButtonUIPrompt.Indicator)
			{
				prompt.gameObject.SetActive(active);
			}
			RefreshPrompt();
		}
	}

/* Monobehavior Methods */
	private void OnEnable()
	{
		// Enable and disable is called when the object is active
		// when we need it to be a state (works like a reset)
		if (prompt != null)
		{
			var enable = false;
			if (Platform.HasGamepadInput)
			{
				enable = showPrompt == ButtonUIPrompt.Always;
			}
			prompt.gameObject.SetActive(enable);
		}

		// The assignment stores the selection state, then picks a look: selected without
		// animation, disabled, or normal.
		if (_selected = (EventSystem.current.currentSelectedGameObject == gameObject))
		{
			SetSelected(false);
		}
		else if (!_button.interactable)
		{
			SetDisabled(true);
		}
		else
		{
			SetNormal();
		}
	}

	private void Awake()
	{
		_button = GetComponent<Button>();
		_image = GetComponent<Image>();
		_source = GetComponent<AudioSource>();
		_selectable = GetComponent<Selectable>();
		_text = GetComponentInChildren<TextMeshProUGUI>();
		_transform = GetComponent<RectTransform>();
		_settings = Settings.Instance;
		_selected = false;
	}
}
