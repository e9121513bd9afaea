/*
 * Holds the saveable state of a slingshot, including a fixed pool of nut instances, recoil,
 * velocity, current and next nut types, state and three outfit indices. It writes and reads this
 * state as JSON key by key, and ReadJSON loads into the existing instances array.
 */
using UnityEngine;

public class SlingshotData :
  IJSONWriteable,
  IJSONReadable
{
  public static int MaxNuts =
    20;

  public NutInstance[] instances;

  public float recoil;
  public float velocity;
  public int currentIndex;

  public NutType current;
  public NutType next;

  public SlingshotState state;

  public int outfitHat;
  public int outfitScarf;
  public int outfitGoggles;

  /// <summary>
  /// -1 marks that there is no current nut. Every one of the MaxNuts slots gets an object up front,
  /// and ReadJSON later loads into those slots in place.
  /// </summary>
  public SlingshotData()
  {
    currentIndex = -1;
    instances = new NutInstance[MaxNuts];
    for (int i = 0; i < MaxNuts; ++i)
      instances[i] = new NutInstance();
  }

#region Write

  public bool ShouldWriteJSON() => true;

  public void WriteJSON(JSONWriter writer)
  {
    writer.KeyValue("instances", instances);
    writer.KeyValue("recoil", recoil, 0f);
    writer.KeyValue("velocity", velocity, 0f);
    // The saved index counts only the instances before currentIndex that report ShouldWriteJSON,
    // which gives its position among those instances. With currentIndex 3, where only slots 0 and
    // 2 report true, it writes 2. At -1 the key is omitted and ReadJSON falls back to -1.
    if (currentIndex >= 0) {
      int outputSize = 0;
      for (int i = 0; i < currentIndex; ++i)
        if (instances[i].ShouldWriteJSON())
          outputSize += 1;
      writer.KeyValue("currentIndex", outputSize);
    }
    writer.KeyValue("current", current);
    writer.KeyValue("next", next);

    writer.KeyValue("state", state, SlingshotState.Idle);
    writer.KeyValue("outfitHat", outfitHat, -1);
    writer.KeyValue("outfitScarf", outfitScarf, -1);
    writer.KeyValue("outfitGoggles", outfitGoggles, -1);
  }

#endregion

#region Read

  /// <summary>
  /// Returns false at the first key that fails, and the fields read before it stay overwritten.
  /// </summary>
  public bool ReadJSON(JSONReader reader)
  {
    if (!reader.KeyValue("instances", instances))
      return false;

    if (!reader.KeyValue("recoil", out recoil, 0f))
      return false;
    if (!reader.KeyValue("velocity", out velocity, 0f))
      return false;
    if (!reader.KeyValue("currentIndex", out currentIndex, -1))
      return false;

    if (!reader.KeyValue("current", out current, NutType.Acorn))
      return false;
    if (!reader.KeyValue("next", out next, NutType.Acorn))
      return false;

    if (!reader.KeyValue("state", out state, SlingshotState.Idle))
      return false;
    if (!reader.KeyValue("outfitHat", out outfitHat, -1))
      return false;
    if (!reader.KeyValue("outfitScarf", out outfitScarf, -1))
      return false;
    if (!reader.KeyValue("outfitGoggles", out outfitGoggles, -1))
      return false;

    return true;
  }

#endregion
}
