/*
 * XML-mapped user id and name; setting Name also stores a filtered copy in DisplayedName, which
 * like ShouldDisplay is left out of XML.
 */
using System.Xml.Serialization;

public class BoatReference {
    [XmlIgnore]
    public string DisplayedName;

    [XmlAttribute("id_user")]
    public int UserId;

    [XmlIgnore]
    public bool ShouldDisplay;

    private string m_name;

    [XmlElement("pseudo")]
    public string Name {
        get {
            return m_name;
        }
        set
        {
            m_name = value;
            DisplayedName = VRStringUtils.FilterString(value);
        }
    }

    public BoatReference()
    {
    }

    public BoatReference(int userId = 0, string name = null)
    {
        UserId = userId;
        // Assigning through the property fills DisplayedName as well.
        Name = name;
    }
};
