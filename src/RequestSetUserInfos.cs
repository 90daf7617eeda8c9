using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace Services.GameSparks {
    public class RequestSetUserInfos : RequestBase<ResponseSetUserInfos> {
        public RequestSetUserInfos(Action<ResponseSetUserInfos> callback, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("User_SetInfos", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        /// <summary>
        /// mise a jour des informations de l'utilisateur
        /// </summary>
        /// <param name="callback">Callback appelé après l'envoi de la requete</param>
        /// <param name="userInfos">structure des informations de l'utilisateur</param>
        /// <param name="RCErrorHandler">Callback en cas d'erreur RabbitCatcher</param>
        /// <param name="GSErrorHandler">Callback en cas d'erreur GameSparks</param>
        /// <returns></returns>
        public static RequestSetUserInfos Call(Action<ResponseSetUserInfos> callback, UserInfos userInfos, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null) {
            GSData infos = userInfos.ToGSData();
            if (infos == null) {
                return null;
            }

            return new RequestSetUserInfos(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("infos", infos));
        }

        /// <summary>
        /// mise a jour du nom d'utilisateur
        /// </summary>
        /// <param name="callback">Callback appelé après l'envoi de la requete</param>
        /// <param name="newAccount">compte jamais creé</param>
        /// <param name="newUserName">le nouveau nom d'utilisateur</param>
        /// <param name="RCErrorHandler">Callback en cas d'erreur RabbitCatcher</param>
        /// <param name="GSErrorHandler">Callback en cas d'erreur GameSparks</param>
        /// <returns></returns>
        public static RequestSetUserInfos Call(Action<ResponseSetUserInfos> callback, bool newAccount, string newUserName, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null) {
            GSData infos = new GSData(new Dictionary<string, object> { { newAccount ? "first_display_name" : "new_display_name", newUserName } });
            return new RequestSetUserInfos(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("infos", infos));
        }

        /// <summary>
        /// mise a jour de la langue de l'utilisateur
        /// </summary>
        /// <param name="callback">Callback appelé après l'envoi de la requete</param>
        /// <param name="RCErrorHandler">Callback en cas d'erreur RabbitCatcher</param>
        /// <param name="GSErrorHandler">Callback en cas d'erreur GameSparks</param>
        /// <returns></returns>
        public static RequestSetUserInfos CallForLang(Action<ResponseSetUserInfos> callback, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null) {
            Game game = Game.Instance;
            PlayerPreferences preferences = (game != null) ? game.Preferences : null;
            string langCode = (preferences != null) ? preferences.Language : null;
            if (!Languages.isApproved(langCode)) {
                return null;
            }

            GSData infos = new GSData(new Dictionary<string, object> { { "language_code", langCode.ToUpper() } });
            return new RequestSetUserInfos(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("infos", infos));
        }

    }
}
