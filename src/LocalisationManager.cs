/*
 * On Awake, stores the game language reported by Steam in the static SystemLanguage, provided
 * Steam has initialized. Otherwise the field keeps its previous value, which is empty unless an
 * earlier instance set it. SteamLanguages holds the lower-case names in the same form that call
 * returns, such as "english" or "schinese".
 */
using UnityEngine;

public class LocalisationManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and keeps its value across scene loads.
    /// </summary>
    public static string SystemLanguage = string.Empty;

    public string[] SteamLanguages = { "brazilian",
                                     "bulgarian",
                                     "czech",
                                     "danish",
                                     "dutch",
                                     "english",
                                     "finnish",
                                     "french",
                                     "german",
                                     "greek",
                                     "hungarian",
                                     "italian",
                                     "japanese",
                                     "koreana",
                                     "norwegian",
                                     "polish",
                                     "portuguese",
                                     "romanian",
                                     "russian",
                                     "schinese",
                                     "spanish",
                                     "swedish",
                                     "tchinese",
                                     "thai",
                                     "turkish",
                                     "ukrainian" };

	void Awake()
	{
        // Reading the language before Steam has initialized is skipped, so callers must handle an
        // empty value.
        if (SteamManager.Initialized)
        {
            SystemLanguage = Steamworks.SteamApps.GetCurrentGameLanguage();
        }
	}
}
