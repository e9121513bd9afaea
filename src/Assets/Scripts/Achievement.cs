/*
 * Tracks one achievement's progress as a count of increments out of a fixed total, with a matching
 * percentage and the Unix-seconds time of the last change. A definition supplies the title, images
 * and per-platform IDs. Progress is then loaded from PlayerPrefs (LoadLocal), from a social
 * platform's IAchievement (LoadSocial), or cleared (LoadSteam). SetCompleted, IncrementProgress
 * and Reset write changes back according to the account type: for Local accounts, to PlayerPrefs
 * keys built from the local ID; for GameCenter or PlayStore, through Social.ReportProgress with
 * the iOS or Android ID.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using System;
using static System.Math;

public class Achievement {

	private static string _ProgressKeyFmt = "localAProgress{0}";
	private static string _UpdateKeyFmt = "localAUpdate{0}";

	private AchievementType _type;
	private string _title;
	private string _description;
	private int _increments;
	private Sprite _imageComplete;
	private Sprite _imageIncomplete;
	private Color _color;

	private string _localID;
	private string _androidID;
	private string _iosID;
	private string _steamID;
	private string _steamStatID;

	private double _percent;
	private int _progress;
	private int _time;

	public AchievementType Type { get { return _type; } }
	public double PercentCompleted { get { return _percent; } }
	/// <summary>
	/// Completion means the count has reached the total; the percent is kept alongside for display
	/// and reporting.
	/// </summary>
	public bool IsCompleted { get { return _progress >= _increments; } }
	public int Time { get { return _time; } }
	public string Title { get { return _title; } }
	public string Description { get { return _description; } }
	public Sprite Image { get { 
		if (IsCompleted) {
			return _imageComplete;
		} else {
			return _imageIncomplete; 
		}
	} }
	public Sprite ImageCompleted { get { return _imageComplete; } }

	/// <summary>
	/// Sort order puts incomplete achievements before completed ones. Completed ones sort newest
	/// first. Incomplete ones sort by higher percent first, then by local ID. For two incomplete
	/// achievements at 40% and 75%, the 75% one returns -1 and comes first.
	/// </summary>
	public static int Compare(Achievement a, Achievement b) {
		if (a.IsCompleted && !b.IsCompleted) {
			return 1;
		} else if (!a.IsCompleted && b.IsCompleted) {
			return -1;
		} else if (a.IsCompleted && b.IsCompleted) {
			return b._time.CompareTo(a._time);
		} else {
			if (a.PercentCompleted > b.PercentCompleted) {
				return -1;
			} else if (a.PercentCompleted < b.PercentCompleted) {
				return 1;
			} else {
				return string.Compare(a._localID, b._localID);
			}
		}
	}

	public Achievement(AchievementType type, string id, AchievementDefinition definition) {
		_type = type;
		_title = definition.title;
		_description = definition.description;
		_imageComplete = definition.imageComplete;
		_imageIncomplete = definition.imageIncomplete;
		_color = definition.color;
		_localID = id;
		_androidID = definition.android;
		_iosID = definition.ios;
		_steamID = definition.steam;
        _steamStatID = definition.steamStat;
		_increments = definition.increments;
		_progress = 0;
		_percent = 0;
        _time = 0;
	}

	/// <summary>
	/// A match on any of the four IDs counts, so a lookup works with whichever platform ID the
	/// caller holds.
	/// </summary>
	public bool MatchesID(string id) {
		if (
		_localID == id ||
		_androidID == id ||
		_iosID == id ||
		_steamID == id
		) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// With report false, only memory is cleared. Steam accounts are never reported from here.
	/// </summary>
	public void Reset(AccountType type, bool report) {
        _progress = 0;
        _percent = 0;
		if (!report) { return; }
		if (type == AccountType.Local) {
			SaveLocal();
		} else if (type == AccountType.GameCenter) {
			Social.ReportProgress(_iosID, _percent, OnAchievementSaved);
		} else if (type == AccountType.PlayStore) {
			Social.ReportProgress(_androidID, _percent, OnAchievementSaved);
		}
	}

	public void LoadSocial(IAchievement achievement) {
        // Progress already at the total is not overwritten, so a completed achievement is not
        // lowered by the platform value. The timestamp is still taken from the platform.
        if (_progress != _increments) {
			if (achievement.percentCompleted >= 100) {
				_percent = 100;
                _progress = _increments;
			} else if (achievement.percentCompleted <= 0) {
				_percent = 0;
				_progress = 0;
			} else {
				_percent = achievement.percentCompleted;
				// Converts the platform percentage back to increments, truncating: 37.5% of 10
				// gives 3.75, stored as 3.
				_progress = (int)(_percent * _increments * 0.01);
			}
        }
		DateTime time = achievement.lastReportedDate.ToUniversalTime();
		_time = (int)new DateTimeOffset(time).ToUnixTimeSeconds();
        Debug.Log("Loaded social achievement <" + achievement.id + ", " + _localID + "> with progress = <" + _percent.ToString() + ">");
    }

	public void LoadLocal() {
		_progress = PlayerPrefs.GetInt(string.Format(_ProgressKeyFmt, _localID), 0);
		if (_progress < 0) {
			_progress = 0;
		}
		// Clamps the stored count into the range 0 to the total, then recomputes the percent; 3 of
		// 8 gives 37.5.
		if (_progress > _increments) {
			_progress = _increments;
		}
		_percent = (_progress / (double)_increments) * 100.0;
		_time = PlayerPrefs.GetInt(string.Format(_UpdateKeyFmt, _localID), 0);
		Debug.Log("Loaded local achievement <" + _localID + "> with progress = <" + _percent.ToString() + ">");

	}

	/// <summary>
	/// The stats are ignored and the achievement is left at zero.
	/// </summary>
	public void LoadSteam(SteamStat[] stats) {
		_progress = 0;
		_percent = 0;
		_time = 0;
		Debug.LogWarning("Loading Steam achievement <" + _steamID + " without steam");
	}

	public bool SetCompleted(AccountType type, bool flush) {
        // Already-complete achievements return false, so neither the timestamp nor the report is
        // repeated.
        if (_progress == _increments) {
            return false;
        }
        _progress = _increments;
        _percent = 100.0;
        _time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (type == AccountType.Local) {
            SaveLocal();
        } else if (type == AccountType.GameCenter) {
            Social.ReportProgress(_iosID, _percent, OnAchievementSaved);
        } else if (type == AccountType.PlayStore) {
            Social.ReportProgress(_androidID, _percent, OnAchievementSaved);
        } else if (type == AccountType.Steam) {
			Debug.LogWarning("Setting Steam achievement <" + _steamID + " without steam");
		}
        return true;
    }

	public bool IncrementProgress(AccountType type, int increment, bool report) {
		// Same early return as SetCompleted. The increment may be negative, and the result is
		// clamped: 8 of 10 plus 5 gives 10, which is 100%.
		if (_progress == _increments) {
			return false;
		}
		_progress += increment;
		if (_progress < 0) {
			_progress = 0;
		}
		if (_progress > _increments) {
			_progress = _increments;
		}
		_time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		_percent = (_progress / (double)_increments) * 100.0;
		if (report) {
			if (type == AccountType.Local) {
				SaveLocal();
			} else if (type == AccountType.GameCenter) {
				Social.ReportProgress(_iosID, _percent, OnAchievementSaved);
			} else if (type == AccountType.PlayStore) {
				// PlayStore accounts only get a warning here; their progress is not reported.
				Debug.LogWarning("Invalid account type -- non-Android device");
			}
		}
        return true;
	}

	/// <summary>
	/// Both keys carry the local ID, so an ID of 7 gives localAProgress7 and localAUpdate7.
	/// </summary>
	private void SaveLocal() {
		PlayerPrefs.SetInt(string.Format(_UpdateKeyFmt, _localID), _time);
		PlayerPrefs.SetInt(string.Format(_ProgressKeyFmt, _localID), _progress);
		PlayerPrefs.Save();
		Debug.Log("Saved local achievement <" + _localID + "> with progress = <" + _percent.ToString() + ">");
	}

    /// <summary>
    /// Callback for Social.ReportProgress. It logs the fields as they are when the callback runs.
    /// </summary>
    private void OnAchievementSaved(bool success) {
		Debug.Log("Reported social achievement <" + _localID + "> with progress = <" + _percent.ToString() + "> and result = <" + success.ToString() + ">");
	}

}
