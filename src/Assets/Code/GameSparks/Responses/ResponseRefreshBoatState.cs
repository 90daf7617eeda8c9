/*
 * Parses a boat refresh reply into the boat's state and its list of boat actions. The reply needs
 * a passing result code and a boatState object; otherwise boatState ends null and actions empty.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseRefreshBoatState : ResponseBase<ResponseRefreshBoatState>
	{
		public DataBoatState boatState;
		public List<BoatAction> actions = new List<BoatAction>();
		public string StackTrace;

		public ResponseRefreshBoatState()
			: base("scriptData", true)
		{
		}

		public override ResponseRefreshBoatState FromDefault()
		{
			actions = new List<BoatAction>();
			boatState = null;
			return this;
		}

		public override ResponseRefreshBoatState FromJsonDict(Dictionary<string, object> dictRoot)
		{
			boatState = new DataBoatState();
			if (CheckRC(dictRoot) == false ||
				dictRoot.ContainsKey("boatState") == false)
			{
				return FromDefault();
			}

			boatState.FromJsonDict(dictRoot["boatState"] as Dictionary<string, object>);

			// A missing or non-array boatActions entry gives an empty list, so after a successful
			// parse actions never holds a previous reply's entries.
			if (dictRoot.ContainsKey("boatActions"))
			{
				List<object> entries = dictRoot["boatActions"] as List<object>;
				if (entries != null)
				{
					actions = BoatActionServerFormat.FromBoatActionsDictListToBoatActionsList(entries);
				}
				else
				{
					actions = new List<BoatAction>();
				}
			}
			else
			{
				actions = new List<BoatAction>();
			}

			IsValid = true;
			return this;
		}
	}
}
