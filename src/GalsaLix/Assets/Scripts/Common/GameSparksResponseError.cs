// Attributes managing error when receiving responses from GameSparks.
public struct GameSparksResponseError {
    // Sub type
    public enum TypeSub { // Const mirroring GameSparks sub error returned type
        UNKNOWN = 0,
        OK = 1,
        KO = 2,
        ERR101 = 3,
        ERR102 = 4,
        ERR103 = 5,
        ERR104 = 6,
        ERR105 = 7,
        ERR106 = 8,
        ERR107 = 9,
        ERR108 = 10,
        ERR109 = 11,
        ERR110 = 12,
        ERR111 = 13,
        ERR112 = 14,
        ERR113 = 15,
        ERR114 = 16,
        ERR115 = 17,
        ERR666 = 18,
        ERR201 = 19,
        ERR202 = 20,
        ERR203 = 21,
        ERR204 = 22,
        ERR205 = 23,
        ERR206 = 24,
        ERR207 = 25,
        ERR208 = 26,
        ERR209 = 27,
        ERR210 = 28
    };

    // Main type
    public enum TypeMain { // Const mirroring game main error type
        NONE = 0,
        RC = 1
    }

    // Error types
    public TypeMain MainType;
    public TypeSub Type;

    // Constructors
    public GameSparksResponseError(TypeMain mainType, TypeSub subType = TypeSub.UNKNOWN, string msg = null) {
        MainType = mainType;
        Type = subType;
        m_msg = msg;
    }
    public GameSparksResponseError(TypeMain mainType, string subTypeStr = null, string msg = null) {
        MainType = mainType;
        Type = _GetSubTypeFromString(subTypeStr);
        m_msg = msg;
    }
    public static GameSparksResponseError MakeNoError() {
        return new GameSparksResponseError() { MainType = TypeMain.RC, Type = TypeSub.OK };
    }

    // String to sub type
    private static TypeSub _GetSubTypeFromString(string subTypeStr) {
        // Empty
        if (string.IsNullOrEmpty(subTypeStr)) {
            return TypeSub.UNKNOWN;
        }

        // Default to upper case
        subTypeStr = subTypeStr.ToUpper().Trim();

        // Find sub match
        System.Array types = System.Enum.GetValues(typeof(TypeSub));
        int typesCount = types.Length;
        TypeSub[] allTypes = new TypeSub[typesCount];
        System.Array.Copy(types, allTypes, typesCount);
        foreach (TypeSub type in allTypes) {
            if (subTypeStr.Equals(type.ToString())) {
                return type;
            }
        }

        // No match, return unknown
        return TypeSub.UNKNOWN;
    }

    // Flag to know if there is an error
    public bool HasError {
        // Getter
        get {
            return Type != TypeSub.OK;
        }
        // Setter
        set {
            if (value == (Type != TypeSub.OK)) {
                return;
            }
            if (!value) {
                MainType = TypeMain.NONE;
                Type = TypeSub.OK;
            } else {
                MainType = TypeMain.RC;
                Type = TypeSub.KO;
            }
        }
    }

    // Associated message
    public string Message {
        // Getter
        get {
            // Empty message
            if (Type == TypeSub.OK) {
                return string.Empty;
            }

            // No default value
            if (m_msg == null) {
                m_msg = string.Empty;
            }

            // Get localized message
            Game game = Game.Instance;
            Localizator localizator = game != null ? game.Localizator : null;
            System.Text.StringBuilder builder = new System.Text.StringBuilder("gamesparks.errors.").Append(_LocalizationType);
            return localizator != null ? localizator.GetLoc(builder.ToString(), m_msg) : m_msg;
        }
    }

    // Attributes
    private string m_msg;

    // Localization type string for this error
    private string _LocalizationType {
        get {
            if (MainType != TypeMain.RC ||
                 Type == TypeSub.KO ||
                 Type == TypeSub.OK ||
                 Type == TypeSub.UNKNOWN) {
                return "ERR000";
            }
            return Type.ToString();
        }
    }
}
