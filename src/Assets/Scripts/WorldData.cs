/*
 * Snapshot of a run in progress: seed, lives, score, money, counters, elapsed time, mode, state,
 * time-stop effect, shop and talisman timers. It serializes itself through the project's
 * JSONWriter and JSONReader, writing each field under a fixed key with a default value and reading
 * the fields back with the same keys and defaults. ReadJSON stops at the first call that returns
 * false and reports failure; fields after that key keep their earlier values. ShouldWriteJSON
 * returns true unconditionally.
 */
using UnityEngine;
using System;
using IO = System.IO;
using static System.Math;
using static UnityEngine.Mathf;

public class WorldData : IJSONWriteable, IJSONReadable {

	public int seed = 0;
	public int lives = 0;
	public int score = 0;
	public int money = 0;
	public int bonus = 0;
	/// <summary>
	/// Unlike its neighbours, round has no initializer, so a new WorldData starts at round 0 while
	/// the JSON calls use 1 as its default.
	/// </summary>
	public int round;
	public int nuts = 0;
	public int hits = 0;
	public int parachuters = 0;
	public int bounces = 0;
	public float time = 0f;
	public GameModeType mode;

	public WorldState state;

	public TimeStopType timeStopType;
	public float timeStopRemaining = 0f;
	/// <summary>
	/// timeStopVelocity likewise starts at 0, while both JSON calls give it a default of 1.
	/// </summary>
	public float timeStopVelocity;
	public float timeStopDuration = 0f;
	public float timeStopTotal = 0f;

	public float shopRemaining = 0f;
	public int   shopRerollIndex = 0;
	public int   shopReroll = 0;
	public ShopType shopType;

	public float talismanRemaining = 0f;

	public bool ShouldWriteJSON() {
		return true;
	}

	/// <summary>
	/// Each key and default here is mirrored in ReadJSON. Changing one without the other makes
	/// saved runs read under a different key or with a different default.
	/// </summary>
	public void WriteJSON(JSONWriter writer) {
		writer.KeyValue("seed",            seed, 0);
        writer.KeyValue("lives",           lives, 0);
		writer.KeyValue("score",           score, 0);
		writer.KeyValue("money",           money, 0);
		writer.KeyValue("bonus",           bonus, 0);
		writer.KeyValue("round",           round, 1);
		writer.KeyValue("nuts",            nuts, 0);
		writer.KeyValue("hits",            hits, 0);
		writer.KeyValue("parachuters",     parachuters, 0);
		writer.KeyValue("bounces",         bounces, 0);
		writer.KeyValue("time",            time, 0f);
		// Enum fields take an enum default: Endless, Playing, None and Starter.
		writer.KeyValue("mode",            mode, GameModeType.Endless);
		writer.KeyValue("state",           state, WorldState.Playing);
		writer.KeyValue("timeStopType",    timeStopType, TimeStopType.None);
		writer.KeyValue("timeStopRemaining", timeStopRemaining, 0f);
		writer.KeyValue("timeStopVelocity",  timeStopVelocity, 1f);
		writer.KeyValue("timeStopDuration",  timeStopDuration, 0f);
		writer.KeyValue("timeStopTotal",     timeStopTotal, 0f);
        writer.KeyValue("shopRemaining",   shopRemaining, 0f);
        writer.KeyValue("shopRerollIndex", shopRerollIndex, 0);
		writer.KeyValue("shopReroll",      shopReroll, 0);
		writer.KeyValue("shopType",        shopType, ShopType.Starter);
		writer.KeyValue("talismanRemaining", talismanRemaining, 0f);
	}

	public bool ReadJSON(JSONReader reader) {
		// Every read is checked. The first failure aborts the whole read, and ReadJSON returns
		// false.
		if (!reader.KeyValue("seed",            out seed,            0,                       false)) { return false; }
		if (!reader.KeyValue("lives",           out lives,           0,                       false)) { return false; }
		if (!reader.KeyValue("score",           out score,           0,                       false)) { return false; }
		if (!reader.KeyValue("money",           out money,           0,                       false)) { return false; }
		if (!reader.KeyValue("bonus",           out bonus,           0,                       false)) { return false; }
		if (!reader.KeyValue("round",           out round,           1,                       false)) { return false; }
		if (!reader.KeyValue("nuts",            out nuts,            0,                       false)) { return false; }
		if (!reader.KeyValue("hits",            out hits,            0,                       false)) { return false; }
		if (!reader.KeyValue("parachuters",     out parachuters,     0,                       false)) { return false; }
		if (!reader.KeyValue("bounces",         out bounces,         0,                       false)) { return false; }
		if (!reader.KeyValue("time",            out time,            0f,                      false)) { return false; }
		// Enum reads use the same defaults as WriteJSON, so an absent or default entry round-trips
		// to the same value.
		if (!reader.KeyValue("mode",            out mode,            GameModeType.Endless,    false)) { return false; }
		if (!reader.KeyValue("state",           out state,           WorldState.Playing,      false)) { return false; }
		if (!reader.KeyValue("timeStopType",    out timeStopType,    TimeStopType.None,       false)) { return false; }
		if (!reader.KeyValue("timeStopRemaining", out timeStopRemaining, 0f,                  false)) { return false; }
		if (!reader.KeyValue("timeStopVelocity",  out timeStopVelocity,  1f,                  false)) { return false; }
		if (!reader.KeyValue("timeStopDuration",  out timeStopDuration,  0f,                  false)) { return false; }
		if (!reader.KeyValue("timeStopTotal",     out timeStopTotal,     0f,                  false)) { return false; }
		if (!reader.KeyValue("shopRemaining",   out shopRemaining,   0f,                      false)) { return false; }
		if (!reader.KeyValue("shopRerollIndex", out shopRerollIndex, 0,                       false)) { return false; }
		if (!reader.KeyValue("shopReroll",      out shopReroll,      0,                       false)) { return false; }
		if (!reader.KeyValue("shopType",        out shopType,        ShopType.Starter,        false)) { return false; }
		if (!reader.KeyValue("talismanRemaining", out talismanRemaining, 0f,                  false)) { return false; }
		// True only when all twenty-three keys were read successfully.
		return true;
	}

}
