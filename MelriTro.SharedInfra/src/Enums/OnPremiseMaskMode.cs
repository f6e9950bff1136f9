/*
 * Single-bit values, so modes can be combined with |; for example, Workgroup | Enterprise is 0x6,
 * and Undefined is 0.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum OnPremiseMaskMode : int
    {
        ConnectOnly = 0x1,
        Workgroup = 0x2,
        Enterprise = 0x4,
        LMSOnly = 0x8,
        O365Enterprise = 0x10,
        O365Workgroup = 0x20,
        Undefined = 0x0
    }
}
