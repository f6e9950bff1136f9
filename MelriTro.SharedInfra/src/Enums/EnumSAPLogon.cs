/*
 * SAPServer is 0 here but 1 in EnumLogonType, so the numbers differ.
 */
namespace MelriTro.SharedInfra.Enums
{
  public enum EnumSAPLogon
    {
        SAPServer = 0,
        SAPLogonGroup,
        None
    }
}
