// Stand-in for PlayFab's PlayFabError and PlayFabErrorCode (client SDK, not rebuilt): the error a
// failed call hands to its error callback, with PlayFab's error names for the failures the stand-in
// server gives.
using System;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Success, InvalidParams, AccountNotFound, InvalidUsername, InvalidPassword, UsernameNotAvailable,
        InvalidUsernameOrPassword, NotAuthenticated, NameNotAvailable, ItemNotFound, InsufficientFunds,
        InvalidVirtualCurrency, WrongVirtualCurrency, WrongPrice, NoRemainingUses, UsersAlreadyFriends,
        CloudScriptNotFound
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport()
        {
            return Error + ": " + ErrorMessage;
        }
    }

    /// <summary>Thrown inside the stand-in server; the client API turns it into the error callback.</summary>
    public class PlayFabException : Exception
    {
        public readonly PlayFabError error;

        public PlayFabException(PlayFabErrorCode a_code, string a_message) : base(a_message)
        {
            error = new PlayFabError { Error = a_code, ErrorMessage = a_message };
        }
    }
}
