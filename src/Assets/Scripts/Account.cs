/*
 * Holds the player's identity: a base ID, a platform-prefixed ID, a display name and flags for
 * whether the name exists, can be edited and is authenticated. A Local account is built at
 * construction from the analytics user id and a name kept in PlayerPrefs. Any other type starts
 * empty and is filled later by SetSteamUser or SetSocialUser, which choose the ID prefix. Only
 * accounts constructed as Local can change their name through SetName, which saves it at once.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

using System;
using static System.Math;

public class Account {

	private static string _NameKey = "localName";
	private static string _DefaultName = "Anonymous";
	private static int _MaxNameLength = 30;

	private string _baseID;
	private string _id;
	private string _name;
	private AccountType _type;
	private bool _hasName;
	private bool _canEdit;
	private bool _authenticated;
	private bool _underage;

	public string BaseID { get { return _baseID; } }
	public string ID { get { return _id; } }
	public string Name { get { return _name; } }
	public AccountType Type { get { return _type; } }
	public bool Editable { get { return _canEdit; } }
	public bool HasName { get { return _hasName; } }
	public bool Authenticated { get { return _authenticated; } }

	public Account(AccountType type) {
		_type = type;
		if (_type == AccountType.Local) {
			_baseID = AnalyticsSessionInfo.userId;
			_id = "lcl." + AnalyticsSessionInfo.userId;
			_canEdit = true;
		    _authenticated = true;
			_underage = false;
			_hasName = PlayerPrefs.HasKey(_NameKey);
			string name = PlayerPrefs.GetString(_NameKey, _DefaultName);
			// Caps the loaded name at 30 characters; a 45-character stored name keeps its first
			// 30. _hasName stays false when the key is absent, even though the default name is
			// shown.
			_name = name.Substring(0, Min(_MaxNameLength, name.Length));
		} else {
			_baseID = "";
			_id = "";
			_name = "";
			_hasName = false;
			_canEdit = false;
			_authenticated = false;
			_underage = false;
		}
	}

	public void SetSteamUser(bool authenticated, string name, string base_id) {
		_authenticated = authenticated;
		if (authenticated) {
			_hasName = true;
			_canEdit = false;
			_underage = false;
			_name = name;
			_baseID = base_id;
			_id = "stm." + _baseID;
		} else {
			_hasName = false;
			_canEdit = false;
			_underage = false;
			_name = "";
			_baseID = "";
			_id = "";
		}

	}

	/// <summary>
	/// When the user is not authenticated, only _authenticated changes and the earlier name and IDs
	/// remain as they were.
	/// </summary>
	public void SetSocialUser(ILocalUser user) {
		_authenticated = user.authenticated;
		if (_authenticated) {
			_hasName = true;
			_canEdit = false;
			_underage = user.underage;
			_name = user.userName;
			_baseID = user.id;
			if (_type == AccountType.PlayStore) {
				_id = "and." + user.id;
			} else if (_type == AccountType.GameCenter) {
				_id = "ios." + user.id;
			} else {
				_id = "und." + user.id;
			}
		}
	}

	public string SetName(string name) {
		// A non-editable account gets its current name back unchanged, so callers can always
		// display the return value.
		if (!_canEdit) {
			return _name;
		}
		// An empty name becomes the default. The 30-character cap is not applied here, so a longer
		// name is stored whole and cut only on the next load.
		if (name.Length == 0) {
			name = _DefaultName;
		}
		_name = name;
		_hasName = true;
		PlayerPrefs.SetString(_NameKey, _name);
		PlayerPrefs.Save();
		return _name;
	}

}
