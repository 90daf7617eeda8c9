/*
 * Holds a two-part credit balance, free and player, and reports their sum. The balance can be
 * filled from a JSON-style dictionary or from a GameSparks GSData object. Every loader that reads
 * a valid player value also copies it into Game.Instance.PermanentCredits when a Game instance
 * exists, so loading a balance changes the game's permanent credits as a side effect. Because this
 * is a struct, the loaders that return this hand back a copy of the filled value.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct DataBalance {
    public int free;
    public int player;
    /// <summary>
    /// Negative fields count as zero, so the default free of -1 adds nothing: free -1 with player 5
    /// gives a Total of 5.
    /// </summary>
    public int Total { get { return (Mathf.Max(free, 0) + Mathf.Max(player, 0)); } }

    public DataBalance FromDefault(int freeDefault = -1, int playerDefault = 0) {
        free = freeDefault;
        player = playerDefault;

        return this;
    }

    public bool FromJsonDict(Dictionary<string, object> dictRoot) {
        object obj;

        // This is a strict parse: a missing, null or non-integer entry returns false at once, and
        // int.TryParse leaves that field at 0. A failure on player leaves free already filled.
        if (!dictRoot.TryGetValue ("free", out obj) || (obj == null) || !int.TryParse (obj.ToString (), out free)) {
            return false;
        }

        if (!dictRoot.TryGetValue ("player", out obj) || (obj == null) || !int.TryParse (obj.ToString (), out player)) {
            return false;
        }

        Game game = Game.Instance;
        if (null != game) {
            game.PermanentCredits = player;
        }

        return true;
    }

    public DataBalance FromJsonDictNoCheck(Dictionary<string, object> dictRoot, int freeDefault = -1, int playerDefault = 0) {
        if (null == dictRoot) {
            return FromDefault(freeDefault, playerDefault);
        }

        object obj;

        // Each field falls back to its own default on its own, so a bad free still lets player
        // load and update the game's credits.
        if (!dictRoot.TryGetValue ("free", out obj) || (obj == null) || !int.TryParse (obj.ToString (), out free)) {
            free = freeDefault;
        }

        if (!dictRoot.TryGetValue ("player", out obj) || (obj == null) || !int.TryParse (obj.ToString (), out player)) {
            player = playerDefault;
        } else {
            Game game = Game.Instance;
            if (null != game) {
                game.PermanentCredits = player;
            }
        }

        return this;
    }

    public DataBalance FromGSData(GameSparks.Core.GSData gsData, int freeDefault = -1, int playerDefault = -1) {
        if (null == gsData) {
            return FromDefault (-1, 0);
        }

        int? val = gsData.GetInt ("free");
        free = (val.HasValue) ? val.Value : freeDefault;

        val = gsData.GetInt ("player");
        if (val.HasValue) {
            player = val.Value;
            Game game = Game.Instance;
            if (null != game) {
                game.PermanentCredits = player;
            }
        } else {
            player = playerDefault;
        }

        return this;
    }

    public override string ToString() {
        StringBuilder stringB = new StringBuilder("Balance: ")
                    .Append(" [Free: " + free + "], ")
                    .Append(" [Player: " + player + "], ")
                    .Append(" [Total: " + Total + "]");

        return stringB.ToString();
    }
}
