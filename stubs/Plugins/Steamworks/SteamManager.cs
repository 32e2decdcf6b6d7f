// Stand-in for the Steamworks.NET SteamManager: Steam never initialises, and nothing can make it.

public static class SteamManager
{
    public static bool Initialized
    {
        get { return false; }
    }
}
