// Stand-in for the Steamworks.NET library: the Steam client is never there, so sign-in and the licence check always fail.
namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>No user is signed in, so there is no name.</summary>
        public static string GetPersonaName()
        {
            return "";
        }

        /// <summary>There is no overlay to open.</summary>
        public static void ActivateGameOverlayToWebPage(string url)
        {
        }
    }

    public static class SteamApps
    {
        /// <summary>No game language is known without the client.</summary>
        public static string GetCurrentGameLanguage()
        {
            return "";
        }
    }
}
