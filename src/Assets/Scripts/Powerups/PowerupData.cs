/*
 * Holds the per-pickup state that Powerup changes each frame: position, falling or activated
 * state, bonus, remaining active time, parachute swing and fall speed. It saves and loads this
 * state as JSON so Reload can resume a pickup mid-fall or mid-drift.
 */
using UnityEngine;

public class PowerupData :
  IJSONWriteable,
  IJSONReadable
{
  public Vector3 position;
  public PowerupState state;
  public int bonus;

  public float timeRemaining;

  public float parachuteAngle;
  public bool parachuteDir;
  public float fallSpeed;

#region Write

  public bool ShouldWriteJSON() => true;

  public void WriteJSON(JSONWriter writer)
  {
    writer.KeyValue("position", position);
    writer.KeyValue("state", state, PowerupState.Falling);
    writer.KeyValue("bonus", bonus, 0);

    writer.KeyValue("timeRemaining", timeRemaining, 0f);
    writer.KeyValue("parachuteAngle", parachuteAngle, 0f);
    writer.KeyValue("parachuteDir", parachuteDir, false);
    writer.KeyValue("fallSpeed", fallSpeed, 0f);
  }

#endregion

#region Read

  /// <summary>
  /// Each out read uses the same fallback value the writer passes, while position is read by ref
  /// with no fallback. The first key that fails returns false, and fields read before it keep their
  /// new values.
  /// </summary>
  public bool ReadJSON(JSONReader reader)
  {
    if (!reader.KeyValue("position", ref position))
      return false;
    if (!reader.KeyValue("state", out state, PowerupState.Falling))
      return false;
    if (!reader.KeyValue("bonus", out bonus, 0))
      return false;

    if (!reader.KeyValue("timeRemaining", out timeRemaining, 0f))
      return false;
    if (!reader.KeyValue("parachuteAngle", out parachuteAngle, 0f))
      return false;
    if (!reader.KeyValue("parachuteDir", out parachuteDir, false))
      return false;
    if (!reader.KeyValue("fallSpeed", out fallSpeed, 0f))
      return false;

    return true;
  }

#endregion
}
