/*
 * Holds the player's settings in a singleton that is created and loaded once. The game-related
 * values sit in a GameSettings value, kept in a file or in PlayerPrefs as Platform.StorageFile
 * decides. Render quality, full screen and the info flag live in PlayerPrefs only. Setters change
 * memory alone, apart from FullScreen, which also applies itself, and nothing is stored until
 * Save.
 */
using UnityEngine;
using System;
using static System.Math;
using static UnityEngine.Mathf;

public class Settings {

	private static string _FileName = "settings.json";
	private static string _RenderQualityKey = "renderQuality";
	private static string _FullScreenKey = "fullScreen";
	private static string _ShowInfoKey = "showInfo";

	private static Settings _Instance = null;

	// Sound, music, theme, weather, tutorial and sharing live in the GameSettings
	// struct (file or Unity prefs), the rest is kept in Unity prefs only.
	private GameSettings _settings;
	private QualityLevel _renderQuality;
	private bool _fullScreen;
	private bool _showInfo;

	public static Settings Instance {
		get {
			if (_Instance == null) {
				_Instance = new Settings();
				_Instance.Load();
			}
			return _Instance;
		}
	}

	public SoundLevel Sound {
		get { return _settings.soundLevel; }
		set { _settings.soundLevel = value; }
	}

	public bool SoundMusic {
		get { return _settings.music; }
		set { _settings.music = value; }
	}

	public bool Weather {
		get { return _settings.weather; }
		set { _settings.weather = value; }
	}

	public ThemeType Theme {
		get { return _settings.theme; }
		set { _settings.theme = value; }
	}

	public QualityLevel RenderQuality {
		get { return _renderQuality; }
		set { _renderQuality = value; }
	}

	public bool FullScreen {
		get { return _fullScreen; }
		set {
			_fullScreen = value;
			// Applied to the screen at once, but stored only on the next Save.
			Platform.SetFullScreen(value);
		}
	}

	public bool ShareScores {
		get { return _settings.share; }
		set { _settings.share = value; }
	}

	public bool ShareScoresConsent {
		get { return _settings.shareConsent; }
		set { _settings.shareConsent = value; }
	}

	public bool TutorialSeen {
		get { return _settings.tutorial; }
		set { _settings.tutorial = value; }
	}

	// True on a clean install until the info modal has been dismissed.
	public bool ShowInfo { get { return _showInfo; } }

	/// <summary>
	/// Writes its pref at once, without waiting for Save.
	/// </summary>
	public void ClearInfo() {
		_showInfo = false;
		PlayerPrefs.SetInt(_ShowInfoKey, 0);
		PlayerPrefs.Save();
	}

	public void Save() {
		if (Platform.StorageFile) {
			_settings.SaveFile(_FileName);
		} else {
			_settings.SavePrefs();
		}
		PlayerPrefs.SetInt(_RenderQualityKey, (int)_renderQuality);
		PlayerPrefs.SetInt(_FullScreenKey, _fullScreen ? 1 : 0);
		PlayerPrefs.Save();
	}

	private void Load() {
		if (Platform.StorageFile) {
			_settings = GameSettings.LoadFile(_FileName);
		} else {
			_settings = GameSettings.LoadPrefs();
		}

		if (PlayerPrefs.HasKey(_RenderQualityKey)) {
			int quality = PlayerPrefs.GetInt(_RenderQualityKey, (int)QualityLevel.High);
			// A stored value outside the enum's range is clamped; for example, a value above High
			// reads as High.
			quality = Mathf.Clamp(quality, (int)QualityLevel.Low, (int)QualityLevel.High);
			_renderQuality = (QualityLevel)quality;
		} else {
			// With no stored key, the platform chooses the starting quality.
			_renderQuality = Platform.DefaultQuality();
		}

		// With no stored key, this follows the current screen mode.
		_fullScreen = PlayerPrefs.GetInt(_FullScreenKey, Screen.fullScreen ? 1 : 0) > 0;
		// A missing key counts as 1, so the info modal shows until ClearInfo stores 0.
		_showInfo = PlayerPrefs.GetInt(_ShowInfoKey, 1) > 0;
	}

}
