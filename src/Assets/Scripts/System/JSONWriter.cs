/*
 * Streams JSON text into a StringBuilder through paired Begin/End calls and Value or KeyValue
 * calls, adding commas and, in pretty mode, newlines and indentation of indent times depth spaces.
 * _depth and _first carry the layout state from call to call, so every Begin must be matched by
 * its End in order. While _shouldRecord is set, each written value (never a key) is also appended
 * in a compact form to a second buffer. EndHashing salts that buffer with a key and turns it into
 * a SHA-256 hex string. Overloads that take a default write nothing, key included, when the value
 * equals that default.
 */
using System;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public class JSONWriter
{
    /// <summary>
    /// Hash recording starts switched on, so values written before the first StartHashing also
    /// build up until StartHashing clears them.
    /// </summary>
    public JSONWriter(int indent = 2, bool pretty = true)
    {
        _builder    = new StringBuilder();
        _hash       = new StringBuilder();
        _depth      = 0;
        _indent     = indent;
        _pretty     = pretty;
        _first      = true;
        _shouldRecord = true;
    }
    
    public override string ToString()
    {
        // Returns the text written so far; open containers are not closed, so call it after the
        // last End call to get a complete document.
        return _builder.ToString();
    }  

    public void StartHashing()
    {
        // Drops anything recorded so far, so the digest covers only the values written from here
        // until EndHashing.
        _hash.Clear();
        _shouldRecord = true;
    }
    
    public string EndHashing(string key)
    {
        // The key goes after the recorded values, so the same values hashed with a different key
        // give a different digest.
        _hash.Append(key);
        var str = _hash.ToString();
        // _hash is cleared and reused to hold the hex output, and recording stops until the next
        // StartHashing; the recorded text is gone after this call.
        _hash.Clear();
        _shouldRecord = false;
        using (SHA256Managed sha = new SHA256Managed())
        {
            var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(str));
            foreach (var b in bytes)
            {
                // X2 writes each of the 32 digest bytes as two uppercase hex digits, for example
                // 10 becomes 0A, which gives a 64-character result.
                _hash.Append(b.ToString("X2"));
            }
        
            return _hash.ToString();
        }
    }
    
    public void BeginObject(string key)
    {
        // Writes the comma and line break that separate this element from an earlier sibling
        // before the key is written.
        WriteContinuation();
        
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            // The key is inserted without Escape, so it must not contain quotes or backslashes;
            // the doubled brace in the format produces one literal '{'.
            _builder.AppendFormat(_KeyObjectPrettyFmt, key);
        }
        else
        {
            _builder.AppendFormat(_KeyObjectFmt, key);    
        }

        // Opening a container raises the depth used to indent its children and marks the next
        // element as first, so the first child gets no leading comma.
        _depth++;
        _first = true;
    }

    public void EndObject()
    {
        if (_pretty)
        {
            // In pretty mode the closing brace goes on its own line; WriteContinuation is not
            // called, so an empty object prints as '{' and '}' on two lines.
            _builder.AppendLine();
        }
        
        _depth--;
        // Clearing _first after closing makes the next sibling at the outer level start with a
        // comma.
        _first = false;

        if (_pretty)
        {
            // Indents with the depth already decremented, so the brace lines up with the line that
            // opened the object.
            _builder.Append(' ', _indent * _depth);
        }
        
        _builder.Append('}');
    }
    
    public void BeginArray(string key)
    {
        // Same layout as BeginObject(key) but opens with '['; the elements are then written with
        // the key-less Value overloads.
        WriteContinuation();
        
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(_KeyArrayPrettyFmt, key);
        }
        else
        {
            _builder.AppendFormat(_KeyArrayFmt, key);    
        }

        _depth++;
        _first = true;
    }

    public void EndArray()
    {
        if (_pretty)
        {
            _builder.AppendLine();
        }
        
        _depth--;
        _first = false;

        if (_pretty)
        {
            // As in EndObject, depth drops before indenting, so ']' lines up with the line that
            // opened the array.
            _builder.Append(' ', _indent * _depth);
        }
                
        _builder.Append(']');
    }

    public void BeginObject()
    {
        // A key-less object, used for top-level documents, array elements and the key-less Value
        // overloads for vectors and colours.
        WriteContinuation();

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        
        // Pretty with indent 2, the calls BeginObject(), KeyValue("a", 1), KeyValue("b", 2),
        // EndObject() give '{', then a newline with two spaces and "a": 1 plus a comma, then a
        // newline with two spaces and "b": 2, then a newline and '}'.
        _builder.Append('{');
        _depth++;
        _first = true;
    }
    
    /// <summary>
    /// T goes through Convert.ToInt32, so this suits enums and integral structs, written as their
    /// number; a struct that is not IConvertible throws InvalidCastException.
    /// </summary>
    public void Value<T>(T value) where T : struct
    {
        WriteContinuation();

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }
        _builder.Append(Convert.ToInt32(value));
    }

    public void Value<T>(T value, T default_value) where T : struct
    {
        // Equality here is value.Equals; when the value equals the default nothing is written, not
        // even a separating comma.
        if (value.Equals(default_value))
        {
            return;
        }

        Value<T>(value);
    }
    
    public void Value(string value)
    {
        WriteContinuation();

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        
        if (_shouldRecord)
        {
            // The hash records the raw string while the output gets the escaped form, so changes
            // to escaping never change digests.
            _hash.Append(value);
        }
        // A null value escapes to null, which AppendFormat prints as nothing, so null comes out as
        // an empty string literal.
        _builder.AppendFormat(_ValueStrFmt, Escape(value));
    }

    public void Value(string value, string default_value)
    {
        // Ordinal string equality; a null value matches a null default and is skipped.
        if (value == default_value)
        {
            return;
        }
        
        Value(value);
    }
    
    public void Value(int value)
    {
        WriteContinuation();

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        
        if (_shouldRecord)
        {
            _hash.Append(value);
        }
        _builder.Append(value);
    }

    public void Value(int value, int default_value)
    {
        if (value == default_value)
        {
            return;
        }
        
        Value(value);
    }
    
    public void Value(float value)
    {
        WriteContinuation();

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        
        if (_shouldRecord)
        {
            // The hash records the float rounded by Convert.ToInt32 to the nearest int, ties to
            // even (1.5 and 2.5 both give 2), so changes smaller than that step leave the digest
            // unchanged.
            _hash.Append(Convert.ToInt32(value));
        }
        // InvariantCulture keeps '.' as the decimal separator, so 0.5 is written as 0.5 and not
        // 0,5 under a comma locale.
        _builder.Append(value.ToString(CultureInfo.InvariantCulture));
    }

    public void Value(float value, float default_value)
    {
        // Mathf.Approximately counts values within a tiny tolerance as equal, so near-default
        // floats are skipped as well.
        if (Mathf.Approximately(value, default_value))
        {
            return;
        }
        
        Value(value);
    }
    
    public void Value(bool value)
    {
        WriteContinuation();

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        
        if (_shouldRecord)
        {
            // The hash records booleans as 1 or 0, while the text gets true or false.
            _hash.Append(Convert.ToInt32(value));
        }
        _builder.Append(value ? "true" : "false");
    }

    public void Value(bool value, bool default_value)
    {
        if (value == default_value)
        {
            return;
        }
        
        Value(value);
    }
    
    public void Value(Vector2 value)
    {
        // A vector is written as a nested key-less object with one field per component, and its
        // components go into the hash through the KeyValue overloads.
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);  
        EndObject();
    }

    public void Value(Vector2Int value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);  
        EndObject();
    }
    
    public void Value(Vector3 value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);        
        EndObject();
    }
    
    public void Value(Vector3Int value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);        
        EndObject();
    }
    
    public void Value(Quaternion value)
    {
        BeginObject();
        // The hash records the components in this w, x, y, z order, so reordering these calls
        // changes digests.
        KeyValue("w", value.w);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);        
        EndObject();
    }

    public void Value(Color value)
    {
        BeginObject();
        KeyValue("r", value.r);
        KeyValue("g", value.g);
        KeyValue("b", value.b);
        KeyValue("a", value.a);
        EndObject();
    }

    public void Value(IJSONWriteable value)
    {
        // An object that declines to be written produces nothing, not even an empty object or a
        // comma; a null value throws here.
        if (!value.ShouldWriteJSON())
        {
            return;
        }
        
        BeginObject();
        // The object writes its own fields into the open object through this writer, so it shares
        // the depth and hash state.
        value.WriteJSON(this);
        EndObject();
    }

    public void KeyValue<T>(string key, T value) where T : struct
    {
        WriteContinuation();

        // Unlike Value, the keyed overloads record the hash before writing the text; the key
        // itself is never recorded.
        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }
        
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            // The value is written as Convert.ToInt32(value), so an enum appears as its number.
            _builder.AppendFormat(_KeyValuePrettyFmt, key, Convert.ToInt32(value));
        }
        else
        {
            _builder.AppendFormat(_KeyValueFmt, key, Convert.ToInt32(value));    
        }
    }

    public void KeyValue<T>(string key, T value, T default_value) where T : struct
    {
        if (value.Equals(default_value))
        {
            return;
        }

        KeyValue<T>(key, value);
    }
    
    public void KeyValue(string key, int value)
    {
        WriteContinuation();

        if (_shouldRecord)
        {
            _hash.Append(value);
        }
        
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(_KeyValuePrettyFmt, key, value);
        }
        else
        {
            _builder.AppendFormat(_KeyValueFmt, key, value);    
        }
    }

    public void KeyValue(string key, int value, int default_value)
    {
        if (value == default_value)
        {
            return;
        }
        
        KeyValue(key, value);
    }

    public void KeyValue(string key, string value)
    {
        WriteContinuation();

        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            // The pretty and compact string formats are the same, with no space after the colon.
            _builder.AppendFormat(_KeyStrValuePrettyFmt, key, Escape(value));
        }
        else
        {
            _builder.AppendFormat(_KeyStrValueFmt, key, Escape(value));    
        }
    }

    public void KeyValue(string key, string value, string default_value)
    {
        if (value == default_value)
        {
            return;
        }
        
        KeyValue(key, value);
    }
    
    public void KeyValue(string key, float value)
    {
        WriteContinuation();

        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }
        
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            // Passing InvariantCulture to AppendFormat formats the float with '.' as the separator
            // whatever the machine locale is.
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValuePrettyFmt, key, value);
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValueFmt, key, value);    
        }
    }
    
    public void KeyValue(string key, float value, float default_value)
    {
        if (Mathf.Approximately(value, default_value))
        {
            return;
        }
        
        KeyValue(key, value);
    }
    
    public void KeyValue(string key, bool value)
    {
        WriteContinuation();

        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }
        
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(_KeyValuePrettyFmt, key, value ? "true" : "false");
        }
        else
        {
            _builder.AppendFormat(_KeyValueFmt, key, value ? "true" : "false");    
        }
    }

    public void KeyValue(string key, bool value, bool default_value)
    {
        if (value == default_value)
        {
            return;
        }
        
        KeyValue(key, value);
    }
    
    public void KeyValue(string key, Vector2 value)
    {
        // In compact mode a key "pos" with x 1 and y 2 comes out as "pos":{"x":1,"y":2}; pretty
        // mode puts each component on its own line.
        BeginObject(key); ;
        KeyValue("x", value.x);
        KeyValue("y", value.y);  
        EndObject();
    }

    public void KeyValue(string key, Vector2Int value)
    {
        BeginObject(key);
        KeyValue("x", value.x);
        KeyValue("y", value.y);  
        EndObject();
    }
    
    public void KeyValue(string key, Vector3 value)
    {
        BeginObject(key); ;
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);        
        EndObject();
    }
    
    public void KeyValue(string key, Vector3Int value)
    {
        BeginObject(key); ;
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);        
        EndObject();
    }
    
    public void KeyValue(string key, Quaternion value)
    {
        BeginObject(key); ;
        KeyValue("w", value.w);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);        
        EndObject();
    }
    
    public void KeyValue(string key, Color value)
    {
        BeginObject(key); ;
        KeyValue("r", value.r);
        KeyValue("g", value.g);
        KeyValue("b", value.b);
        KeyValue("a", value.a);   
        EndObject();
    }

    public void KeyValue(string key, IJSONWriteable value)
    {
        // A skipped object leaves no key behind, so the parent object simply lacks this field.
        if (!value.ShouldWriteJSON())
        {
            return;
        }
        
        BeginObject(key);        
        value.WriteJSON(this);
        EndObject();
    }
    
    public void KeyValue<T>(string key, T[] value) where T : struct
    {
        // value must not be null; an empty array writes the key followed by an empty array.
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value<T>(value[i]);
        }    
        EndArray();
    }

    public void KeyValue<T>(string key, T[] value, T default_value) where T : struct
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            // Elements equal to default_value are left out, so the array gets shorter and
            // positions shift: [0, 3, 0] with default 0 is written as [3].
            Value<T>(value[i], default_value);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, string[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }

    public void KeyValue(string key, string[] value, string default_value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i], default_value);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, int[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }

    public void KeyValue(string key, int[] value, int default_value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i], default_value);
        }
        EndArray();
    }
    
    public void KeyValue(string key, float[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }

    public void KeyValue(string key, float[] value, float default_value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i], default_value);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, bool[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }

    public void KeyValue(string key, bool[] value, bool default_value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i], default_value);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, Vector2[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, Vector2Int[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, Vector3[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, Vector3Int[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, Quaternion[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, Color[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    public void KeyValue(string key, IJSONWriteable[] value)
    {
        BeginArray(key);
        for (var i = 0; i < value.Length; ++i)
        {
            Value(value[i]);
        }    
        EndArray();
    }
    
    private void WriteContinuation() 
    {
        // Called before every element: adds a comma unless this is the first element in its
        // container.
        if (_first == false)
        {
            _builder.Append(',');
        }

        // In pretty mode this starts a new line except at depth 0, so a top-level element does not
        // begin with an empty line.
        if (_pretty && _depth > 0)
        {
            _builder.AppendLine();
        }
        
        // Every later element in this container now gets a comma in front, until a Begin call
        // resets _first.
        _first = false;
    }

    // Escapes the characters that would end or break a JSON string; JSONReader reads them back
    private static string Escape(string value)
    {
        // Backslashes are replaced first so that the backslashes added for quotes and control
        // characters are not doubled again; null passes through as null.
        return value?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
    }

    /// <summary>
    /// Composite format strings: {0} is the key, {1} the value, and a doubled brace writes one
    /// literal brace; the pretty forms add a space after the colon.
    /// </summary>
    private static string _KeyObjectPrettyFmt = "\"{0}\": {{";
    private static string _KeyObjectFmt       = "\"{0}\":{{";
    private static string _KeyArrayPrettyFmt  = "\"{0}\": [";
    private static string _KeyArrayFmt        = "\"{0}\":[";
    private static string _KeyValuePrettyFmt  = "\"{0}\": {1}";
    private static string _KeyValueFmt        = "\"{0}\":{1}";
    private static string _KeyStrValuePrettyFmt  = "\"{0}\":\"{1}\"";
    private static string _KeyStrValueFmt        = "\"{0}\":\"{1}\"";
    private static string _ValueStrFmt        = "\"{0}\"";

    /// <summary>
    /// _builder holds the JSON text; _hash holds the recorded values and, after EndHashing, the hex
    /// digest.
    /// </summary>
    private StringBuilder _builder;
    private StringBuilder _hash;
    /// <summary>
    /// _depth counts open containers and sets indentation as _indent * _depth spaces; _first is
    /// true when the next element is the first in its container.
    /// </summary>
    private int _depth;
    private int _indent;
    private bool _pretty;
    private bool _first;
    /// <summary>
    /// Gates hash recording; StartHashing sets it and EndHashing clears it.
    /// </summary>
    private bool _shouldRecord;
}
