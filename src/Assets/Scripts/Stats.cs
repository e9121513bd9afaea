using UnityEngine;
using System;
using System.Collections.Generic;
using static System.Math;
using static UnityEngine.Mathf;

public class Stats {

	private static string _StatsFileName = "stats.json";
	private static string _ScoresFileName = "scores.json";

	private static Stats _Instance = null;

	// Per game mode, keyed by the mode's name (which is also the file/pref prefix).
	private Dictionary<string, GameStats> _stats;
	private Dictionary<string, HighScores> _scores;

	public static Stats Instance {
		get {
			if (_Instance == null) {
				_Instance = new Stats();
			}
			return _Instance;
		}
	}

	private Stats() {
		_stats = new Dictionary<string, GameStats>();
		_scores = new Dictionary<string, HighScores>();
	}

	// Loads the stats and scores of a mode. With fallback, a mode without files of
	// its own starts from the unprefixed files/prefs of older versions.
	public void Load(String mode, bool fallback) {
		// Replaces any data already held for the mode.
		_stats[mode] = GameStats.LoadFile(mode, _StatsFileName, fallback);
		_scores[mode] = HighScores.LoadFile(mode, _ScoresFileName, fallback);
	}

	// Records a finished game, returns the rank of its score or -1 when off the table.
	public int AddGame(String mode, HighScore score, int nuts, int hits, int bounces, int seconds) {
		GameStats stats = StatsForMode(mode);
		HighScores scores = ScoresForMode(mode);

		stats.AddGame(nuts, hits, bounces, seconds);
		int rank = scores.AddScore(score);

		// Both files are written after every game.
		stats.SaveFile(mode, _StatsFileName);
		scores.SaveFile(mode, _ScoresFileName);
		return rank;
	}

	public bool IsBeginner() {
		// Only modes loaded so far are counted. With none loaded this returns true.
		foreach (GameStats stats in _stats.Values) {
			if (stats.games > 0) {
				return false;
			}
		}
		return true;
	}

	public HighScores ScoresForMode(String mode) {
		HighScores scores;
		// The first use of a mode loads it without the fallback.
		if (!_scores.TryGetValue(mode, out scores)) {
			Load(mode, false);
			scores = _scores[mode];
		}
		return scores;
	}

	public GameStats StatsForMode(String mode) {
		GameStats stats;
		if (!_stats.TryGetValue(mode, out stats)) {
			Load(mode, false);
			stats = _stats[mode];
		}
		return stats;
	}

	public static void SavePrefixedPref(String prefix, String key, int value) {
		// Prefix and key are joined with no separator, e.g. prefix "p" and key "k" give "pk".
		PlayerPrefs.SetInt(prefix + key, value);
	}

	public static int LoadPrefixedPref(String prefix, String key, bool fallback) {
		string prefixed_key = prefix + key;
		// The prefixed key wins. The unprefixed key is read only with fallback, and 0 stands for
		// absent.
		if (PlayerPrefs.HasKey(prefixed_key)) {
			return PlayerPrefs.GetInt(prefixed_key, 0);
		}
		if (fallback) {
			return PlayerPrefs.GetInt(key, 0);
		}
		return 0;
	}

	// A null prefix names the unprefixed file of older versions.
	public static string FormatFilePath(String prefix, String base_name) {
		if (prefix == null) {
			return Application.persistentDataPath + "/" + base_name;
		}
		// Unlike pref keys, files use an underscore: prefix "m" and "stats.json" give
		// "m_stats.json".
		return Application.persistentDataPath + "/" + prefix + "_" + base_name;
	}

}
