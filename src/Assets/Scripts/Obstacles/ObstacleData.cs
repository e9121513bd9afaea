/*
 * Carries an obstacle's saveable position, scale, timing values and mesh index, and writes and
 * reads them as JSON under matching keys with matching fallback values.
 */
using UnityEngine;

public class ObstacleData :
  IJSONWriteable,
  IJSONReadable
{
  public Vector3 position;
  public Vector3 scale;

  public float active;
  public float duration;
  public float enterTime;
  public float exitTime;
  public int mesh;

#region Write

  public bool ShouldWriteJSON() => true;

  public void WriteJSON(JSONWriter writer)
  {
    writer.KeyValue("position", position);
    writer.KeyValue("scale", scale);

    writer.KeyValue("active", active, 0f);
    writer.KeyValue("duration", duration, 0f);
    writer.KeyValue("enterTime", enterTime, 0f);
    writer.KeyValue("exitTime", exitTime, 0f);
    writer.KeyValue("mesh", mesh, 0);
  }

#endregion

#region Read

  /// <summary>
  /// Position and scale are passed by ref with no fallback, unlike the out fields below. The method
  /// stops and returns false at the first key that fails, so fields read before it keep their new
  /// values.
  /// </summary>
  public bool ReadJSON(JSONReader reader)
  {
    if (!reader.KeyValue("position", ref position))
      return false;
    if (!reader.KeyValue("scale", ref scale))
      return false;

    if (!reader.KeyValue("active", out active, 0f))
      return false;
    if (!reader.KeyValue("duration", out duration, 0f))
      return false;
    if (!reader.KeyValue("enterTime", out enterTime, 0f))
      return false;
    if (!reader.KeyValue("exitTime", out exitTime, 0f))
      return false;
    if (!reader.KeyValue("mesh", out mesh, 0))
      return false;

    return true;
  }

#endregion
}
