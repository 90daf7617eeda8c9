using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks {
    /// <summary>
    /// Builds the request for the server event "User_SendPasswordEmail", which the Call summary
    /// describes as resending the password by mail.
    /// </summary>
    public class RequestSignUpWithMail : RequestBase<ResponseSignUpWithMail>
    {
        public RequestSignUpWithMail(Action<ResponseSignUpWithMail> callback, Action<ResponseSignUpWithMail> RCErrorHandler = null, Action<ResponseSignUpWithMail> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("User_SendPasswordEmail", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        /// <summary>
        /// Demande de renvoi du password par mail
        /// </summary>
        /// <param name="callback">Callback appelé après l'envoi de la requete</param>
        /// <param name="email">L'email pour recevoir le nouveau mot de passe</param>
        /// <param name="lang">la langue du serveur.</param>
        /// <param name="RCErrorHandler">Callback en cas d'erreur RabbitCatcher</param>
        /// <param name="GSErrorHandler">Callback en cas d'erreur GameSparks</param>
        /// <returns></returns>
        public static RequestSignUpWithMail Call(Action<ResponseSignUpWithMail> callback, string email, string lang = "FR", Action<ResponseSignUpWithMail> RCErrorHandler = null, Action<ResponseSignUpWithMail> GSErrorHandler = null) {
            // The email is sent as given, with no null or empty check. The lang value defaults to
            // "FR" and is sent under the key "languageCode".
            return new RequestSignUpWithMail (callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute ("email", email),
                new GameSparksAttribute ("languageCode", lang));
        }
    }
}
