using UnityEngine;

public class NutData : IJSONWriteable, IJSONReadable
{
    // The maximum number of fragments
    public static int MaxFragments = 3;

    //
    // Data
    //

    // The position of the fragments
    public Vector3[] position;

    // The velocity of the fragments
    public Vector3[] velocity;

    // The rotation of the fragments
    public Quaternion[] rotation;

    // The angular velocity of the fragments
    public float[] angular;

    // The state of the nut
    public NutState state;

    // The amount of time spent expired
    public float duration;

    // The amount of bounces
    public int bounces;

    // Critters hit
    public int critters;

    //
    // Construction
    //
    public NutData()
    {
        // All four arrays share one length, indexed by fragment, fixed at MaxFragments as it was
        // when this instance was built.
        position = new Vector3[MaxFragments];
        velocity = new Vector3[MaxFragments];
        rotation = new Quaternion[MaxFragments];
        angular = new float[MaxFragments];
    }

    //
    // Serialization
    //

    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("position", position);
        writer.KeyValue("velocity", velocity);
        writer.KeyValue("rotation", rotation);
        writer.KeyValue("angular", angular);
        // These defaults must match those in ReadJSON so that a value read back equals the one
        // written.
        writer.KeyValue("state", state, NutState.Static);
        writer.KeyValue("duration", duration, 0.0f);
        writer.KeyValue("bounces", bounces, 0);
        writer.KeyValue("critters", critters, 0);
    }

    public bool ReadJSON(JSONReader reader)
    {
        // Reads into the arrays built by the constructor, which the reader cannot replace, so
        // their length stays MaxFragments. Returns false at the first failing key, and fields read
        // before it keep their new values.
        if (!reader.KeyValue("position", position, false)) return false;
        if (!reader.KeyValue("velocity", velocity, false)) return false;
        if (!reader.KeyValue("rotation", rotation, false)) return false;
        if (!reader.KeyValue("angular", angular, false)) return false;
        if (!reader.KeyValue("state", out state, NutState.Static, false)) return false;
        if (!reader.KeyValue("duration", out duration, 0.0f, false)) return false;
        if (!reader.KeyValue("bounces", out bounces, 0, false)) return false;
        if (!reader.KeyValue("critters", out critters, 0, false)) return false;
        return true;
    }
}
