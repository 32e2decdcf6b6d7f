/// <summary>
/// Action ids of the attack controls WeaponAttack reads; the same ids as InputSystem's.
/// </summary>
public static class InputInfo
{
    public const int FIRE1 = InputSystem.ActionAttack;
    public const int PICK_UP = InputSystem.ActionPickUp;
    public const int BLOCK = InputSystem.ActionBlock;
    public const int THROW = InputSystem.ActionThrow;
    public const int DROP = InputSystem.ActionDrop;
    public const int KICK = InputSystem.ActionKick;
}
