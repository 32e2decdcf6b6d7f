namespace RewiredConsts
{
    /// <summary>
    /// Rewired action ids used by the menus; the same ids as InputSystem's.
    /// </summary>
    public static class Action
    {
        public const int HorizontalUI = InputSystem.ActionUIHorizontal;
        public const int PauseAndUIReturn = InputSystem.ActionPause;
    }
}
