namespace MelriTro.SharedInfra.Models
{
    public static class Consts
    {
        /// <summary>
        /// MSXML versions of the stored view renderings; Utils.GetViewFilename names the version 6
        /// rendering apart.
        /// </summary>
        public static class VersionNumbers
        {
            public const int TWO = 2;
            public const int SIX = 6;
        }
    }
}
