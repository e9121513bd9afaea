/*
 * Player settings (theme, sound level, music, weather, tutorial and score-sharing flags) in a
 * serializable struct kept in two places: PlayerPrefs, one int per field, and a JSON file under
 * the persistent data path. LoadFile prefers the file. When the file is absent, it reads the prefs
 * and writes them out as the file. When reading or parsing the file throws, it returns hard-coded
 * defaults that match those of LoadPrefs.
 */
using UnityEngine;
using System;
using System.IO;
using static System.Math;
using static UnityEngine.Mathf;

[System.Serializable]
public struct GameSettings {

	private static string _WeatherKey = "weather";
	private static string _ThemeKey = "theme";
	private static string _ShareScoresKey = "shareScores";
	private static string _ShareScoresConsentKey = "shareScoresConsent";
	private static string _SoundLevelKey = "soundLevel";
	private static string _SoundMusicKey = "soundMusic";
	private static string _TutorialKey = "tutorial";

	public ThemeType theme;
	public SoundLevel soundLevel;
	public bool music;
	public bool weather;
	public bool tutorial;
	public bool share;
	public bool shareConsent;

	public void SavePrefs() {
		// Booleans are stored as 1 or 0 and enums as their int value. PlayerPrefs.Save is not
		// called here.
		PlayerPrefs.SetInt(_WeatherKey, weather ? 1 : 0);
		PlayerPrefs.SetInt(_ThemeKey, (int)theme);
		PlayerPrefs.SetInt(_SoundMusicKey, music ? 1 : 0);
		PlayerPrefs.SetInt(_SoundLevelKey, (int)soundLevel);
		PlayerPrefs.SetInt(_TutorialKey, tutorial ? 1 : 0);
		PlayerPrefs.SetInt(_ShareScoresKey, share ? 1 : 0);
		PlayerPrefs.SetInt(_ShareScoresConsentKey, shareConsent ? 1 : 0);
	}

	public void SaveFile(string file_name) {
		string path = Application.persistentDataPath + "/" + file_name;
		// JsonUtility writes only the public instance fields; the static key strings are not
		// included.
		var json = JsonUtility.ToJson(this);
		File.WriteAllText(path, json);
	}

	public static GameSettings LoadPrefs() {
		GameSettings settings = new GameSettings();
		// Any positive stored int reads as true. The second argument is used when a key is absent.
		settings.weather = PlayerPrefs.GetInt(_WeatherKey, 1) > 0;
		settings.theme = (ThemeType)PlayerPrefs.GetInt(_ThemeKey, (int)ThemeType.Park);
		settings.music = PlayerPrefs.GetInt(_SoundMusicKey, 1) > 0;
		settings.soundLevel = (SoundLevel)PlayerPrefs.GetInt(_SoundLevelKey, (int)SoundLevel.Full);
		settings.tutorial = PlayerPrefs.GetInt(_TutorialKey, 0) > 0;
		settings.share = PlayerPrefs.GetInt(_ShareScoresKey, 0) > 0;
		settings.shareConsent = PlayerPrefs.GetInt(_ShareScoresConsentKey, 0) > 0;
		return settings;
	}

	public static GameSettings LoadFile(string file_name) {
		string path = Application.persistentDataPath + "/" + file_name;
		if (File.Exists(path)) {
			Debug.Log("Loading settings file <" + path + ">");
			try {
				var json = File.ReadAllText(path);
				return JsonUtility.FromJson<GameSettings>(json);
			} catch (Exception) {
				GameSettings defaults = new GameSettings();
				defaults.theme = ThemeType.Park;
				defaults.soundLevel = SoundLevel.Full;
				defaults.music = true;
				defaults.weather = true;
				defaults.tutorial = false;
				defaults.share = false;
				defaults.shareConsent = false;
				return defaults;
			}
		} else {
			Debug.Log("Missing settings file <" + path + ">, loading from Unity prefs instead.");
			GameSettings settings = LoadPrefs();
			// Writes the settings taken from the prefs, so later loads go through the file branch.
			settings.SaveFile(file_name);
			return settings;
		}
	}

}
