using System;
using UnityEngine;

namespace Services.GameSparks {
    public class RequestSocialGetPlayers : RequestBase<ResponseSocialGetPlayers>
    {
        public RequestSocialGetPlayers(Action<ResponseSocialGetPlayers> callback, Action<ResponseSocialGetPlayers> RCErrorHandler = null, Action<ResponseSocialGetPlayers> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Social_GetPlayers", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        /// <summary>
        /// Ici on demande les relations sociales
        /// </summary>
        /// <param name="callback">Callback appelé après l'envoi de la requete</param>
        /// <param name="typeRequest">un des 4 types de données, followed, followers, blocked, unread</param>
        /// <param name="RCErrorHandler">Callback en cas d'erreur RabbitCatcher</param>
        /// <param name="GSErrorHandler">Callback en cas d'erreur GameSparks</param>
        /// <returns>tous les joueurs qui sont dans le type de liste specifiée</returns>
        public static RequestSocialGetPlayers Call(Action<ResponseSocialGetPlayers> callback, string typeRequest, int page_number, int page_size, Action<ResponseSocialGetPlayers> RCErrorHandler = null, Action<ResponseSocialGetPlayers> GSErrorHandler = null) {

            // typeRequest must match one of the four listed values exactly. The comparison is
            // ordinal and case-sensitive, so "Followed" is rejected. On rejection only a log is
            // written: the callback is not invoked and null is returned.
            if ((typeRequest == null) || ((typeRequest != "followed") && (typeRequest != "followers") && (typeRequest != "blocked") && (typeRequest != "unread"))) {
                Debug.LogError("[RequestSocialFollowUser][Call] typeRequest is null or not a valid value".ColorTo("ff4000ff"));
                return null;
            }

            // page_number and page_size are forwarded unchecked, so zero or negative values reach
            // the server as they are.
            return new RequestSocialGetPlayers(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("type", typeRequest),
                new GameSparksAttribute("page_number", page_number),
                new GameSparksAttribute("page_size", page_size)
            );
        }
    }

    /// <summary>
    /// Reuses ResponseSocialGetPlayers as its response type, so search results are read like a
    /// player list.
    /// </summary>
    public class RequestSocialSearchUser : RequestBase<ResponseSocialGetPlayers>
    {
        public RequestSocialSearchUser(Action<ResponseSocialGetPlayers> callback, Action<ResponseSocialGetPlayers> RCErrorHandler = null, Action<ResponseSocialGetPlayers> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("User_Search", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        /// <summary>
        /// Ici on demande la recurence entre le string de recherche et les noms d'utilisateurs existant.
        /// </summary>
        /// <param name="callback">Callback appelé après l'envoi de la requete</param>
        /// <param name="searchStr">chaine de saisie utilisateur à chercher par le serveur</param>
        /// <param name="RCErrorHandler">Callback en cas d'erreur RabbitCatcher</param>
        /// <param name="GSErrorHandler">Callback en cas d'erreur GameSparks</param>
        /// <returns>tous les joueurs que le serveur peut trouver en rapport avec le string de recherche</returns>
        public static RequestSocialSearchUser Call(Action<ResponseSocialGetPlayers> callback, string searchStr, Action<ResponseSocialGetPlayers> RCErrorHandler = null, Action<ResponseSocialGetPlayers> GSErrorHandler = null) {

            // The null test must come before Length to avoid a NullReferenceException. Searches
            // under three characters are refused: "ab" returns null, while "abc" is sent. As
            // above, the callback is not called on refusal.
            if ((searchStr == null) || (searchStr == string.Empty) || (searchStr.Length < 3)) {
                Debug.LogError("[RequestSocialSearchUser][Call] user_id is null, empty or too short".ColorTo("ff4000ff"));
                return null;
            }

            return new RequestSocialSearchUser(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("searchString", searchStr));
        }
    }
}
