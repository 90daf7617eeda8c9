/*
 * Parses a purchase reply into a card deck taken from its cardsBalance object.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponsePurchaseOption : ResponseBase<ResponsePurchaseOption>
	{
		public DataCardDeck deck;

		public ResponsePurchaseOption()
			: base("scriptData", true)
		{
		}

		public override ResponsePurchaseOption FromDefault()
		{
			deck = new DataCardDeck();
			return this;
		}

		public override ResponsePurchaseOption FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			// A fresh deck is created before the key test, so a valid reply without cardsBalance
			// yields an empty deck rather than the previous one.
			deck = new DataCardDeck();
			if (dictRoot.ContainsKey("cardsBalance"))
			{
				deck.FromJsonDict(dictRoot["cardsBalance"] as Dictionary<string, object>);
			}

			IsValid = true;
			return this;
		}
	}
}
