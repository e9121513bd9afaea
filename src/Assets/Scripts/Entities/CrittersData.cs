/*
 * Holds the serializable state of the critter spawner: one `CritterInstance` per slot plus one for
 * the bonus critter, along with the spawn timers and ramping ranges that `Critters` updates.
 * `CritterInstance` pairs a critter's data with its type, and Invalid marks an empty entry. Both
 * classes read their fields back in the order they were written.
 */
using UnityEngine;

public class CritterInstance : IJSONWriteable, IJSONReadable
{
    public CritterData data;
    public CritterType type;

    public CritterInstance()
    {
        data = new CritterData();
        type = CritterType.Invalid;
    }

    /// <summary>
    /// Empty entries report false here, which lets the writer tell them apart from live ones.
    /// </summary>
    public bool ShouldWriteJSON()
    {
        return type != CritterType.Invalid;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("data", data);
        writer.KeyValue("type", type, CritterType.Invalid);
    }

    public bool ReadJSON(JSONReader reader)
    {
        // The reads are chained with `&&`, so reading stops at the first key that fails, and that
        // failure is returned.
        return
            reader.KeyValue("data", data, false) &&
            reader.KeyValue("type", out type, CritterType.Invalid, false);
    }
}

public class CrittersData : IJSONWriteable, IJSONReadable
{
    public CritterInstance[] instances;
    public CritterInstance bonus;
    public Vector2 speedScale;
    public Vector2 spawnRate;
    public Vector2 bonusRate;
    public Vector2 fallPosition;
    public float spawnRemaining;
    public float bonusRemaining;
    public float fallProbability;

    public CrittersData()
    {
        bonus = new CritterInstance();
        // Every slot is preallocated, so `Critters` can index any slot's data without a null
        // check.
        instances = new CritterInstance[MaxCritters];
        for (var i = 0; i < MaxCritters; ++i)
            instances[i] = new CritterInstance();
    }

    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("instances", instances);
        writer.KeyValue("bonus", bonus);
        writer.KeyValue("speedScale", speedScale);
        writer.KeyValue("spawnRate", spawnRate);
        writer.KeyValue("bonusRate", bonusRate);
        writer.KeyValue("fallPosition", fallPosition);
        writer.KeyValue("spawnRemaining", spawnRemaining, 0f);
        writer.KeyValue("bonusRemaining", bonusRemaining, 0f);
        writer.KeyValue("fallProbability", fallProbability, 0f);
    }

    public bool ReadJSON(JSONReader reader)
    {
        // Any failed key makes the whole read fail, and the fields after it keep their current
        // values.
        return
            reader.KeyValue("instances", instances, false) &&
            reader.KeyValue("bonus", bonus, false) &&
            reader.KeyValue("speedScale", ref speedScale, false) &&
            reader.KeyValue("spawnRate",  ref spawnRate, false) &&
            reader.KeyValue("bonusRate", ref bonusRate, false) &&
            reader.KeyValue("fallPosition", ref fallPosition, false) &&
            reader.KeyValue("spawnRemaining", out spawnRemaining, 0f, false) &&
            reader.KeyValue("bonusRemaining", out bonusRemaining, 0f, false) &&
            reader.KeyValue("fallProbability", out fallProbability, 0f, false);
    }

    /// <summary>
    /// This is a mutable static, read when arrays are built. Objects created before a change keep
    /// the old length.
    /// </summary>
    public static int MaxCritters = 16;
}
