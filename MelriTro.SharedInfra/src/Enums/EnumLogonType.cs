/*
 * SAPServer 1, SAPLogonGroup 2, None 3 and AutoDetectRFCSwitch 4, with no 0 member.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumLogonType
    {
        SAPServer = 1,
        SAPLogonGroup,
        None,
        AutoDetectRFCSwitch = 4
    }
}
