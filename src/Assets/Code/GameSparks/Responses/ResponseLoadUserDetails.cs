/*
 * Parses the load-user-details reply straight from the GameSparks typed response rather than from
 * a JSON dictionary. It builds DataPlayerDetails from the whole response once both checks pass.
 */
using GameSparks.Core;

using System;
using System.Text;

namespace Services.GameSparks
{
	[Serializable]
	public class ResponseLoadUserDetails : ResponseBase<ResponseLoadUserDetails>
	{
		#region public properties
		//------------------------------------------------------------
		public DataPlayerDetails playerDetails;

		#endregion
		////------------------------------------------------------------
		////------------------------------------------------------------
		#region constructor - destructor
		public ResponseLoadUserDetails() : base("scriptData", true)
		{
		}
		#endregion
		////------------------------------------------------------------
		////------------------------------------------------------------
		#region overrides
		public override ResponseLoadUserDetails FromEventResponse(GSTypedResponse eventResponse)
		{
			// RCError.HasError is cleared before the two checks run, so a value left from earlier
			// use of this instance is not reported for this response.
			RCError.HasError = false;
			if (!CheckResponse(eventResponse))
			{
				return FromDefault();
			}

			if (!CheckRC(eventResponse))
			{
				return FromDefault();
			}

			IsValid = true;
			playerDetails = new DataPlayerDetails(eventResponse);
			return this;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("ResponseLoadUserDetails: ");
			// The string concatenation calls ToString on playerDetails, or adds nothing when it is
			// null.
			sb.Append("PlayerDetails: " + playerDetails);
			return sb.ToString();
		}
		#endregion
	} // class ResponseLoadUserDetails

} // namespace Services.GameSparks
