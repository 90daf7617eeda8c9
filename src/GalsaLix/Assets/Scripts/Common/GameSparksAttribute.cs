// This struct manages a pair of key and value to send towards Gamesparks.
public struct GameSparksAttribute
{
    // Brief constructor
    public GameSparksAttribute(string key, object value)
    {
        m_key = key;
        m_value = value;
    }

    // Getters
    public string Key {
        get { return m_key; }
    }
    public object Value {
        get { return m_value; }
    }
    public int ValueInt
    {
        get
        {
            // Only these numeric types pass; bool, string, byte and all other values give -1,
            // which cannot be told apart from a stored -1. Convert.ToInt32 rounds fractions to the
            // nearest even integer (2.5 gives 2, 3.7 gives 4) and throws OverflowException for
            // values outside the int range.
            if (!(m_value is int || m_value is long || m_value is short || m_value is float || m_value is decimal || m_value is double))
            {
                return -1;
            }

            return System.Convert.ToInt32(m_value);
        }
    }
    public long ValueLong {
        get {
            if (!(m_value is int || m_value is long || m_value is short || m_value is float || m_value is decimal || m_value is double)) {
                // Same numeric filter as ValueInt, so a non-numeric value also returns -1 here.
                return -1L;
            }

            return System.Convert.ToInt64(m_value);
        }
    }
    public float ValueFloat {
        get {
            if (!(m_value is int || m_value is long || m_value is short || m_value is float || m_value is decimal || m_value is double)) {
                return -1f;
            }
            return System.Convert.ToSingle(m_value);
        }
    }
    public string ValueString {
        get {
            // Non-string values, numbers included, give null rather than being converted to text.
            if (!(m_value is string)) {
                return null;
            }

            return (string)m_value;
        }
    }

    // Fill in a GamesparksLogEventRequest with attribute data
    public bool SetEventAttribute(ref GameSparks.Api.Requests.LogEventRequest request) {
        // Invalid
        if (request == null || m_key == null || m_value == null) {
            // When any of these is null, the request is left untouched and false is returned.
            return false;
        }

        // Bool
        if (m_value is bool) {
            // A bool is sent as a number: true becomes 1, false becomes 0.
            request.SetEventAttribute(m_key, bool.Parse(m_value.ToString()) ? 1 : 0);
            return true;
        }

        // Int
        if (m_value is int) {
            request.SetEventAttribute(m_key, (int)m_value);
            return true;
        }

        // Long
        if (m_value is long) {
            request.SetEventAttribute(m_key, (long)m_value);
            return true;
        }

        // Float/double/string
        if (m_value is float || m_value is double || m_value is decimal || m_value is string) {
            // These values are sent as text, formatted with the current culture by ToString.
            request.SetEventAttribute(m_key, m_value.ToString());
            return true;
        }

        // Generic dictionary
        if (m_value is GameSparks.Core.GSData) {
            // GSData is wrapped in a GSRequestData before it is attached to the request.
            request.SetEventAttribute(m_key, new GameSparks.Core.GSRequestData((GameSparks.Core.GSData)m_value));
            return true;
        }

        // List of strings
        if (m_value is System.Collections.Generic.List<string>) {
            request.SetEventAttribute(m_key, (System.Collections.Generic.List<string>)m_value);
            return true;
        }

        // List of dictionary
        if (m_value is System.Collections.Generic.List<GameSparks.Core.GSData>) {
            request.SetEventAttribute(m_key, (System.Collections.Generic.List<GameSparks.Core.GSData>)m_value);
            return true;
        }

        // Any other type, such as short or List<int>, is not attached, and false is returned.
        return false;
    }

    // Change content
    public void Set(string key, object value) {
        m_key = key;
        m_value = value;
    }

    // Attributes
    private string m_key;
    /// <summary>
    /// The runtime type of this value decides which branch of SetEventAttribute sends it and which
    /// Value getters return real data.
    /// </summary>
    private object m_value;
}
