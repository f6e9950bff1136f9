/// <summary>
/// Computes the 32-bit FNV-1a hash of a string's characters, wrapping on overflow; null returns 0.
/// </summary>
internal sealed class HashValueCalc
{
    internal static uint ComputeStringHash(string s)
    {
        uint num = 0U;
        if (s != null)
        {
            num = 2166136261;

            for (int i = 0; i < s.Length; i++)
            {
                num = (((uint)s[i]) ^ num) * 16777619;
            }
        }
        return num;
    }
}
