using System.Collections.Generic;
using System.Text;

namespace Services.GameSparks
{
	/// <summary>
	/// VSR ranking (LDB_GetVSRRank): the general ranking's players, best first.
	/// </summary>
	public class ResponseGetVSRRank : ResponseBase<ResponseGetVSRRank>
	{
		public List<VSRRank> genRank = new List<VSRRank>();

		public ResponseGetVSRRank() : base("scriptData", true)
		{
		}

		public override ResponseGetVSRRank FromDefault()
		{
			genRank = new List<VSRRank>();
			return this;
		}

		public override ResponseGetVSRRank FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			genRank = new List<VSRRank>();
			object obj;
			List<object> list = dictRoot.TryGetValue("genRank", out obj) ? obj as List<object> : null;
			if (list != null)
			{
				foreach (object item in list)
				{
					Dictionary<string, object> dictItem = item as Dictionary<string, object>;
					if (dictItem != null)
					{
						genRank.Add(new VSRRank().FromJsonDict(dictItem));
					}
				}
			}

			IsValid = true;
			return this;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("VSR ranking: ");
			foreach (VSRRank rank in genRank) sb.Append("-- ").Append(rank);
			return sb.ToString();
		}
	}
}
