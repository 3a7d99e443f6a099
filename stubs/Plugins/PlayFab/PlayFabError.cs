// Stand-in for the PlayFab client SDK: the error a call answers with, its codes, and the title settings.
using System.Collections.Generic;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown,
        AccountNotFound,
        NotAuthenticated,
        ItemNotFound,
        CloudScriptNotFound,
        InvalidReceipt,
        AccountAlreadyLinked,
        LinkedAccountAlreadyClaimed,
        FacebookAPIError,
        InvalidGoogleToken
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public PlayFabError(PlayFabErrorCode error, string message)
        {
            Error = error;
            ErrorMessage = message;
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId = "local";
    }
}
