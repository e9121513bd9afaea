/// <summary>
/// Pairs a nut's saved physics state with its type so that one slingshot slot can be saved and
/// restored. A slot whose type is Invalid is skipped when writing. Reading fills the existing data
/// object and returns false at the first key that fails.
/// </summary>
public class NutInstance : IJSONWriteable, IJSONReadable
{
    public NutData data;
    public NutType type;

    public NutInstance()
    {
        data = new NutData();
        type = NutType.Invalid;
    }

    public bool ShouldWriteJSON()
    {
        return type != NutType.Invalid;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("data", data);
        writer.KeyValue("type", type, NutType.Invalid);
    }

    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("data", data, false)) return false;
        if (!reader.KeyValue("type", out type, NutType.Invalid, false)) return false;
        return true;
    }
}
