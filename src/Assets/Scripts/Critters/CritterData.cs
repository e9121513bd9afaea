/*
 * Holds the state of one critter as plain fields (movement, parachute, jump, floating score,
 * outfit and slow-down values) and converts it to and from JSON. WriteJSON emits every field under
 * a fixed key, and ReadJSON reads the same keys back in the same order with the same defaults. The
 * two methods must stay in step, so adding, renaming or re-defaulting a field means editing both
 * lists the same way.
 */
using UnityEngine;

public class CritterData : IJSONWriteable, IJSONReadable
{
    public CritterState state;

    public Vector3 position;

    public float angle;

    public float baseSpeed;

    public float baseSpeedScale;

    public float bounceSpeed;

    public float fallSpeed;

    public int points;

    public Vector3 parachutePosition;

    public float parachuteAngle;

    /// <summary>
    /// Paired with the default -1 in both WriteJSON and ReadJSON, unlike the float fields and
    /// points, which default to 0.
    /// </summary>
    public int parachuteMesh;

    public bool parachuteDir;

    public float jumpSpeed;

    public float jumpRemaining;

    public Color scoreColor;

    public Vector2 scorePosition;

    public float scoreDuration;

    /// <summary>
    /// The three outfit indices share the default -1 in both serialization methods, the same as
    /// parachuteMesh.
    /// </summary>
    public int outfitScarf;

    public int outfitHat;

    public int outfitBoot;

    public bool blocked;

    public bool slowed;
    
    public float slowedDuration;

    /// <summary>
    /// Always returns true, so this object never asks to be left out when written.
    /// </summary>
    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        // The third argument is the default for each scalar key, and CritterState.Dying here
        // matches the default in ReadJSON. Vector and color keys such as position are written
        // without a default.
        writer.KeyValue("state", this.state, CritterState.Dying);
        writer.KeyValue("position", this.position);
        writer.KeyValue("angle", this.angle, 0.0f);
        writer.KeyValue("baseSpeed", this.baseSpeed, 0.0f);
        writer.KeyValue("baseSpeedScale", this.baseSpeedScale, 0.0f);
        writer.KeyValue("bounceSpeed", this.bounceSpeed, 0.0f);
        writer.KeyValue("fallSpeed", this.fallSpeed, 0.0f);
        writer.KeyValue("points", this.points, 0);
        writer.KeyValue("parachutePosition", this.parachutePosition);
        writer.KeyValue("parachuteAngle", this.parachuteAngle, 0.0f);
        writer.KeyValue("parachuteMesh", this.parachuteMesh, -1);
        writer.KeyValue("parachuteDir", this.parachuteDir, false);
        writer.KeyValue("jumpSpeed", this.jumpSpeed, 0.0f);
        writer.KeyValue("jumpRemaining", this.jumpRemaining, 0.0f);
        writer.KeyValue("scoreColor", this.scoreColor);
        writer.KeyValue("scorePosition", this.scorePosition);
        writer.KeyValue("scoreDuration", this.scoreDuration, 0.0f);
        writer.KeyValue("outfitScarf", this.outfitScarf, -1);
        writer.KeyValue("outfitHat", this.outfitHat, -1);
        writer.KeyValue("outfitBoot", this.outfitBoot, -1);
        writer.KeyValue("blocked", this.blocked, false);
        writer.KeyValue("slowed", this.slowed, false);
        writer.KeyValue("slowedDuration", this.slowedDuration, 0.0f);
    }

    /// <summary>
    /// Returns false as soon as any key fails to read, and reads no later keys. It returns true
    /// only after all twenty-three keys succeed. Out arguments are always assigned by the call, so
    /// on failure every scalar read before the failing key already holds its new value, while
    /// fields after it keep their earlier values.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("state", out this.state, CritterState.Dying, false))
        {
            return false;
        }

        // Vector and color fields are passed by ref with no default, so the call sees the field's
        // current value rather than a fallback supplied by this method.
        if (!reader.KeyValue("position", ref this.position, false))
        {
            return false;
        }

        if (!reader.KeyValue("angle", out this.angle, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("baseSpeed", out this.baseSpeed, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("baseSpeedScale", out this.baseSpeedScale, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("bounceSpeed", out this.bounceSpeed, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("fallSpeed", out this.fallSpeed, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("points", out this.points, 0, false))
        {
            return false;
        }

        if (!reader.KeyValue("parachutePosition", ref this.parachutePosition, false))
        {
            return false;
        }

        if (!reader.KeyValue("parachuteAngle", out this.parachuteAngle, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("parachuteMesh", out this.parachuteMesh, -1, false))
        {
            return false;
        }

        if (!reader.KeyValue("parachuteDir", out this.parachuteDir, false, false))
        {
            return false;
        }

        if (!reader.KeyValue("jumpSpeed", out this.jumpSpeed, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("jumpRemaining", out this.jumpRemaining, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("scoreColor", ref this.scoreColor, false))
        {
            return false;
        }

        if (!reader.KeyValue("scorePosition", ref this.scorePosition, false))
        {
            return false;
        }

        if (!reader.KeyValue("scoreDuration", out this.scoreDuration, 0.0f, false))
        {
            return false;
        }

        if (!reader.KeyValue("outfitScarf", out this.outfitScarf, -1, false))
        {
            return false;
        }

        if (!reader.KeyValue("outfitHat", out this.outfitHat, -1, false))
        {
            return false;
        }

        if (!reader.KeyValue("outfitBoot", out this.outfitBoot, -1, false))
        {
            return false;
        }

        if (!reader.KeyValue("blocked", out this.blocked, false, false))
        {
            return false;
        }

        if (!reader.KeyValue("slowed", out this.slowed, false, false))
        {
            return false;
        }

        // The last key in the sequence, matching the last key written by WriteJSON.
        if (!reader.KeyValue("slowedDuration", out this.slowedDuration, 0.0f, false))
        {
            return false;
        }

        return true;
    }
}
