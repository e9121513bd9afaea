/*
 * Keeps one snapshot of a game in progress, made of its world, critters, slingshot, obstacles,
 * powerups and upgrades parts, and stores it as JSON in the persistent data folder. Root writes
 * the parts inside a hashing span and then appends the hash; reading recomputes the hash over the
 * same span and compares it. A missing or unreadable file, a parse failure, a hash mismatch or a
 * save flagged not valid each give a fresh instance whose valid is false.
 */
using UnityEngine;
using System;
using IO = System.IO;
using static System.Math;
using static UnityEngine.Mathf;

// Game in progress, written on pause/round end and read back on "Resume".
// Only valid when the file parses, its hash matches and it was saved valid.
public class SaveData {

	private static string _FileName = "save.json";
	private static string _HashKey = "nuts&critters";
	private static string _HashName = "hash";

	private static SaveData _Instance = null;

	public bool valid;
	public WorldData world;
	public CrittersData critters;
	public SlingshotData slingshot;
	public ObstaclesData obstacles;
	public PowerupsData powerups;
	public UpgradesData upgrades;

	/// <summary>
	/// Loaded on first access and cached, so later changes to the file are not read again during
	/// this run.
	/// </summary>
	public static SaveData Instance {
		get {
			if (_Instance == null) {
				_Instance = Load();
			}
			return _Instance;
		}
	}

	private SaveData() {
		valid = false;
		world = new WorldData();
		critters = new CrittersData();
		slingshot = new SlingshotData();
		obstacles = new ObstaclesData();
		powerups = new PowerupsData();
		upgrades = new UpgradesData();
	}

	/// <summary>
	/// Overwrites the whole file. A write failure is only logged, so the caller cannot tell that
	/// the save was lost.
	/// </summary>
	public void Save() {
		var writer = new JSONWriter();
		writer.Value(new Root(this));
		try {
			IO.File.WriteAllText(FilePath(), writer.ToString());
		} catch (Exception e) {
			Debug.LogWarning("Failed to write save file <" + FilePath() + ">: " + e.Message);
		}
	}

	private static string FilePath() {
		// Built at each call, so it follows whatever persistentDataPath holds at that moment.
		return Application.persistentDataPath + "/" + _FileName;
	}

	private static SaveData Load() {
		string path = FilePath();
		if (!IO.File.Exists(path)) {
			Debug.Log("Missing save file <" + path + ">");
			return new SaveData();
		}

		string json;
		try {
			json = IO.File.ReadAllText(path);
		} catch (Exception e) {
			Debug.LogWarning("Failed to read save file <" + path + ">: " + e.Message);
			return new SaveData();
		}

		var data = new SaveData();
		var root = new Root(data);
		var reader = new JSONReader(json);
		// Either the JSON does not read into Root, or the stored hash differs from the recomputed
		// one.
		if (!reader.Value(root) || !root.hashMatches) {
			Debug.LogWarning("Invalid save file <" + path + ">, discarding it.");
			return new SaveData();
		}

		// A save written after its game had ended holds nothing to resume.
		if (!data.valid) {
			Debug.Log("Save file <" + path + "> holds no game in progress.");
			return new SaveData();
		}

		Debug.Log("Loaded save file <" + path + ">");
		return data;
	}

	// Top level JSON object: the valid flag and every part of the save in a
	// fixed order, followed by the hash of all their values.
	private class Root : IJSONWriteable, IJSONReadable {

		private SaveData _data;
		public bool hashMatches;

		public Root(SaveData data) {
			_data = data;
			hashMatches = false;
		}

		public bool ShouldWriteJSON() {
			return true;
		}

		/// <summary>
		/// The reader expects these keys in this order and hashes the same values, so a new part
		/// must go in the same place on both sides. The hash is written after EndHashing, so it is
		/// not part of its own input.
		/// </summary>
		public void WriteJSON(JSONWriter writer) {
			writer.StartHashing();
			writer.KeyValue("valid", _data.valid);
			writer.KeyValue("world", _data.world);
			writer.KeyValue("critters", _data.critters);
			writer.KeyValue("slingshot", _data.slingshot);
			writer.KeyValue("obstacles", _data.obstacles);
			writer.KeyValue("powerups", _data.powerups);
			writer.KeyValue("upgrades", _data.upgrades);
			string hash = writer.EndHashing(_HashKey);
			writer.KeyValue(_HashName, hash);
		}

		public bool ReadJSON(JSONReader reader) {
			reader.StartHashing();
			// Any part that fails to read aborts the whole read, and Load then falls back to an
			// empty save.
			if (!reader.KeyValue("valid", out _data.valid, false, true)) { return false; }
			if (!reader.KeyValue("world", _data.world, true)) { return false; }
			if (!reader.KeyValue("critters", _data.critters, true)) { return false; }
			if (!reader.KeyValue("slingshot", _data.slingshot, true)) { return false; }
			if (!reader.KeyValue("obstacles", _data.obstacles, true)) { return false; }
			if (!reader.KeyValue("powerups", _data.powerups, true)) { return false; }
			if (!reader.KeyValue("upgrades", _data.upgrades, true)) { return false; }
			string expected = reader.EndHashing(_HashKey);

			string hash;
			if (!reader.KeyValue(_HashName, out hash, "", true)) { return false; }
			// A mismatch still returns true; Load checks hashMatches on its own and discards the
			// data.
			hashMatches = (hash == expected);
			return true;
		}

	}

}
