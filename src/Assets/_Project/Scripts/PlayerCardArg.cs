/*
 * Carries the values a player card needs as one value type; the constructor sets every field, with
 * lastKnownRank defaulting to 0.
 */
using UnityEngine;
using UnityEngine.UI;


public struct PlayerCardArg
{
	public string id;
	public int raceId;
	public int legNum;
	public PlayerBase player;
	public int lastKnownRank;

	public PlayerCardArg(string _id, int _raceId, int _legNum, PlayerBase _player, int _lastKnownRank = 0)
	{
		id = _id;
		raceId = _raceId;
		legNum = _legNum;
		player = _player;

		lastKnownRank = _lastKnownRank;
	}
}
