using System.Text;
using System;
using UnityEngine;

/// <summary>
/// A pull reader over one JSON text, driven field by field by its callers. Each KeyValue call must
/// name the next key in the order the text holds them. Once any step sets _hasError, every later
/// call returns false without moving.
/// </summary>
public class JSONReader
{
    // JSON syntax
    private static char _TokenBeginObject = '{';
    private static char _TokenEndObject = '}';
    private static char _TokenBeginArray = '[';
    private static char _TokenEndArray = ']';
    private static char _TokenQuote = '"';
    private static char _TokenKeySeparator = ':';
    private static char _TokenValueSeparator = ',';

    // Used to communicate limit cases
    private enum Result {
        Success,
        Malformed,
        Missing
    }

    // Parsed JSON string and the internal state
    private string _data;
    private StringBuilder _builder;
    /// <summary>
    /// Holds the text of every terminal value read since StartHashing, in read order. Keys and
    /// punctuation are never recorded.
    /// </summary>
    private StringBuilder _hash;
    /// <summary>
    /// A key that was read but not asked for. While _hasKey is set, the next ConsumeKey compares
    /// against it instead of reading on.
    /// </summary>
    private string _key;
    private int _index;
    private bool _hasKey;
    private bool _hasError;
    /// <summary>
    /// Set when the last value ended at whitespace or a closing brace rather than a comma, meaning
    /// it was the last in its container.
    /// </summary>
    private bool _hasTerminated;

    // Determines whether the reader should record terminal values
    private bool _shouldRecord;

    // Constructor which copies the "data" parameter and initializes the reader state
    public JSONReader(string data) {
        _data = data;
        _builder = new StringBuilder();
        _hash = new StringBuilder();
        _index = 0;
        _hasKey = false;
        _hasError = false;
        _hasTerminated = false;
        _shouldRecord = false;
    }

    // Starts recording terminal values
    public void StartHashing() {
        // Clearing here means only values read after this call count toward the hash.
        _hash.Clear();
        _shouldRecord = true;
    }

