/*
 * Parses the community-message reply into the CommunityMessage entries that can be shown right
 * now. The Messages list is created once and cleared on each parse. Each "communityMessages" entry
 * goes through CommunityMessage.FromJsonDict. Only entries that pass its IsValid time-and-text
 * check are kept, and the response is valid only when at least one remains.
 */
using System.Collections.Generic;

namespace Services.GameSparks {
	public class ResponseGetCommunityMessages : ResponseBase<ResponseGetCommunityMessages> {

		public ResponseGetCommunityMessages() : base("scriptData", true) { }

		public List<CommunityMessage> Messages = new List<CommunityMessage>();

		public override ResponseGetCommunityMessages FromDefault() {
			this.Messages.Clear();
			return this;
		}

		public override ResponseGetCommunityMessages FromJsonDict( Dictionary<string,object> dictRoot ){
			if( !this.CheckRC(dictRoot) ) {
				return this.FromDefault();
			}

			this.Messages.Clear();

			if( dictRoot.TryGetValue("communityMessages",out object tokenValue) ) {
				List<object> results = tokenValue as List<object>;
				if( results != null ) {
					int resultsCount = results.Count;
					if( resultsCount > 0 ) {
						CommunityMessage message;
						for( int i = 0 ; i < resultsCount ; i++ ) {
							// Entries that are not dictionaries arrive as null, parse to defaults
							// and are then dropped by the IsValid check.
							message = new CommunityMessage().FromJsonDict(results[i] as Dictionary<string,object>);
							if( message.IsValid ) {
								this.Messages.Add(message);
							}
						}
					}
				}
			}

			// Unlike the other responses, passing the RC check alone is not enough; an empty
			// result leaves the response invalid.
			this.IsValid = this.Messages.Count > 0;
			return this;
		}
	}
}
