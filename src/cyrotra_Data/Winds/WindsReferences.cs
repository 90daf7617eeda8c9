/*
 * Holds one wind reference index: export, publish and start timestamps plus a list of lists of
 * ReferenceData entries, each describing a forecast file with its reference, validity and
 * availability times and relative path. FromJson builds it from MiniJSON output, AllPaths flattens
 * the relative paths, and ToString formats everything for logs.
 */
using System.Collections.Generic;

[System.Serializable]
public class WindsReferences
{
	public long export_ts;
	public long export_time;
	public long publish_ts;
	public long publish_time;

	public long start_time;
	public long start_ts;

	public List<List<ReferenceData>> references;

	public WindsReferences()
	{
	}

	/// <summary>
	/// Each numeric field is read by converting the parsed JSON value to a string and then
	/// TryParse, so a value that does not parse is left at 0. A missing key throws from the
	/// dictionary indexer.
	/// </summary>
	public static WindsReferences FromJson(string json)
	{
		var refs = new WindsReferences();

		var dic = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		long.TryParse(dic["export_ts"].ToString(), out refs.export_ts);
		long.TryParse(dic["export_time"].ToString(), out refs.export_time);
		long.TryParse(dic["export_time"].ToString(), out refs.export_time);
		long.TryParse(dic["publish_ts"].ToString(), out refs.publish_ts);
		long.TryParse(dic["publish_time"].ToString(), out refs.publish_time);
		long.TryParse(dic["start_ts"].ToString(), out refs.start_ts);
		long.TryParse(dic["start_time"].ToString(), out refs.start_time);

		refs.references = new List<List<ReferenceData>>();
		// The JSON "references" value is an array of arrays of objects, and the nesting is kept as
		// List<List<ReferenceData>>.
		var lsts = dic["references"] as List<object>;
		foreach (var lst in lsts)
		{
			var rflist = new List<ReferenceData>();
			var listOfDic = lst as List<object>;
			foreach (var dd in listOfDic)
			{
				// Each inner item must be a JSON object, because the cast throws otherwise.
				var d = (Dictionary<string, object>)dd;
				var rd = new ReferenceData();
				rd.reference = d["reference"].ToString();
				long.TryParse(d["reference_ts"].ToString(), out rd.reference_ts);
				long.TryParse(d["valid_ts"].ToString(), out rd.valid_ts);
				rd.valid_time = d["valid_time"].ToString();
				int.TryParse(d["delta_ref"].ToString(), out rd.delta_ref);
				int.TryParse(d["delta"].ToString(), out rd.delta);
				long.TryParse(d["avail_ts"].ToString(), out rd.avail_ts);
				rd.avail_time = d["avail_time"].ToString();
				rd.rel_path = d["rel_path"].ToString();
				rflist.Add(rd);
			}
			refs.references.Add(rflist);
		}
	
		return refs;
	}

	/// <summary>
	/// Builds a new list on each call with every non-empty rel_path in outer then inner order. It
	/// returns an empty list when references is null or empty and skips null inner lists.
	/// </summary>
	public List<string> AllPaths
	{
		get
		{
			List<string> paths = new List<string>();

			int lstsCount = references == null ? 0 : references.Count;
			if (lstsCount == 0)
				return paths;
			{
				for (int i = 0; i < lstsCount; i++)
				{
					var rfs = references[i];
					int rfsCount = rfs == null ? 0 : rfs.Count;
					if (rfsCount == 0)
						continue;							

					for (int j = 0; j < rfsCount; j++)
					{
						var rf = rfs[j];
						if (rf.rel_path == null ||
							rf.rel_path.Length == 0)
						{
							continue;
						}

						paths.Add(rf.rel_path);
					}
				}
			}
			
			return paths;
		}
	}

	/// <summary>
	/// A multi-line text dump that prints "None" for a missing or empty reference list and for each
	/// empty inner list.
	/// </summary>
	public override string ToString()
	{
		string s = "export_ts : " + export_ts +
			"\nexport_time : " + export_time +
			"\npublish_ts : " + publish_ts +
			"\npublish_time : " + publish_time +
			"\nstart_time : " + start_time +
			"\nstart_ts : " + start_ts;

		s += "\nreferences : ";

		int lstsCount = references == null ? 0 : references.Count;
		if (lstsCount == 0)
		{
			s += "None";
			return s;
		}

		{
			for (int i = 0; i < lstsCount; i++)
			{
				// Each inner list is headed by its index so entries can be matched to
				// references[i].
				s += "\n\n[index " + i + "]";
				var rfs = references[i];
				int rfsCount = rfs == null ? 0 : rfs.Count;
				if (rfsCount == 0)
				{
					s += "\nNone";
				}
				else
				{
					for (int j = 0; j < rfsCount; j++)
					{
						var rf = rfs[j];
						s += "\n\t[reference data " + j + "]" 
						   + "\n\tavail_time : " + rf.avail_time
						   + "\n\tavail_ts : " + rf.avail_ts
						   + "\n\tdelta : " + rf.delta
						   + "\n\tdelta_ref : " + rf.delta_ref
						   + "\n\treference : " + rf.reference
						   + "\n\treference_ts : " + rf.reference_ts
						   + "\n\trel_path : " + rf.rel_path
						   + "\n\tvalid_time : " + rf.valid_time
						   + "\n\tvalid_ts : " + rf.valid_ts;
					}
				}
			}
		}

		return s;
	}

	/// <summary>
	/// One forecast entry as read by FromJson; string fields are kept as text, while the *_ts,
	/// delta and delta_ref fields are parsed numbers.
	/// </summary>
	[System.Serializable]
	public struct ReferenceData
	{
		public string reference;
		public long reference_ts;
		public long valid_ts;
		public string valid_time;
		public int delta_ref;
		public int delta;
		public long avail_ts;
		public string avail_time;
		public string rel_path;

		public override string ToString()
		{
			return "\ntavail_time : " + avail_time
				+ "\navail_ts : " + avail_ts
				+ "\ndelta : " + delta
				+ "\ndelta_ref : " + delta_ref
				+ "\nreference : " + reference
				+ "\nreference_ts : " + reference_ts
				+ "\nrel_path : " + rel_path
				+ "\nvalid_time : " + valid_time
				+ "\nvalid_ts : " + valid_ts;
		}
	}
}
