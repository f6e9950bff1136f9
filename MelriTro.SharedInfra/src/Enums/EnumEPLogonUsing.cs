/*
 * UserCredentials is 1 and SPNego 2, with no member for 0.
 */
namespace MelriTro.SharedInfra.Enums
{
  public enum EnumEPLogonUsing
    {
        UserCredentials = 1,
        SPNego 
    }
}
