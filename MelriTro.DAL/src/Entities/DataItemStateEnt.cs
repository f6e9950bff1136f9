namespace MelriTro.DAL.Entities
{
    /// <summary>
    /// State of file-info rows (data files, supporting documents); 0 is a new, live row;
    /// 2 marks it for deletion (as solutions are marked).
    /// </summary>
    public enum DataItemStateEnt
    {
        New = 0,
        ToBeDeleted = 2
    }
}
