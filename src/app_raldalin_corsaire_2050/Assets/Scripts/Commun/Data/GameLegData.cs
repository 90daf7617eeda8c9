/*
 * Turns decoded JSON dictionaries into the serializable layout of a race leg: start, end, course
 * points, checkpoints, ice limits and option prices. LegInfos.FromJsonDict reads each section and
 * hands nested objects to the FromJsonDict of their own type, with Pos.FromJsonDict used for every
 * coordinate. Each FromJsonDict writes into the instance it is called on and returns that
 * instance, or null when a required key is missing or unparsable, so callers parse into a fresh
 * instance and keep the returned value. A missing required entry fails its parent, invalid items
 * inside lists are skipped, and optional fields fall back to defaults.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
/// <summary>
/// Contenu d'un checkpoint
/// </summary>
public struct CheckpointInfos
{
    /// <summary>
    /// Identifiant du checkpoint
    /// </summary>
    public int id;

    /// <summary>
    /// Groupe du checkpoint
    /// </summary>
    public int group;

    /// <summary>
    /// Position de la première bouée ou coté de la ligne
    /// </summary>
    public Pos start;

    /// <summary>
    /// Position de la second bouée ou coté de la ligne
    /// </summary>
    public Pos end;

    /// <summary>
    /// Indique si le CP doit être croisé ou non pour que le moteur soit coupé
    /// </summary>
    public bool engine;

    /// <summary>
    /// Type d'affichage du CP
    /// </summary>
    public Display display;

    /// <summary>
    /// Coté de la ligne à passer
    /// </summary>
    public Side side;

    /// <summary>
    /// Copie le CP en cours
    /// </summary>
    /// <returns>Copie du CP en cours</returns>
    public CheckpointInfos Copy()
    {
        // Endpoints go through Pos.Copy rather than plain assignment; the int, bool and enum
        // fields are copied by value.
        return new CheckpointInfos()
        {
            id = id,
            group = group,
            start = start.Copy(),
            end = end.Copy(),
            engine = engine,
            display = display,
            side = side
        };
    }

    /// <summary>
    /// Obtient le coté opposé à celui des infos courantes
    /// </summary>
    public Side InvertedSide
    {
        get
        {
            // none has no opposite, so it maps to itself.
            if (side == Side.none)
                return Side.none;
            // port and stbd swap, e.g. port gives stbd.
            return (side == Side.stbd ? Side.port : Side.stbd);
        }
    }

    /// <summary>
    /// Obtient le segment associé au checkpoint
    /// </summary>
    public CoordSegment Segment
    {
        get
        {
            // A new segment is built from the two endpoints on every read, so edits to start or
            // end show up on the next read.
            return new CoordSegment(start.ToVector2(), end.ToVector2());
        }
    }

    /// <summary>
    /// Fills this struct's own fields and returns it, or null when the entry is unusable. id,
    /// group, start and end are required, and so is either engine being true or display naming a
    /// known value; side is optional. Because a struct is mutated, call it on a fresh instance, as
    /// LegInfos does with new CheckpointInfos(), and use the returned value.
    /// </summary>
    public CheckpointInfos? FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return null;
        object obj;
        // Values go through ToString then int.TryParse, so a boxed number and a numeric string
        // such as "3" are both accepted; anything else rejects the checkpoint.
        if (!dictRoot.TryGetValue("id", out obj) || obj == null ||
            !int.TryParse(obj.ToString(), out id))
            return null;
        if (!dictRoot.TryGetValue("group", out obj) || obj == null ||
            !int.TryParse(obj.ToString(), out group))
            return null;
        // A missing or unparsable flag becomes false rather than a failure; a boxed true prints as
        // "True", which bool.TryParse accepts.
        if (!dictRoot.TryGetValue("engine", out obj) || obj == null ||
            !bool.TryParse(obj.ToString(), out engine))
            engine = false;
        display = Display.none;
        // Defaults to none; only a non-empty text that matches a member name can change it.
        if (dictRoot.TryGetValue("display", out obj) && obj != null)
        {
            String strValue = obj.ToString();
            if (strValue.Length > 0)
            {
                // Enum.GetValues returns an untyped Array, so it is copied into a Display array
                // before each member's name is compared.
                Array values = Enum.GetValues(typeof(Display));
                int length = values.Length;
                Display[] vals = new Display[length];
                Array.Copy(values, vals, length);
                for (int i = 0 ; i < length ; ++i)
                {
                    // The comparison is exact and case-sensitive: "gate" gives Display.gate, while
                    // "Gate" or an unknown word leaves display at none.
                    if (strValue.Equals(vals[i].ToString()))
                    {
                        display = vals[i];
                        break;
                    }
                }
            }
        }
        // An entry that neither cuts the engine nor is displayed is dropped: engine false with
        // display none returns null, while engine true with display none is kept.
        if (!engine && display == Display.none)
            return null;
        Pos? pos;
        // A missing key, a value that is not a dictionary (the as cast yields null) or a Pos that
        // fails to parse rejects the checkpoint.
        if (!dictRoot.TryGetValue("start", out obj) || !(pos = new Pos().FromJsonDict(obj as Dictionary<string, object>)).HasValue)
            return null;
        start = pos.Value;
        if (!dictRoot.TryGetValue("end", out obj) || !(pos = new Pos().FromJsonDict(obj as Dictionary<string, object>)).HasValue)
            return null;
        end = pos.Value;
        // side uses the same exact-name lookup as display and defaults to none, so an unknown side
        // never rejects the checkpoint.
        side = Side.none;
        if (dictRoot.TryGetValue("side", out obj) && obj != null)
        {
            String strValue = obj.ToString();
            if (strValue.Length > 0)
            {
                Array values = Enum.GetValues(typeof(Side));
                int length = values.Length;
                Side[] vals = new Side[length];
                Array.Copy(values, vals, length);
                for (int i = 0 ; i < length ; ++i)
                {
                    if (strValue.Equals(vals[i].ToString()))
                    {
                        side = vals[i];
                        break;
                    }
                }
            }
        }
        obj = null;
        // Returning this boxes a copy into the nullable, so later changes to the instance that was
        // parsed into do not reach the returned value.
        return this;
    }

    public override string ToString()
    {
        return ((new StringBuilder("{ ")).AppendFormat(
                "id : {0}, group : {1}, start : {2}, end : {3}, engine : {4}, display : {5}, side : {6}",
                id, group, start, end, engine, display, side)
            .Append(" }")).ToString();
    }

    /// <summary>
    /// Member names double as the text accepted for the display key.
    /// </summary>
    public enum Display
    {
        none,
        buoy,
        gate
    }

    /// <summary>
    /// Member names double as the text accepted for the side key; InvertedSide swaps port and stbd.
    /// </summary>
    public enum Side
    {
        none,
        port,
        stbd
    }
}

[Serializable]
/// <summary>
/// Détails de la topologie de course
/// </summary>
public class LegInfos
{
    /// <summary>
    /// Nom de la course
    /// </summary>
    public string name;

    /// <summary>
    /// Départ
    /// </summary>
    public Start start;

    /// <summary>
    /// Arrivée
    /// </summary>
    public End end;

    /// <summary>
    /// Points du parcours
    /// </summary>
    public List<Pos> course;

    /// <summary>
    /// CPs de la course
    /// </summary>
    public List<CheckpointInfos> checkpoints;

    /// <summary>
    /// Limites glacière
    /// </summary>
    public IceLimits ice_limits;

    /// <summary>
    /// Timestamp de la dernière donnée modifiée dans l'objet en cours
    /// </summary>
    public long lastUpdateTS;

    /// <summary>
    /// Price for gale/squally
    /// </summary>
    public DataOptions options;

    /// <summary>
    /// Builds a new list on every read; a null course gives an empty list.
    /// </summary>
    public List<Vector2> CourseCoords
    {
        get
        {
            List<Vector2> coords = new List<Vector2>();
            int length = course?.Count ?? 0;
            for (int i = 0 ; i < length ; ++i)
                coords.Add(course[i].ToVector2());
            return coords;
        }
    }

    /// <summary>
    /// start and end are required and are parsed in that order; start is stored before end is
    /// checked, so a failure on end returns null with the new start already written. Every other
    /// section is optional.
    /// </summary>
    public LegInfos FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return null;
        
        object objStart;
        // The assignment inside the condition stores the parsed value directly; on an End instance
        // the End version of FromJsonDict runs, which also reads radius.
        if (!dictRoot.TryGetValue("start", out objStart) ||
            (start = new Start().FromJsonDict(objStart as Dictionary<string, object>)) == null)
        {
            objStart = null;
            return null;
        }
        if (!dictRoot.TryGetValue("end", out objStart) ||
            (end = new End().FromJsonDict(objStart as Dictionary<string, object>)) == null)
        {
            objStart = null;
            return null;
        }

        // course is always replaced by a new list, so a missing, non-list or empty entry leaves it
        // empty, never null and never holding earlier contents.
        course = new List<Pos>();
        List<object> courseList;
        int length;
        if (dictRoot.TryGetValue("course", out objStart) &&
            (courseList = objStart as List<object>) != null &&
            (length = courseList.Count) > 0)
        {
            Pos? pos;
            for (int i = 0 ; i < length ; ++i)
            {
                // Items that are not dictionaries or fail Pos parsing are skipped, so course can
                // be shorter than the JSON array.
                pos = new Pos().FromJsonDict(courseList[i] as Dictionary<string, object>);
                if (!pos.HasValue)
                    continue;
                course.Add(pos.Value); 
            }
        }

        // Replaced by a new list for the same reason as course.
        checkpoints = new List<CheckpointInfos>();
        if (dictRoot.TryGetValue("checkpoints", out objStart) &&
            (courseList = objStart as List<object>) != null &&
            (length = courseList.Count) > 0)
        {
            CheckpointInfos? checkpoint;
            for (int i = 0 ; i < length ; ++i)
            {
                // Entries rejected by CheckpointInfos.FromJsonDict, such as one with engine false
                // and no display, are left out.
                checkpoint = new CheckpointInfos().FromJsonDict(courseList[i] as Dictionary<string, object>);
                if (!checkpoint.HasValue)
                    continue;
                checkpoints.Add(checkpoint.Value);
            }
        }
        // Orders checkpoints by ascending group; List.Sort is not stable, so checkpoints sharing a
        // group may not keep their JSON order.
        checkpoints.Sort(delegate(CheckpointInfos ci1, CheckpointInfos ci2)
        {
            // Comparing group 3 with group 1 returns 2, a positive value, so the group 1
            // checkpoint is placed first.
            return ci1.group - ci2.group;
        });

        // ice_limits is a struct field, so its FromJsonDict or FromDefault changes the field in
        // place and the returned copy can be ignored; a missing or null entry gives empty north
        // and south lists.
        if (dictRoot.TryGetValue("ice_limits", out objStart) && objStart != null)
            ice_limits.FromJsonDict(objStart as Dictionary<string, object>);
        else
            ice_limits.FromDefault();

        // A new DataOptions is created on every parse, and its values come from optionPrices only
        // when that key exists.
        options = new DataOptions();
        if (dictRoot.ContainsKey("optionPrices")) {
            options.FromJsonDict(dictRoot["optionPrices"] as Dictionary<string, object>);
        }

        objStart = null;
        courseList = null;
        return this;
    }

    public override string ToString()
    {
        StringBuilder sb = (new StringBuilder("{ ")).AppendFormat(
                "name : {0}, start : {1}, end : {2}, course : [", name, start, end);
        int length = (course?.Count ?? 0);
        for (int i = 0 ; i < length ; ++i)
        {
            if (i > 0)
                sb.Append(", ");
            sb.Append(course[i].ToString());
        }
        // The options text is written right after the course items, before the bracket that closes
        // the course list.
        sb.AppendFormat(" Options: {0}", options.ToString());

        return (sb.AppendFormat("], checkpoints : {0}, ice_limits : {1}", checkpoints, ice_limits).Append(" }")).ToString();
    }


    [Serializable]
    public class Start
    {
        public float lat;
        public float lon;
        public string name;
        public long date;
        public float heading;

        public Vector2 Coords
        {
            get
            {
                // x holds longitude and y latitude.
                return new Vector2(lon, lat);
            }
        }

        /// <summary>
        /// lat and lon are required and return null when missing or unparsable; name, date and
        /// heading fall back to an empty string, 0 and 0. Returns this on success.
        /// </summary>
        public Start FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (dictRoot == null)
                return null;
            object obj;
            if (!dictRoot.TryGetValue("lat", out obj) || obj == null || !float.TryParse(obj.ToString(), out lat))
                return null;
            if (!dictRoot.TryGetValue("lon", out obj) || obj == null || !float.TryParse(obj.ToString(), out lon))
                return null;
            name = dictRoot.TryGetValue("name", out obj) && obj != null ? obj.ToString() : String.Empty;
            if (!dictRoot.TryGetValue("date", out obj) || obj == null || !long.TryParse(obj.ToString(), out date))
                date = 0;
            if (!dictRoot.TryGetValue("heading", out obj) || obj == null || !float.TryParse(obj.ToString(), out heading))
                heading = 0f;
            obj = null;
            return this;
        }

        public override string ToString()
        {
            return ((new StringBuilder("{ ")).AppendFormat(
                    "lat : {0}, lon : {1}, name : {2}, date : {3}, heading : {4}",
                    lat, lon, name, date, heading).Append(" }")).ToString();
        }
    }

    [Serializable]
    public class End : Start
    {
        public float radius;

        /// <summary>
        /// new hides rather than overrides, so a call through a Start-typed reference runs only the
        /// base parser and leaves radius unchanged.
        /// </summary>
        public new End FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // The base fields are parsed first, so a bad lat or lon returns null before radius is
            // read.
            if(base.FromJsonDict(dictRoot) == null)
                return null;
            object obj;
            // A missing or unparsable radius becomes 0 rather than a failure.
            if (!dictRoot.TryGetValue("radius", out obj) || obj == null || !float.TryParse(obj.ToString(), out radius))
                radius = 0f;
            obj = null;
            return this;
        }

        public override string ToString()
        {
            return ((new StringBuilder("{ ")).AppendFormat(
                    "lat : {0}, lon : {1}, name : {2}, date : {3}, heading : {4}, radius : {5}",
                    lat, lon, name, date, heading, radius).Append(" }")).ToString();
        }
    }

    /// <summary>
    /// Holds the northern and southern ice boundaries as point lists.
    /// </summary>
    [Serializable]
    public struct IceLimits
    {
        public List<Pos> north;
        public List<Pos> south;

        /// <summary>
        /// Sets both lists to new empty lists and returns a copy of the struct.
        /// </summary>
        public IceLimits FromDefault()
        {
            north = new List<Pos>();
            south = new List<Pos>();
            return this;
        }

        /// <summary>
        /// Builds a new list on every read; a null north gives an empty list.
        /// </summary>
        public List<Vector2> NorthPoints
        {
            get
            {
                List<Vector2> points = new List<Vector2>();
                int length = (north?.Count ?? 0);
                for (int i = 0 ; i < length ; ++i)
                    points.Add(north[i].ToVector2());
                return points;
            }
        }

        /// <summary>
        /// Same conversion as NorthPoints, for the south list.
        /// </summary>
        public List<Vector2> SouthPoints
        {
            get
            {
                List<Vector2> points = new List<Vector2>();
                int length = (south?.Count ?? 0);
                for (int i = 0 ; i < length ; ++i)
                    points.Add(south[i].ToVector2());
                return points;
            }
        }

        public IceLimits FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary falls back to empty limits instead of null, so ice limits never
            // fail the leg.
            if (dictRoot == null)
                return FromDefault();
            
            // Both lists are recreated before reading, so a missing side ends up empty instead of
            // keeping earlier points.
            north = new List<Pos>();
            south = new List<Pos>();
            object objIce;
            List<object> iceList;
            int length;
            if (dictRoot.TryGetValue("north", out objIce) &&
                (iceList = objIce as List<object>) != null &&
                (length = iceList.Count) > 0)
            {
                Pos? pos;
                for(int i = 0; i < length; ++i)
                {
                    // Points that are not dictionaries or fail Pos parsing are skipped.
                    pos = new Pos().FromJsonDict(iceList[i] as Dictionary<string, object>);
                    if (!pos.HasValue)
                        continue;
                    north.Add(pos.Value);
                }
            }

            if (dictRoot.TryGetValue("south", out objIce) &&
                (iceList = objIce as List<object>) != null &&
                (length = iceList.Count) > 0)
            {
                Pos? pos;
                for (int i = 0 ; i < length ; ++i)
                {
                    pos = new Pos().FromJsonDict(iceList[i] as Dictionary<string, object>);
                    if (!pos.HasValue)
                        continue;
                    south.Add(pos.Value);
                }
            }

            iceList = null;
            objIce = null;
            return this;
        }

        /// <summary>
        /// Fills new lists with Pos.Copy of each point, so adding or removing points on the copy
        /// leaves this instance's lists unchanged; a null list is copied as an empty one.
        /// </summary>
        public IceLimits Copy()
        {
            IceLimits lim = new IceLimits();
            lim.north = new List<Pos>();
            lim.south = new List<Pos>();
            int length = (north?.Count ?? 0);
            for (int i = 0 ; i < length ; ++i)
                lim.north.Add(north[i].Copy());
            length = (south?.Count ?? 0);
            for (int i = 0 ; i < length ; ++i)
                lim.south.Add(south[i].Copy());
            return lim;
        }

        /// <summary>
        /// Writes the north points, then the south points, each separated by commas.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = (new StringBuilder("{ north ["));
            int length = (north?.Count ?? 0);
            for (int i = 0 ; i < length ; ++i)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(north[i].ToString());
            }
            sb.Append("], south : [");
            length = (south?.Count ?? 0);
            for (int i = 0 ; i < length ; ++i)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(south[i].ToString());
            }
            return (sb.Append("] }")).ToString();
        }
    }
}
