/// <summary>
/// Action ids named as the controls help lists them; the same ids as InputSystem's.
/// </summary>
public static class InputAction
{
    /// <summary>
    /// The kick.
    /// </summary>
    public const int Action = InputSystem.ActionKick;
    /// <summary>
    /// Drops the weapon.
    /// </summary>
    public const int Throw = InputSystem.ActionDrop;
    /// <summary>
    /// Held to charge a throw.
    /// </summary>
    public const int ThrowHold = InputSystem.ActionThrow;
    public const int Pickup = InputSystem.ActionPickUp;
    public const int Power = InputSystem.ActionPower;
    public const int Attack = InputSystem.ActionAttack;
    public const int BlockHold = InputSystem.ActionBlock;
    public const int Jump = InputSystem.ActionJump;
    public const int Crouch = InputSystem.ActionCrouch;
    public const int Run = InputSystem.ActionRun;
}
