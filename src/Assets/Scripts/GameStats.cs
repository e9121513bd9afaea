/*
 * Cumulative play statistics (games played, longest duration, nuts, hits and best bounce count)
 * stored under a caller-given prefix. They persist as prefixed PlayerPrefs ints and as a JSON
 * file, with keys and paths built by the Stats helpers. LoadFile tries the prefixed file first. If
 * that file is missing and fallback is set, it tries the unprefixed file, then the prefs. Whatever
 * it reads is written to the prefixed path, so later loads find it there. A file that can't be
 * read falls back to the prefs.
 */
using UnityEngine;
using System;
using System.IO;
using static System.Math;
using static UnityEngine.Mathf;

[System.Serializable]
public class GameStats {

	private static string _StatGamesValueKey = "statGames";
	private static string _StatLongestValueKey = "statLongest";
	private static string _StatNutsValueKey = "statNuts";
	private static string _StatHitsValueKey = "statHits";
	private static string _StatBouncesValueKey = "statBounces";

	public int games = 0;
	public int longest = 0;
	public int nuts = 0;
	public int hits = 0;
	public int bounces = 0;

	/// <summary>
	/// Nuts, hits and games are summed, while longest and bounces keep their maximum over games. A
	/// bounce record of 12 followed by a game of 7 stays at 12.
	/// </summary>
	public void AddGame(int game_nuts, int game_hits, int game_bounces, int game_duration) {
		games += 1;
		nuts += game_nuts;
		hits += game_hits;
		longest = Mathf.Max(longest, game_duration);
		bounces = Mathf.Max(bounces, game_bounces);
	}

	public void SavePrefs(String prefix) {
		Stats.SavePrefixedPref(prefix, _StatGamesValueKey, games);
		Stats.SavePrefixedPref(prefix, _StatLongestValueKey, longest);
		Stats.SavePrefixedPref(prefix, _StatNutsValueKey, nuts);
		Stats.SavePrefixedPref(prefix, _StatHitsValueKey, hits);
		Stats.SavePrefixedPref(prefix, _StatBouncesValueKey, bounces);
	}

	public void SaveFile(String prefix, String base_name) {
		string path = Stats.FormatFilePath(prefix, base_name);
		var json = JsonUtility.ToJson(this);
		File.WriteAllText(path, json);
	}

	/// <summary>
	/// Each field is read separately with the same prefix and fallback flag.
	/// </summary>
	public static GameStats LoadPrefs(String prefix, bool fallback) {
		GameStats stats = new GameStats();
		stats.games = Stats.LoadPrefixedPref(prefix, _StatGamesValueKey, fallback);
		stats.longest = Stats.LoadPrefixedPref(prefix, _StatLongestValueKey, fallback);
		stats.nuts = Stats.LoadPrefixedPref(prefix, _StatNutsValueKey, fallback);
		stats.hits = Stats.LoadPrefixedPref(prefix, _StatHitsValueKey, fallback);
		stats.bounces = Stats.LoadPrefixedPref(prefix, _StatBouncesValueKey, fallback);
		return stats;
	}

	public static GameStats LoadFile(String prefix, String base_name, bool fallback) {
		string path = Stats.FormatFilePath(prefix, base_name);
		if (File.Exists(path)) {
			Debug.Log("Loading stats file <" + path + ">");
			// A parse failure here falls back to the prefs but leaves the bad file in place.
			return LoadJSONFile(path) ?? LoadPrefs(prefix, fallback);
		} else {
			Debug.Log("Missing stats file <" + path + ">");
			if (fallback) {
				string other_path = Stats.FormatFilePath(null, base_name);
				if (File.Exists(other_path)) {
					Debug.Log(" -- Falling back to file <" + other_path + ">");
					// Because LoadPrefs always returns an object, file_stats is never null when
					// SaveFile is called.
					GameStats file_stats = LoadJSONFile(other_path) ?? LoadPrefs(prefix, fallback);
					file_stats.SaveFile(prefix, base_name);
					return file_stats;
				}
			}
			Debug.Log(" -- Falling back to Unity prefs");
			// The stats read from the prefs are also written to the prefixed file.
			GameStats stats = LoadPrefs(prefix, fallback);
			stats.SaveFile(prefix, base_name);
			return stats;
		}
	}

	// Null when the file can't be read or parsed: the callers fall back to the prefs.
	private static GameStats LoadJSONFile(string file_path) {
		try {
			var json = File.ReadAllText(file_path);
			return JsonUtility.FromJson<GameStats>(json);
		} catch (Exception) {
			return null;
		}
	}

}
