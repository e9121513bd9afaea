/*
 * Save-data model for pickups: a fixed array of MaxPowerups slots, each holding a pickup's own
 * data and its type, plus the spawn window and the two countdown timers. Both classes read and
 * write through the project's JSON interfaces, and a slot whose type is Invalid counts as empty.
 */
using UnityEngine;

// ========================================

public class PowerupInstance : IJSONWriteable, IJSONReadable
{
    public PowerupData data;
    public PowerupType type;

    // ----------------------------------------
    public PowerupInstance()
    {
        data = new PowerupData();
        type = PowerupType.Invalid;
    }

    public bool ShouldWriteJSON()
    {
        // Reports empty slots as not needing to be written.
        return type != PowerupType.Invalid;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("data", data);
        writer.KeyValue("type", type, PowerupType.Invalid);
    }

    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("data", data)) { return false; }
        // A missing type reads as Invalid, which leaves the slot empty.
        if (!reader.KeyValue("type", out type, PowerupType.Invalid)) { return false; }
        return true;
    }
}

public class PowerupsData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Sizes the slot arrays in this class and in Powerups.
    /// </summary>
    public static int MaxPowerups = 4;

    // ----------------------------------------
    public PowerupInstance[] instances;
    public Vector2 spawnRate;
    public float powerupRemaining;
    public float goldRemaining;

    // ----------------------------------------
    public PowerupsData()
    {
        // Every slot is allocated up front, so reading and Powerups can index any slot directly.
        instances = new PowerupInstance[MaxPowerups];
        for (int i = 0; i < MaxPowerups; i++)
        {
            instances[i] = new PowerupInstance();
        }
    }

    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("instances", instances);
        writer.KeyValue("spawnRate", spawnRate);
        writer.KeyValue("powerupRemaining", powerupRemaining, 0.0f);
        writer.KeyValue("goldRemaining", goldRemaining, 0.0f);
    }

    public bool ReadJSON(JSONReader reader)
    {
        // Reading stops at the first key that fails and returns false, and any later fields keep
        // their previous values.
        if (!reader.KeyValue("instances", instances)) { return false; }
        if (!reader.KeyValue("spawnRate", ref spawnRate)) { return false; }
        if (!reader.KeyValue("powerupRemaining", out powerupRemaining, 0.0f)) { return false; }
        if (!reader.KeyValue("goldRemaining", out goldRemaining, 0.0f)) { return false; }
        return true;
    }
}
