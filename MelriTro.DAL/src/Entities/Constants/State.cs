namespace MelriTro.DAL.Entities.Constants
{
    /// <summary>
    /// Row state of libraries (FrLibrary.State): 0 active, 1 inactive.
    /// </summary>
    public enum State : byte
    {
        Active = 0,
        InActive = 1
    }
}
