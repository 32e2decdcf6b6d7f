/// <summary>
/// Adds no members of its own, so all behaviour comes from SettingsUI.
/// </summary>
public class AudioOptionsMenu : SettingsUI
{
}