    // Stops recording terminal values, appends the given key to the recorded values
    // and returns the SHA-256 hash in a hex string
    public string EndHashing(string key) {
        // The key goes after the values, so the same values with a different key give a different
        // hash.
        _hash.Append(key);
        string keyed = _hash.ToString();
        _hash.Clear();
        _shouldRecord = false;
        using(System.Security.Cryptography.SHA256Managed hasher = new System.Security.Cryptography.SHA256Managed()) {
            foreach(byte value in hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(keyed))) {
                // Each of the 32 bytes becomes two uppercase hex digits, e.g. 10 gives "0A", so
                // the result is always 64 characters.
                _hash.Append(value.ToString("X2"));
            }
            return _hash.ToString();
        }
    }

    // Consumes a literal of generic type: enums
    public bool Value<T>(out T value) where T : struct {
        value = default(T);
        if(_hasError) {
            return false;
        }
        if(!ConsumeLiteral( false )) {
            return false;
        }
        // Enum.TryParse accepts a member name or a number. The hash records the underlying
        // integer, so both spellings hash alike.
        if(!Enum.TryParse<T>( _builder.ToString(), out value )) {
            _hasError = true;
            return false;
        }
        if(_shouldRecord) {
            _hash.Append(Convert.ToInt32(value));
        }
        return true;
    }

    // Consumes a string literal
    public bool Value(out string value) {
        value = string.Empty;
        if(_hasError) {
            return false;
        }
        if(!ConsumeLiteral( true )) {
            return false;
        }
        value = _builder.ToString();
        if(_shouldRecord) {
            // Strings are recorded after unescaping, as the reader produced them.
            _hash.Append(value);
        }
        return true;
    }

    // Consumes an integer literal
    public bool Value(out int value) {
        value = 0;
        if(_hasError) {
            return false;
        }
        if(!ConsumeLiteral( false )) {
            return false;
        }
        // A number beyond int range fails TryParse and sets the error.
        if(!int.TryParse( _builder.ToString(), out value )) {
            _hasError = true;
            return false;
        }
        if(_shouldRecord) {
            _hash.Append(value);
        }
        return true;
    }

    // Consumes a floating point literal
    public bool Value(out float value) {
        value = 0f;
        if(_hasError) {
            return false;
        }
        if(!ConsumeLiteral( false )) {
            return false;
        }
        // Invariant culture so "1.5" parses the same whatever the device locale.
        if(!float.TryParse( _builder.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value )) {
            _hasError = true;
            return false;
        }
        if(_shouldRecord) {
            // Floats enter the hash rounded to the nearest int with ties to even, e.g. 1.6 records
            // 2 and 2.5 records 2. A value beyond int range throws OverflowException here.
            _hash.Append(Convert.ToInt32(value));
        }
        return true;
    }

    // Consumes a boolean literal
    public bool Value(out bool value) {
        value = false;
        if(_hasError) {
            return false;
        }
        if(!ConsumeLiteral( false )) {
            return false;
        }
        // bool.TryParse ignores case, so "True" and "true" both read.
        if(!bool.TryParse( _builder.ToString(), out value )) {
            _hasError = true;
            return false;
        }
        if(_shouldRecord) {
            // Recorded as 1 or 0.
            _hash.Append(Convert.ToInt32(value));
        }
        return true;
    }

    // Consumes a Vector2 object composed of two floating point values
    public bool Value(ref Vector2 value) {
        // Reset first, so a failed read leaves zero rather than the old contents. Both keys are
        // required, in the order x, y.
        value = Vector2.zero;
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        float x;
        if(!KeyValue( "x", out x, 0f, true )) {
            return false;
        }
        float y;
        if(!KeyValue( "y", out y, 0f, true )) {
            return false;
        }
        value.x = x;
        value.y = y;
        return ConsumeEndObject();
    }

    // Consumes a Vector2Int object composed of two integer values
    public bool Value(ref Vector2Int value) {
        // Both keys are required, in the order x, y, and a failed read leaves zero.
        value = Vector2Int.zero;
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        int x;
        if(!KeyValue( "x", out x, 0, true )) {
            return false;
        }
        int y;
        if(!KeyValue( "y", out y, 0, true )) {
            return false;
        }
        value.x = x;
        value.y = y;
        return ConsumeEndObject();
    }

    // Consumes a Vector3 object composed of three floating point values
    public bool Value(ref Vector3 value) {
        // All three keys are required, in the order x, y, z.
        value = Vector3.zero;
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        float x;
        if(!KeyValue( "x", out x, 0f, true )) {
            return false;
        }
        float y;
        if(!KeyValue( "y", out y, 0f, true )) {
            return false;
        }
        float z;
        if(!KeyValue( "z", out z, 0f, true )) {
            return false;
        }
        value.x = x;
        value.y = y;
        value.z = z;
        return ConsumeEndObject();
    }

    // Consumes a Vector3Int object composed of three integer values
    public bool Value(ref Vector3Int value) {
        value = Vector3Int.zero;
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        int x;
        if(!KeyValue( "x", out x, 0, true )) {
            return false;
        }
        int y;
        if(!KeyValue( "y", out y, 0, true )) {
            return false;
        }
        int z;
        if(!KeyValue( "z", out z, 0, true )) {
            return false;
        }
        value.x = x;
        value.y = y;
        value.z = z;
        return ConsumeEndObject();
    }

    // Consumes a Quaternion object composed of four floating point values
    public bool Value(ref Quaternion value) {
        // Identity, not zero, is left on failure. The keys must come as w, x, y, z.
        value = Quaternion.identity;
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        float w;
        if(!KeyValue( "w", out w, 0f, true )) {
            return false;
        }
        float x;
        if(!KeyValue( "x", out x, 0f, true )) {
            return false;
        }
        float y;
        if(!KeyValue( "y", out y, 0f, true )) {
            return false;
        }
        float z;
        if(!KeyValue( "z", out z, 0f, true )) {
            return false;
        }
        value.w = w;
        value.x = x;
        value.y = y;
        value.z = z;
        return ConsumeEndObject();
    }

    // Consumes a Color object composed of four floating point values
    public bool Value(ref Color value) {
        // Color.clear is left on failure. The keys must come as r, g, b, a.
        value = Color.clear;
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        float r;
        if(!KeyValue( "r", out r, 0f, true )) {
            return false;
        }
        float g;
        if(!KeyValue( "g", out g, 0f, true )) {
            return false;
        }
        float b;
        if(!KeyValue( "b", out b, 0f, true )) {
            return false;
        }
        float a;
        if(!KeyValue( "a", out a, 0f, true )) {
            return false;
        }
        value.r = r;
        value.g = g;
        value.b = b;
        value.a = a;
        return ConsumeEndObject();
    }

    // Consumes an IJSONReadable object
    public bool Value(IJSONReadable value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginObject()) {
            return false;
        }
        // ReadJSON must read every key the object holds, or ConsumeEndObject finds text left and
        // fails.
        if(!value.ReadJSON( this )) {
            return false;
        }
        return ConsumeEndObject();
    }

    // Consumes an array of generic enums
    public bool Value<T>(T[] value) where T : struct {
        // Arrays fill a caller-sized buffer in place. More elements than value.Length set the
        // error, and fewer leave the remaining slots as they were.
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            // Here Missing means another element follows, and Success means the array has closed.
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value<T>( out value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of strings
    public bool Value(string[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( out value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of integer values
    public bool Value(int[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( out value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of floating point values
    public bool Value(float[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( out value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of boolean values
    public bool Value(bool[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( out value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of Vector2 objects
    public bool Value(Vector2[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                // Each element is read in place through ref, so a failed element is left at zero.
                if(!Value( ref value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of Vector2Int objects
    public bool Value(Vector2Int[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( ref value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of Vector3 objects
    public bool Value(Vector3[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( ref value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of Vector3Int objects
    public bool Value(Vector3Int[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( ref value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of Quaternion objects
    public bool Value(Quaternion[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( ref value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of Color objects
    public bool Value(Color[] value) {
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( ref value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes an array of IJSONReadable objects
    public bool Value(IJSONReadable[] value) {
        // Each slot must already hold an object to read into. Elements are read into those objects
        // in order.
        if(_hasError) {
            return false;
        }
        if(!ConsumeBeginArray()) {
            return false;
        }
        int index = 0;
        for(; ;) {
            switch(ConsumeElementArray()) {
            case Result.Success:
                return ConsumeEndArray();

            case Result.Missing:
                if(index >= value.Length) {
                    _hasError = true;
                    return false;
                }
                if(!Value( value[index++] )) {
                    return false;
                }
                break;

            default:
                _hasError = true;
                return false;
            }
        }
    }

    // Consumes a key and the associated value of generic type: enum
    public bool KeyValue<T>(string key, out T value, T default_value, bool required = false) where T : struct {
        // value holds the caller's default unless a matching key's value is read. This returns
        // true for an absent optional key, and false for malformed text or an absent required key.
        value = default_value;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value<T>( out value );
    }

    // Consumes a key and the associated value being a string literal
    public bool KeyValue(string key, out string value, string default_value, bool required = false) {
        value = default_value;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( out value );
    }

    // Consumes a key and the associated value being an integer literal
    public bool KeyValue(string key, out int value, int default_value, bool required = false) {
        value = default_value;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( out value );
    }

    // Consumes a key and the associated value being a floating point literal
    public bool KeyValue(string key, out float value, float default_value, bool required = false) {
        value = default_value;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( out value );
    }

    // Consumes a key and the associated value being a boolean literal
    public bool KeyValue(string key, out bool value, bool default_value, bool required = false) {
        value = default_value;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( out value );
    }

    // Consumes a key and the associated value being a Vector2 object
    public bool KeyValue(string key, ref Vector2 value, bool required = false) {
        // The fallback is always zero, not the caller's value, even when the key is absent.
        value = Vector2.zero;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( ref value );
    }

    // Consumes a key and the associated value being a Vector2Int object
    public bool KeyValue(string key, ref Vector2Int value, bool required = false) {
        value = Vector2Int.zero;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( ref value );
    }

    // Consumes a key and the associated value being a Vector3 object
    public bool KeyValue(string key, ref Vector3 value, bool required = false) {
        value = Vector3.zero;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( ref value );
    }

    // Consumes a key and the associated value being a Vector3Int object
    public bool KeyValue(string key, ref Vector3Int value, bool required = false) {
        value = Vector3Int.zero;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( ref value );
    }

    // Consumes a key and the associated value being a Quaternion object
    public bool KeyValue(string key, ref Quaternion value, bool required = false) {
        // The fallback is identity, even when the key is absent.
        value = Quaternion.identity;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( ref value );
    }

    // Consumes a key and the associated value being a Color object
    public bool KeyValue(string key, ref Color value, bool required = false) {
        // The fallback is Color.clear, even when the key is absent.
        value = Color.clear;
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( ref value );
    }

    // Consumes a key and the associated value being an IJSONReadable object
    public bool KeyValue(string key, IJSONReadable value, bool required = false) {
        if(_hasError) {
            return false;
        }
        // An absent optional key leaves the object untouched.
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of generic enums
    public bool KeyValue<T>(string key, T[] value, bool required = false) where T : struct {
        if(_hasError) {
            return false;
        }
        // An absent optional key leaves the array untouched.
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of string literal
    public bool KeyValue(string key, string[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of integer literal
    public bool KeyValue(string key, int[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of floating point literal
    public bool KeyValue(string key, float[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of boolean literal
    public bool KeyValue(string key, bool[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        if(!Value( value )) {
            return false;
        }
        return true;
    }

    // Consumes a key and the associated value being an array of Vector2 objects
    public bool KeyValue(string key, Vector2[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of Vector2Int objects
    public bool KeyValue(string key, Vector2Int[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of Vector3 objects
    public bool KeyValue(string key, Vector3[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of Vector3Int objects
    public bool KeyValue(string key, Vector3Int[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of Quaternion objects
    public bool KeyValue(string key, Quaternion[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of Color objects
    public bool KeyValue(string key, Color[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consumes a key and the associated value being an array of IJSONReadable objects
    public bool KeyValue(string key, IJSONReadable[] value, bool required = false) {
        if(_hasError) {
            return false;
        }
        Result result = ConsumeKey( key );
        if(result == Result.Malformed) {
            return false;
        }
        if(result == Result.Missing) {
            return !required;
        }
        return Value( value );
    }

    // Consume the next key. Recognizes subsequent calls and accepts them only if the key matches
    private Result ConsumeKey(string key) {
        // A parked key is claimed by the first call that names it. For {"a":1,"c":2}, asking for
        // a, then an optional b, then c: the b call reads and parks "c", returns Missing so b
        // keeps its default, and the c call then matches the parked key.
        if(_hasKey) {
            if(_key == key) {
                _hasKey = false;
                return Result.Success;
            }
            return Result.Missing;
        }
        // Not required: a closing brace instead of a quote means no further key here, which is
        // reported as Missing.
        Result result = ConsumeToken( _TokenQuote, false );
        if(result != Result.Success) {
            return result;
        }
        _builder.Clear();
        // Keys are read up to the next quote with no escape handling.
        for(; ;) {
            if(_index >= _data.Length) {
                _hasError = true;
                return Result.Malformed;
            }
            if(_data[_index] == _TokenQuote) {
                _index++;
                break;
            }
            _builder.Append( _data[_index++] );
        }
        // The colon is required, so a key without one makes the text malformed.
        result = ConsumeToken( _TokenKeySeparator, true );
        if(result != Result.Success) {
            return result;
        }
        _key = _builder.ToString();
        if(_key == key) {
            return Result.Success;
        }
        // Parked for a later call that names it.
        _hasKey = true;
        return Result.Missing;
    }

    // Consumes a literal value. If the literal is optionally quoted it first consumes either the leading quote or the leading whirespace
    // Sets "_hasTerminated" to "true" if the value is terminated by the end of an enclosing array or object brace
    private bool ConsumeLiteral(bool quoted) {
        // A quoted literal must open with a quote. An unquoted one just skips leading whitespace.
        if(quoted) {
            if(ConsumeToken( _TokenQuote, true ) != Result.Success) {
                return false;
            }
        }
        else {
            if(ConsumeWhitespace() != Result.Success) {
                return false;
            }
        }
        _builder.Clear();
        for(; ;) {
            if(_index >= _data.Length) {
                _hasError = true;
                return false;
            }
            if(quoted) {
                if(_data[_index] == _TokenQuote) {
                    // Falls through, so the character after the closing quote must end the value.
                    _index++;
                }
                else if(_data[_index] == '\\' && _index + 1 < _data.Length) {
                    // Escaped character, as JSONWriter writes them
                    char escaped = _data[_index + 1];
                    // \n, \r and \t are mapped, and any other escaped character is taken as
                    // itself, e.g. \" gives a quote and \\ a backslash.
                    _builder.Append( escaped == 'n' ? '\n' : escaped == 'r' ? '\r' : escaped == 't' ? '\t' : escaped );
                    _index += 2;
                    continue;
                }
                else {
                    _builder.Append( _data[_index++] );
                    continue;
                }
            }
            // A comma is consumed and means more values follow in the same container.
            if(_data[_index] == _TokenValueSeparator) {
                _index++;
                _hasTerminated = false;
                return true;
            }
            // Whitespace or a closing brace is left in place and taken as the end of the
            // container.
            if(char.IsWhiteSpace( _data[_index] ) || _data[_index] == _TokenEndObject || _data[_index] == _TokenEndArray) {
                _hasTerminated = true;
                return true;
            }
            // A quoted string must end right at its closing quote. Any other character after it is
            // an error.
            if(quoted) {
                break;
            }
            // An unquoted literal collects characters up to its terminator, e.g. "12," gives "12".
            _builder.Append( _data[_index++] );
        }
        _hasError = true;
        return false;
    }

    // Consumes the "token" optionally leading by whitespaces. If "required" is "true" and the token cannot be consumed sets an error.
    // Returns one of the enums above describing its outcome
    private Result ConsumeToken(char token, bool required) {
        Result result = ConsumeWhitespace();
        if(result == Result.Missing) {
            if(required) {
                _hasError = true;
                return Result.Malformed;
            }
            return result;
        }
        if(result != Result.Success) {
            return result;
        }
        if(_index >= _data.Length) {
            _hasError = true;
            return Result.Malformed;
        }
        // Returning Missing without consuming lets callers probe for optional tokens.
        if(_data[_index] != token) {
            if(required) {
                _hasError = true;
                return Result.Malformed;
            }
            return Result.Missing;
        }
        _index++;
        return Result.Success;
    }

    // Consumes all preceding whitespaces and if there are any left returns "Result.Success"
    private Result ConsumeWhitespace() {
        for(; ;) {
            if(_index >= _data.Length) {
                // Missing means the end of the text. Callers treat it as absent or malformed
                // depending on context.
                return Result.Missing;
            }
            if(!char.IsWhiteSpace( _data[_index] )) {
                break;
            }
            _index++;
        }
        return Result.Success;
    }

    // Consumes and opening brace and resets the termination flag
    // Returns "true" if the brace has been successfully consumed
    private bool ConsumeBeginObject() {
        if(ConsumeToken( _TokenBeginObject, true ) != Result.Success) {
            return false;
        }
        _hasTerminated = false;
        return true;
    }

    // Consumes a closing brace and the topmost trailing value separator.
    // Returns "true" if the sequence of symbols has been successfully consumed
    private bool ConsumeEndObject() {
        // The last value must have ended at this brace. A value that ended with a comma, or a
        // parked key, means text remains and the object fails.
        if(!_hasTerminated) {
            return false;
        }
        Result result = ConsumeToken( _TokenEndObject, true );
        if(result != Result.Success) {
            return false;
        }
        // The comma after the brace is optional. Its absence marks this object as the last in its
        // container.
        result = ConsumeToken( _TokenValueSeparator, false );
        if(result == Result.Malformed) {
            return false;
        }
        _hasTerminated = (result == Result.Missing);
        return true;
    }

    // Consumes an opening square brace and resets the termination flag.
    // Returns "true" if there the brace has been successfully consumed
    private bool ConsumeBeginArray() {
        if(ConsumeToken( _TokenBeginArray, true ) != Result.Success) {
            return false;
        }
        _hasTerminated = false;
        return true;
    }

    // Consumes a value separator if needed and returns "Result.Missing" if the array element can be further consumed
    // Returns "Result.Success" if the array has been terminated by a closing brace or "Result.Malformed" in case of a malfomed content
    private Result ConsumeElementArray() {
        // The previous element ended at a closing brace, so the array is over.
        if(_hasTerminated) {
            return Result.Success;
        }
        if(ConsumeWhitespace() != Result.Success) {
            return Result.Malformed;
        }
        if(_index >= _data.Length) {
            _hasError = true;
            return Result.Malformed;
        }
        // This also covers an empty array; the bracket is left for ConsumeEndArray.
        if(_data[_index] == _TokenEndArray) {
            return Result.Success;
        }
        return Result.Missing;
    }

    // Consumes a closing square brace and the topmost trailing value separator
    // If succesful returns "true"
    private bool ConsumeEndArray() {
        Result result = ConsumeToken( _TokenEndArray, true );
        if(result != Result.Success) {
            return false;
        }
        result = ConsumeToken( _TokenValueSeparator, false );
        if(result == Result.Malformed) {
            return false;
        }
        // No comma after the bracket marks this array as the last in its container.
        _hasTerminated = (result == Result.Missing);
        return true;
    }

}
