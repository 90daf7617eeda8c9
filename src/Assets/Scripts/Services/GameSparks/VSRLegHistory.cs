using System.Text;
using GameSparks.Core;

namespace Services.GameSparks
{
	/// <summary>
	/// Last leg that gave VSR points: its name, its end time (ms) and the points won or lost.
	/// </summary>
	public struct VSRLegHistory
	{
		public string legName;
		public long ts;
		public long vsrPoints;

		public VSRLegHistory FromGSData(GSData data)
		{
			if (data == null)
			{
				return default(VSRLegHistory);
			}

			legName = data.GetString("legName");
			ts = data.GetLong("ts") ?? 0;
			vsrPoints = data.GetLong("vsrPoints") ?? 0;
			return this;
		}

		public override string ToString()
		{
			return new StringBuilder("legName: ").Append(legName)
				.Append(", ts: ").Append(ts)
				.Append(", vsrPoints: ").Append(vsrPoints)
				.ToString();
		}
	}
}
