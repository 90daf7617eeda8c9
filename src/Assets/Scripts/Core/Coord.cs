/*
 * Stores a latitude/longitude pair that XML serialization reads and writes as attributes, and
 * derives Web Mercator X/Y in metres on request. The serializer skips the projected fields, and
 * they stay stale after a change until UpdateWebMercatorValues runs again.
 */
using System.Xml.Serialization;
using UnityEngine;

public class Coord
{
    [XmlAttribute("latitude")]
    public float Latitude;

    [XmlAttribute("longitude")]
    public float Longitude;

    [XmlIgnore]
    public float WebMercatorX;

    [XmlIgnore]
    public float WebMercatorY;

    public Coord()
    {
        this.Latitude = 0.0f;
        this.Latitude = 0.0f;
    }

    public Coord(float latitude, float longitude)
    {
        this.Latitude = latitude;
        this.Longitude = longitude;
    }

    public void UpdateWebMercatorValues()
    {

        const double degToRad = System.Math.PI / 180;

        double y = this.Latitude * degToRad;
        double sinY = System.Math.Sin(y);

        const double degToRadApprox = 0.017453292519943;
        const double earthRadius = 6378137.0;

        // Spherical Mercator Y = R/2 · ln((1+sin φ)/(1−sin φ)). Latitude 0 gives 0, and at ±90 the
        // ratio is 0 or infinite, so Y is infinite.
        this.WebMercatorY = (float)((earthRadius / 2) * System.Math.Log((1.0 + sinY) / (1.0 - sinY)));

        // Longitude 180 gives about 20,037,508 m.
        this.WebMercatorX = (float)(this.Longitude * degToRadApprox *
                   earthRadius);
    }

    public Vector2 ToVector2()
    {
        // x holds longitude and y holds latitude.
        return new Vector2(Longitude, Latitude);
    }

    public override string ToString()
    {
        string lat = float.IsNaN(this.Latitude) ? "NaN": this.Latitude + "";
        string lon = float.IsNaN(this.Longitude) ? "NaN": this.Longitude + "";
        return "coord : { lat : " + lat + ", long :" + lon + " }";
    }
}
