/// <summary>
/// Cheat flags switched by the sandbox's world buttons; every level load turns them all off.
/// </summary>
public class CheatsManager
{
    public static bool AlwaysKOKick;
    public static bool EnemiesIgnorePlayer;
    public static bool EnemiesKillEachother;
    public static bool Invincibility;
    public static bool UnbreakableWeapons;
    public static bool UnlimitedPower;

    public static void ResetToDefaults()
    {
        AlwaysKOKick = false;
        EnemiesIgnorePlayer = false;
        EnemiesKillEachother = false;
        Invincibility = false;
        UnbreakableWeapons = false;
        UnlimitedPower = false;
    }
}
