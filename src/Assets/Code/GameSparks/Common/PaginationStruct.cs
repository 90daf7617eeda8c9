/*
 * Holds the paging state of a server list reply. FromJsonDict fills five fields from a decoded
 * JSON dictionary, and each key that is missing, null or unparsable gets 0 or false. ToString
 * prints the fields, or a [NULL] marker. Because this is a struct, FromDefault and FromJsonDict
 * change the value they are called on and return a copy of it.
 */
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;

public struct PaginationStruct
{
	/// <summary>
	/// The value counts as empty whenever pagesCount is 0, even if the other fields are set, so a
	/// reply with zero pages prints as [NULL].
	/// </summary>
	public bool IsNull { get { return pagesCount == 0; } }

	public int pagesCount;
	public int pageNumber;
	public int pageSize;
	public bool hasNextPage;
	public bool hasPreviousPage;

	////------------------------------------------------------------
	public PaginationStruct FromDefault()
	{
		pagesCount = 0;
		pageNumber = 0;
		pageSize = 0;
		hasNextPage = false;
		hasPreviousPage = false;
		// Returns a copy of the reset struct, so a caller working on a temporary must keep the
		// return value.
		return this;
	}
	////------------------------------------------------------------
	public PaginationStruct FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (dictRoot == null)
		{
			return FromDefault();
		}

		object oTmp;
		// Each value is parsed from its ToString text. A boxed long 3 or the string "3" gives 3,
		// while "3.5" fails and leaves 0.
		if (!dictRoot.TryGetValue("pagesCount", out oTmp) || oTmp == null || !int.TryParse(oTmp.ToString(), out pagesCount))
		{
			pagesCount = 0;
		}

		if (!dictRoot.TryGetValue("pageNumber", out oTmp) || oTmp == null || !int.TryParse(oTmp.ToString(), out pageNumber))
		{
			pageNumber = 0;
		}

		if (!dictRoot.TryGetValue("pageSize", out oTmp) || oTmp == null || !int.TryParse(oTmp.ToString(), out pageSize))
		{
			pageSize = 0;
		}

		if (!dictRoot.TryGetValue("hasNextPage", out oTmp) || oTmp == null || !bool.TryParse(oTmp.ToString(), out hasNextPage))
		{
			hasNextPage = false;
		}

		if (!dictRoot.TryGetValue("hasPreviousPage", out oTmp) || oTmp == null || !bool.TryParse(oTmp.ToString(), out hasPreviousPage))
		{
			hasPreviousPage = false;
		}

		return this;
	} // FromJsonDict()
	////------------------------------------------------------------
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder("PaginationInfo: ");
		if (IsNull)
		{
			sb.Append(" [NULL] ");
		}
		else
		{
			sb.Append(
				"pagesCount: ").Append(pagesCount).Append(
				", pageNumber: ").Append(pageNumber).Append(
				", pageSize: ").Append(pageSize).Append(
				", hasNextPage: ").Append(hasNextPage).Append(
				", hasPreviousPage: ").Append(hasPreviousPage);
		}
		return sb.ToString();
	} // ToString()
	////------------------------------------------------------------
}
