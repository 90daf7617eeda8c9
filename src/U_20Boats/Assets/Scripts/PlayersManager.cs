/*
 * Keeps the race's players in one list: the local player, opponents and ghosts. Each is found by
 * its user id. Add creates or refreshes a player from a boat state. When a known player arrives
 * under a different type, Add rebuilds it as that type, and SetFollowStatus adds or updates follow
 * flags on opponents. The Me property is kept in step with the list: removing the local player's
 * id clears it, and Clear either drops it or keeps it as the only entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayersManager
{
    private List<PlayerBase> m_players;

    public PlayersManager()
    {
        m_players = new List<PlayerBase>();
    }

    public PlayerMe Me { get; private set; }
    public int NumUsers { get { return m_players.Count; } }
    /// <summary>
    /// Returns the live backing list rather than a copy, so changes made through it change the
    /// manager's contents.
    /// </summary>
    public List<PlayerBase> AllPlayers { get { return m_players; } }
    /// <summary>
    /// Builds a new list on every read by keeping only entries that are PlayerOpponent with
    /// IsFollowee set; AllFollowers and NearPlayers do the same with their own flag.
    /// </summary>
    public List<PlayerOpponent> AllFollowees
    {
        get
        {
            List<PlayerOpponent> _opponents = new List<PlayerOpponent>();
            int count = m_players.Count;
            for (int i = 0; i < count; i++)
            {
                if ((m_players[i] as PlayerOpponent) is PlayerOpponent _opponent && (_opponent).IsFollowee)
                {
                    _opponents.Add((PlayerOpponent)m_players[i]);
                }
            }
            return _opponents;
        }
    }

    public List<PlayerOpponent> AllFollowers
    {
        get
        {
            List<PlayerOpponent> _opponents = new List<PlayerOpponent>();
            int count = m_players.Count;
            for (int i = 0; i < count; i++)
            {
                if ((m_players[i] as PlayerOpponent) is PlayerOpponent _opponent && (_opponent).IsFollower)
                {
                    _opponents.Add((PlayerOpponent)m_players[i]);
                }
            }
            return _opponents;
        }
    }
    
    public List<PlayerOpponent> NearPlayers
    {
        get
        {
            List<PlayerOpponent> _opponents = new List<PlayerOpponent>();
            int count = m_players.Count;
            for (int i = 0; i < count; i++)
            {
                if ((m_players[i] as PlayerOpponent) is PlayerOpponent _opponent && (_opponent).IsNear)
                {
                    _opponents.Add((PlayerOpponent)m_players[i]);
                }
            }
            return _opponents;
        }
    }

    // A boat joining the race's opponents (a followed player's boat)
    public PlayerBase Add(DataBoatState boatState)
    {
        return Add(boatState, PlayerType.Opponent);
    }

    /// <summary>
    /// Returns null without changing anything when boatState or its user id is null. The name comes
    /// from the first non-empty source: the game's player details (only for Me), then displayName,
    /// then boatState.displayName, then realBoatName, and otherwise an empty string.
    /// </summary>
    public PlayerBase Add(DataBoatState boatState, PlayerType playerType, GameObject boatGameObject = null, string displayName = null)
    {
        if (boatState == null) return null;

        string id = boatState._id.user_id;
        if (id == null) return null;

        bool isMyself = (playerType == PlayerType.Me);

        string playerDisplayName = string.Empty;

        Game _gameInstance = Game.Instance;
        DataPlayerDetails playerDetails = _gameInstance != null ? _gameInstance.PlayerDetails : null;
        if (isMyself && playerDetails != null && !string.IsNullOrEmpty (playerDetails.DisplayName))
        {
            playerDisplayName = playerDetails.DisplayName;
        }
        else if (!string.IsNullOrEmpty(displayName))
        {
            playerDisplayName = displayName;
        }
        else if (!string.IsNullOrEmpty(boatState.displayName))
        {
            playerDisplayName = boatState.displayName;
        }
        else if (!string.IsNullOrEmpty(boatState.realBoatName))
        {
            playerDisplayName = boatState.realBoatName;
        }

        // An existing entry with the same id is reused instead of adding a duplicate.
        PlayerBase cur = GetById(id);
        if (cur != null)
        {
            // Si le type du player existant dans le manager est différent de celui défini, on supprime le player existant de la liste
            // Test cas : Un opposant passe en follow
            if (playerType != cur.PlayerType)
            {
                // This removal also clears Me when the id was the local player's, so a Me entry
                // turned into an opponent leaves Me null. A player turned into Me is assigned back
                // to Me just below.
                RemoveById(id);
                if (isMyself)
                {
                    cur = Me = new PlayerMe(cur);
                }
                else if (playerType == PlayerType.Ghost)
                {
                    cur = new PlayerGhost(cur);
                }
                else
                {
                    cur = new PlayerOpponent(cur);
                }
                // The rebuilt player is appended, so it moves to the end of the list rather than
                // keeping its old position.
                m_players.Add(cur);
                cur.Name = playerDisplayName;
                cur.Update(boatState, boatGameObject);
                return cur;
            }
            else
            {
                cur.Name = playerDisplayName;
                cur.Update(boatState, boatGameObject);
                return cur;
            }
        }

        // A new player is built from boatState alone and appended; unlike the update paths, Update
        // is not called here.
        if (isMyself)
        {
            cur = Me = new PlayerMe(boatState, null);
        }
        else if (playerType == PlayerType.Ghost)
        {
            cur = new PlayerGhost(boatState);
        }
        else
        {
            cur = new PlayerOpponent(boatState, false);
        }

        cur.Name = playerDisplayName;
        m_players.Add(cur);

        return cur;
    }

    /// <summary>
    /// Returns false when the id is not in the list. When shouldDestroyBoat is set, the player's
    /// boat GameObject is destroyed and its reference cleared before the entry is removed.
    /// </summary>
    public bool RemoveById(string id, bool shouldDestroyBoat = false)
    {
        int index = GetIndexById(id);
        if (index < 0)
        {
            return false;
        }

        if (Me != null && Me.Id == id)
        {
            Me = null;
        }

        if (shouldDestroyBoat)
        {
            PlayerBase player = m_players[index];
            if (player != null && player.BoatGameObject != null)
            {
                GameObject.Destroy(player.BoatGameObject);
                player.BoatGameObject = null;
            }
        }

        m_players.RemoveAt(index);

        return true;
    }

    /// <summary>
    /// A null ids array gives a count of zero, and ids that are not in the list are skipped because
    /// RemoveById simply returns false for them.
    /// </summary>
    public void RemovePlayers(bool shouldDestroyBoats = false, params string[] ids)
    {
        int count = ids != null ? ids.Length : 0;
        for (int i = 0; i < count; i++)
        {
            RemoveById(ids[i], shouldDestroyBoats);
        }
    }

    /// <summary>
    /// Every listed player's boat is destroyed first, the local player's included when it is in the
    /// list.
    /// </summary>
    public void Clear(bool removeEveryOneButMe = false)
    {
        foreach (PlayerBase p in m_players)
        {
            if (p.BoatGameObject != null)
            {
                GameObject.Destroy(p.BoatGameObject);
                p.BoatGameObject = null;
            }
        }

        m_players.Clear();

        // With removeEveryOneButMe, Me is reset by its own Clear and becomes the list's only entry
        // again.
        if (removeEveryOneButMe)
        {
            Me.Clear();
            m_players.Add(Me);
        }
        else
        {
            Me = null;
        }
    }

    /// <summary>
    /// Linear search that returns the first match and skips null entries; gives null when the id is
    /// absent.
    /// </summary>
    public PlayerBase GetById(string id)
    {
        foreach (PlayerBase p in m_players)
        {
            if (p != null && p.Id == id) return p;
        }

        return null;
    }

    /// <summary>
    /// Same search as GetById but returns the position, or -1 when the id is absent, which
    /// RemoveById relies on.
    /// </summary>
    public int GetIndexById(string id)
    {
        PlayerBase element;

        int count = m_players.Count;
        for (int i = 0; i < count; i++)
        {
            element = m_players[i];
            if (element != null && element.Id == id) return i;
        }

        return -1;
    }

    /// <summary>
    /// The ref parameter lets the untracked branch hand the caller the newly added opponent in
    /// place of the object passed in. In the tracked branch, the caller's reference is left
    /// unchanged and the stored entry is the one that gets updated.
    /// </summary>
    public bool SetFollowStatus(ref PlayerBase player, bool isFollower, bool isFollowee)
    {
        if (player == null)
        {
            Debug.LogWarning("[SetFollowStatus] passed players is null".ColorTo("ffce00ff"));
            return false;
        }

        PlayerBase currentPlayer = GetById(player.Id);

        // s'il n'existe pas on l'ajoute
        if (currentPlayer == null)
        {
            player = Add(player.BoatState, PlayerType.Opponent, player.BoatGameObject) as PlayerOpponent;
            player.IsFollowee = isFollowee;
            player.IsFollower = isFollower;
            return true;
        }

        // s'il existe on check son type
        else
        {
            // si on essaie de rajouter un follow sur le joueur actuel, il y a une incohérence qq part
            if (currentPlayer.PlayerType == PlayerType.Me)
            {
                Debug.LogWarningFormat("[SetFollowStatus] Player with id {0} is current player!".ColorTo("ffce00ff"), player.Id);
                return false;
            }

            // si anciennement c'était un ghost ou un opponent alors on modifie son followee
            ((PlayerOpponent)currentPlayer).IsFollowee = isFollowee;
            ((PlayerOpponent)currentPlayer).IsFollower = isFollower;
            return true;
        }
    }
}
