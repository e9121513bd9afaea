/*
 * A fixed-size list of HighScore entries, best first. It persists like the stats: as prefixed
 * PlayerPrefs ints (a value and a time per slot) and as a JSON file. Loading tries the prefixed
 * file, then the unprefixed file when fallback is set, then the prefs. Whatever is read is written
 * back to the prefixed file. Only score and time survive loading; names and the self flag are not
 * restored.
 */
using UnityEngine;
using System;
using System.IO;
using static System.Math;
using static UnityEngine.Mathf;

[System.Serializable]
public class HighScores {

	public HighScore[] scores;

	private static string _ScoreValueKeyFormat = "scoreValue{0}";
	private static string _ScoreTimeKeyFormat = "scoreTime{0}";

	public HighScores(int max_scores) {
		scores = new HighScore[max_scores];
	}

	/// <summary>
	/// Inserts before the first entry the new score beats under HighScore.Compare, shifting lower
	/// entries down and dropping the last. Returns the slot, or -1 if it beats none. Scores 900,
	/// 500, 300 plus 600 give slot 1 and 900, 600, 500. Empty slots have score 0, so any positive
	/// score beats them.
	/// </summary>
	public int AddScore(HighScore score) {
		for (int s = 0; s < scores.Length; s++) {
			if (HighScore.Compare(score, scores[s]) == -1) {
				for (int n = scores.Length - 1; n > s; n--) {
					scores[n] = scores[n-1];
				}
				scores[s] = score;
				return s;
			}
		}
		return -1;
	}

	public void SavePrefs(String prefix) {
		// Writes Scoreboard.PageSize slots, so the array must have at least that many entries.
		for (int i = 0; i < Scoreboard.PageSize; i++) {
			Stats.SavePrefixedPref(prefix, String.Format(_ScoreValueKeyFormat, i), scores[i].score);
			Stats.SavePrefixedPref(prefix, String.Format(_ScoreTimeKeyFormat, i), scores[i].time);
		}
	}

	public void SaveFile(String prefix, String base_name) {
		string path = Stats.FormatFilePath(prefix, base_name);
		var json = JsonUtility.ToJson(this);
		File.WriteAllText(path, json);
	}

	public static HighScores LoadPrefs(string prefix, bool fallback) {
		// Entries not found in the prefs keep the values the Stats helper returns; names stay
		// null.
		HighScores data =new HighScores(Scoreboard.PageSize);
		for (int i = 0; i < Scoreboard.PageSize; i++) {
			data.scores[i].score = Stats.LoadPrefixedPref(prefix, String.Format(_ScoreValueKeyFormat, i), fallback);
			data.scores[i].time = Stats.LoadPrefixedPref(prefix, String.Format(_ScoreTimeKeyFormat, i), fallback);
		}
		return data;
	}

	public static HighScores LoadFile(String prefix, String base_name, bool fallback) {
		string path = Stats.FormatFilePath(prefix, base_name);
		if (File.Exists(path)) {
			Debug.Log("Loading scores file <" + path + ">");
			return LoadJSONFile(path) ?? LoadPrefs(prefix, fallback);
		} else {
			Debug.Log("Missing scores file <" + path + ">");
			if (fallback) {
				string other_path = Stats.FormatFilePath(null, base_name);
				if (File.Exists(other_path)) {
					Debug.Log(" -- Falling back to file <" + other_path + ">");
					HighScores file_scores = LoadJSONFile(other_path) ?? LoadPrefs(prefix, fallback);
					file_scores.SaveFile(prefix, base_name);
					return file_scores;
				}
			}
			Debug.Log(" -- Falling back to Unity prefs");
			HighScores scores = LoadPrefs(prefix, fallback);
			scores.SaveFile(prefix, base_name);
			return scores;
		}
	}

	// Null when the file can't be read or parsed: the callers fall back to the prefs.
	private static HighScores LoadJSONFile(string file_path) {
		// On success, returns exactly PageSize slots: a shorter file leaves the remaining slots
		// zero, and a longer one is cut off.
		HighScores data = new HighScores(Scoreboard.PageSize);
		try {
			var json = File.ReadAllText(file_path);
			HighScores source = JsonUtility.FromJson<HighScores>(json);
			for (int i = 0; i < Scoreboard.PageSize; i++) {
				if (i >= source.scores.Length) { break; }
				data.scores[i].score = source.scores[i].score;
				data.scores[i].time = source.scores[i].time;
			}
			return data;
		} catch (Exception) {
			return null;
		}
	}

}
