/*
 * Lets the player change and save game settings and shows the current account name. Each widget
 * handler writes one value into the shared Settings instance, saves it and, where needed, tells
 * World to reapply music, weather or theme. ApplySettings goes the other way and loads the saved
 * values into the widgets. Awake builds the theme list before Start hands it to the dropdown and
 * fills the widgets. UpdateOrientation lays out the panels for portrait or landscape.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : PageUI
{
	[Header("Components")]
	public World world;
	public MainMenuUI mainMenu;
	public RectTransform settingsLeft;
	public RectTransform settingsRight;
	public RectTransform settingsName;
	public RectTransform verticalSeparator;

	[Header("Sizing")]
	public Vector2[] leftPositions;
	public Vector2[] leftSizes;
	public Vector2[] rightPositions;
	public Vector2[] rightSizes;
	public Vector2[] namePositions;
	public Vector2[] nameSizes;
	public float rowHeight;
	public float mobileOffset;

	[Header("Colors")]
	public Color labelEnabled;
	public Color labelDisabled;

	[Header("Graphics")]
	public TMP_Dropdown theme;
	public TMP_Dropdown quality;
	public Toggle weather;
    public TextMeshProUGUI weatherLabel;
	public Toggle fullscreen;
	public GameObject fullscreenRow;

	[Header("Sound")]
	public TMP_Dropdown sound;
	public Toggle soundMusic;

	[Header("Player")]
	public TMP_InputField nameEdit;
	public TextMeshProUGUI nameText;
	public Image nameIcon;
	public Toggle shareScores;
	public Sprite[] platformIcons;

    private AudioSource _source;
	private Settings _settings;
    /// <summary>
    /// While true, every handler returns at once. This keeps widget values set from code from being
    /// saved back as if the player had changed them.
    /// </summary>
    private bool _settingsLoading;
	private List<TMP_Dropdown.OptionData> _themeOptions;

	public override bool SetPage(int page, bool navigation)
	{
		// The page sound plays only at the Full sound level.
		if (_settings.Sound == SoundLevel.Full)
			_source.Play();

		return true;
	}

	public override void UpdatePage(int amount, bool navigation) { }
	public override bool Navigate(Vector2 direction) { return false; }
	public override void Submit() { }
	public override void SecondaryAction() { }
	public override void TertiaryAction() { }
	public override bool RootNavigation() { return false; }
	
	
	/// <summary>
	/// Index 1 of each sizing array is the vertical layout and index 0 the horizontal one. On
	/// platforms other than desktop every panel is moved down by mobileOffset.
	/// </summary>
	public override bool UpdateOrientation(bool vertical)
	{
		Vector2 offset = Vector2.zero;
		if (!Platform.IsDesktopPlatform())
			offset.y = mobileOffset;
		
		verticalSeparator.gameObject.SetActive(!vertical);
		if (vertical)
		{
			settingsName.anchoredPosition = namePositions[1] + offset;
			settingsName.sizeDelta = nameSizes[1];
			settingsLeft.anchoredPosition = leftPositions[1] + offset;
			settingsLeft.sizeDelta = leftSizes[1];
			// In the vertical layout off desktop, the right panel moves a further rowHeight. For
			// example, with mobileOffset 40 and rowHeight 60, the name and left panels get y +40
			// and the right panel gets y +100.
			if (!Platform.IsDesktopPlatform())
				offset.y += rowHeight;
			settingsRight.anchoredPosition = rightPositions[1] + offset;
			settingsRight.sizeDelta = rightSizes[1];
			return true;
		}
		
		settingsName.anchoredPosition = namePositions[0] + offset;
		settingsName.sizeDelta = nameSizes[0];
		settingsLeft.anchoredPosition = leftPositions[0] + offset;
		settingsLeft.sizeDelta = leftSizes[0];
		settingsRight.anchoredPosition = rightPositions[0] + offset;
		settingsRight.sizeDelta = rightSizes[0];
		return true;
	}
	
	
	public void ToggleMusic()
	{
		if (_settingsLoading)
			return;
		_settings.SoundMusic = soundMusic.isOn;
		_settings.Save();
		world.music.Configure(false);
	}
	
	
	public void ToggleFullscreen()
	{
		if (_settingsLoading)
			return;
		_settings.FullScreen = fullscreen.isOn;
		_settings.Save();
    }
	
	
	public void ToggleWeather()
	{
		if (_settingsLoading)
			return;
		_settings.Weather = weather.isOn;
		_settings.Save();
		world.ConfigureWeather();
	}
	
	
	public void ToggleSharing()
	{
		if (_settingsLoading)
			return;
		_settings.ShareScores = shareScores.isOn;
		_settings.Save();
		// Turning sharing off also opens the main menu's Reset modal.
		if (!_settings.ShareScores)
			mainMenu.ShowModal(MainMenuUIModal.Reset);
	}
	
	
	public void MenuQuality()
	{
		if (_settingsLoading)
			return;
		_settings.RenderQuality = (QualityLevel)quality.value;
		_settings.Save();
		if (Platform.IsMobilePlatform())
		{
			// The flag is raised so that forcing weather off does not run ToggleWeather. That
			// keeps the saved Weather choice, which is put back once quality rises above Low.
			_settingsLoading = true;
			if (_settings.RenderQuality == QualityLevel.Low)
			{
				weather.isOn = false;
				weather.interactable = false;
                weatherLabel.color = labelDisabled;
            }
			else
			{
				weather.isOn = _settings.Weather;
				weather.interactable = true;
                weatherLabel.color = labelEnabled;
            }
			_settingsLoading = false;
		}
		// The saved theme is reapplied after every quality change.
		world.SetTheme(_settings.Theme);
    }
	
	
	public void MenuSound()
	{
		if (_settingsLoading)
			return;
		_settings.Sound = (SoundLevel)sound.value;
		_settings.Save();
	}
	
	
	/// <summary>
	/// The dropdown lists only enabled themes, so its index must skip disabled entries to find the
	/// World theme.
	/// </summary>
	public void MenuTheme()
	{
		if (_settingsLoading)
			return;
		// menu option index to world theme index offset
		int offset;

		if (theme.value < 0 || theme.value >= world.themes.Length)
			return;

		// For example, with themes [A on, B off, C on] and a value of 1: i=0 gives 0-0≠1; i=1
		// makes offset 1; i=2 gives 2-1=1 and the loop stops. The theme index is then 1+1=2, which
		// is C.
		offset = 0;
		for (int i = 0; i < world.themes.Length; i++)
		{
			if (!world.themes[i].enabled)
				offset++;
			else if (i - offset == theme.value)
				break;
		}

		_settings.Theme = world.themes[theme.value + offset].type;
		_settings.Save();
		world.SetTheme(_settings.Theme);
	}
	
	
    public void InputName()
    {
        if (_settingsLoading)
            return;
		Platform.SetDisplayName(nameEdit.text);
    }
	
	
	/// <summary>
	/// Copies the saved values into the widgets with the loading flag raised, so no handler saves
	/// or reacts.
	/// </summary>
	private void ApplySettings()
	{
		_settingsLoading = true;
		quality.value = (int)_settings.RenderQuality;
		sound.value = (int)_settings.Sound;
		// world index to menu dropdown option offset
		int offset = 0;
		// This is the reverse of MenuTheme's mapping. If the saved theme is not an enabled theme,
		// the dropdown keeps its current value.
		for (int i = 0; i < world.themes.Length; i++)
		{
			if (!world.themes[i].enabled)
				offset++;
			else if (world.themes[i].type == _settings.Theme)
			{
				theme.value = i - offset;
				break;
			}
		}
		fullscreen.isOn = _settings.FullScreen;
		soundMusic.isOn = _settings.SoundMusic;
		shareScores.isOn = _settings.ShareScores;
		// On mobile, Low quality keeps weather off and greys it out. On other platforms the toggle
		// only shows the saved value.
		if (Platform.IsMobilePlatform())
		{
			if (_settings.RenderQuality == QualityLevel.Low)
			{
				weather.isOn = false;
				weather.interactable = false;
                weatherLabel.color = labelDisabled;
            }
			else
			{
				weather.isOn = _settings.Weather;
				weather.interactable = true;
                weatherLabel.color = labelEnabled;
            }
		}
		else
			weather.isOn = _settings.Weather;
        
        Account account = Platform.CurrentAccount();
        
        // Editable accounts get a text field for the name. Other accounts show the name read-only,
        // next to a platform icon picked by the account type.
        if (account.Editable)
        {
			nameEdit.gameObject.SetActive(true);
            nameText.gameObject.SetActive(false);
            nameIcon.gameObject.SetActive(false);
            nameEdit.text = account.Name;
        }
        else
        {
			nameEdit.gameObject.SetActive(false);
            nameText.gameObject.SetActive(true);
            nameIcon.gameObject.SetActive(true);
            nameText.text = account.Name;
			nameIcon.sprite = platformIcons[(int)account.Type];
        }
        
		_settingsLoading = false;
	}
	

	/// <summary>
	/// Runs after Awake, so the theme list is already built when it is handed to the dropdown,
	/// before ApplySettings picks an index in it.
	/// </summary>
	private void Start()
	{
		theme.options = _themeOptions;
		ApplySettings();
    }
	

	private void Awake()
	{
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _settingsLoading = false;
        _themeOptions = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < world.themes.Length; i++)
		{
			if (world.themes[i].enabled)
			{
				var opt = new TMP_Dropdown.OptionData(world.themes[i].name);
				_themeOptions.Add(opt);
			}
		}
        // The fullscreen row is shown only on desktop.
        fullscreenRow.SetActive(Platform.IsDesktopPlatform());
	}
}
