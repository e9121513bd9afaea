/*
 * Shows an upgrade card in the shop. SetCard fills in the title, description, cover, rarity colour
 * and price, and SetPrice picks between a coin amount, a row of hearts, or "Free!". SetSelected
 * switches between two presentations, index 0 for unselected and 1 for selected: the price tag
 * sprite, price colour and detail scale. It also shows the gamepad indicator and prompt, and can
 * animate the price tag and play a random select clip. Event-system selection and pointer hover
 * both lead into SetSelected. The _selected flag stops a card that is already selected from
 * animating again, and the card shares SelectionUtils.ShouldAnimate with the other UI elements.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/**
* Card shown in the shopping phase and provides details for an upgrade
* as well as controls how it is shown when it is selected.
*/
public class CardUI : MonoBehaviour,
	IPointerEnterHandler, IPointerExitHandler,
	ISelectHandler, IDeselectHandler
{
/* Variables */
	// Components
	[Header("Components")]
	public RectTransform details;
	public TextMeshProUGUI title;
	public TextMeshProUGUI description;
	public TextMeshProUGUI price;
	public Image[] borders;
	public Image coverBackground;
	public Image cover;
	public Image priceTag;
	/// <summary>
	/// This is indexed by the int value of the upgrade's rarity.
	/// </summary>
	public Color[] rarity;
	public RectTransform heartPrice;
	public Image[] hearts;
	/// <summary>
	/// heartSizes[n - 1] sizes the heart container for a price of n lives, and the first n entries
	/// of hearts are shown.
	/// </summary>
	public Vector2[] heartSizes;
	// Selection Animations
	[Header("Selection")]
	public AudioClip[] selectAudio;
	public AudioClip[] rerollAudio;
	public PulseFrame[] twitchFrames;
	public Sprite[] priceTagSprites;
	public Color[] priceColors;
	public float[] priceAnimationAngles;
	public float priceAnimationTime;
	/// <summary>
	/// Like priceTagSprites and priceColors, this needs two entries: index 0 is unselected and
	/// index 1 is selected.
	/// </summary>
	public Vector3[] detailScales;
	// Navigation
	[Header("Prompt")]
	public ActionType action;
	public Image indicator;
	public Image prompt;
	private AudioSource _source;
	private Button _button;
	private Settings _settings;
	private bool _selected;
	private Coroutine _priceCoroutine;
	private RectTransform _priceTransform;

/* Methods */
	public void RefreshPrompt()
	{
		if (!Platform.HasGamepadInput) { return; }

		var sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, action, false);
		if (sprite != null)
		{
			prompt.sprite = sprite;
		}
	}

	public void Select()
	{
		_button.Select();
	}

	public void Deselect()
	{
		SetSelected(false, false);
	}

	public void SetInteractable(bool interactable)
	{
		if (_button != null) { _button.interactable = interactable; }
	}

	public void RerollTwitch()
	{
		StartCoroutine(SelectionUtils.AnimateTwitch(details, twitchFrames));
		if (_settings.Sound == SoundLevel.Full)
		{
			// Random.Range with int arguments excludes the upper bound, so any clip can be picked.
			// PlayOneShot leaves the source's assigned clip untouched.
			_source.PlayOneShot(rerollAudio[Random.Range(0, rerollAudio.Length)], 0.5f);
		}
	}

	public void SetCard(Upgrade upgrade, Sprite cover_image, UpgradePrice upgrade_price)
	{
		title.text = upgrade.name;
		description.text = upgrade.description;
		cover.sprite = upgrade.image;
		coverBackground.sprite = cover_image;
		var rar = rarity[(int)upgrade.rarity];
		// Every border and the title take the rarity colour.
		for (var i = 0; i < borders.Length; i++) { borders[i].color = rar; }
		title.color = rar;

		if (priceTag != null) { SetPrice(upgrade_price); }
	}

	public void SetPrice(UpgradePrice upgrade_price)
	{
		// Coins take precedence over lives. For example, coins 0 and lifes 2 sizes the container
		// with heartSizes[1] and shows hearts[0] and hearts[1] only; if both are zero, "Free!" is
		// shown.
		if (upgrade_price.coins > 0)
		{
			heartPrice.gameObject.SetActive(false);
			price.gameObject.SetActive(true);
			// The {0} placeholder takes the coin count, so 5 coins shows "$5".
			price.SetText("${0}", upgrade_price.coins);
		}
		else if (upgrade_price.lifes > 0)
		{
			heartPrice.gameObject.SetActive(true);
			heartPrice.sizeDelta = heartSizes[upgrade_price.lifes - 1];
			price.gameObject.SetActive(false);
			for (var i = 0; i < hearts.Length; i++)
			{
				hearts[i].gameObject.SetActive(i < upgrade_price.lifes);
			}
		}
		else
		{
			heartPrice.gameObject.SetActive(false);
			price.gameObject.SetActive(true);
			price.text = "Free!";
		}
	}

	public void OnSelect(BaseEventData data)
	{
		if (_button == null || !_button.interactable) { return; }

		if (!_selected)
		{
			// A card already selected by hover is not selected again, so it does not animate
			// twice. The flag is reset in every case.
			SetSelected(true, SelectionUtils.ShouldAnimate);
		}
		SelectionUtils.ShouldAnimate = true;
	}

	public void OnDeselect(BaseEventData data)
	{
		if (_button == null || !_button.interactable) { return; }
		SetSelected(false, false);
	}

	public void OnPointerEnter(PointerEventData data)
	{
		if (_button == null || _selected || !_button.interactable) { return; }

		// If a different button is selected, deselect it properly
		if (EventSystem.current.currentSelectedGameObject != gameObject)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}

		SetSelected(true, true);
	}

	public void OnPointerExit(PointerEventData data)
	{
		if (_button == null || !_button.interactable) { return; }
		// A card the event system has selected stays shown as selected
		if (EventSystem.current.currentSelectedGameObject == gameObject) { return; }
		// SetSelected(false, false) restores index 0 and hides the indicator and prompt without
		// animation.
		SetSelected(false, false);
	}

	private void SetSelected(bool selected, bool animated)
	{
		_selected = selected;
		if (_source != null)
		{
			_source.Stop();
		}

		// Index 0 is the unselected look and index 1 the selected look, in every per-state array.
		var index = selected ? 1 : 0;
		if (priceTag != null)
		{
			priceTag.sprite = priceTagSprites[index];
			price.color = priceColors[index];
		}
		details.localScale = detailScales[index];

		// The indicator and prompt are shown only when the card is selected and gamepad input
		// exists.
		bool gamepad = selected && Platform.HasGamepadInput;
		if (indicator != null) { indicator.gameObject.SetActive(gamepad); }
		if (prompt != null)
		{
			prompt.gameObject.SetActive(gamepad);

			RefreshPrompt();
		}

		if (animated)
		{
			// Display a fun little animation
			if (_priceCoroutine != null)
			{
				// The earlier price animation is stopped so it does not overlap the new one.
				StopCoroutine(_priceCoroutine);
			}
			if (_priceTransform != null)
			{
				_priceCoroutine = StartCoroutine(SelectionUtils.AnimateAngles(
					_priceTransform, priceAnimationAngles, priceAnimationTime));
			}

			if (_settings.Sound == SoundLevel.Full && _source != null)
			{
				// Play the sound
				_source.clip = selectAudio[Random.Range(0, selectAudio.Length)];
				_source.Play();
			}
		}
	}

/* Monobehavior Methods */
	private void OnEnable()
	{
		// Enable and disable is called when the object is active
		// when we need it to be a state (works like a reset)
		if (_button == null || !_button.interactable) { return; }

		_selected = EventSystem.current.currentSelectedGameObject == gameObject;
		if (_selected)
		{
			SetSelected(true, false);
		}
		else
		{
			SetSelected(false, false);
		}
	}

	private void Awake()
	{
		_source = GetComponent<AudioSource>();
		_button = GetComponent<Button>();
		_settings = Settings.Instance;
		// Without a price tag there is no transform to animate, so the price animation is skipped.
		if (priceTag != null) { _priceTransform = priceTag.GetComponent<RectTransform>(); }
		else { _priceTransform = null; }
		_priceCoroutine = null;
		_selected = false;
	}
}
