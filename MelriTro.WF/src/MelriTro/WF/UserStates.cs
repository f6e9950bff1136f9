namespace MelriTro.WF
{
    /// <summary>
    /// Values of a user record's State.
    /// </summary>
    public static class UserStates
    {
        public const short Active = 0;
    }
}
