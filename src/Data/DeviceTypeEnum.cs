/*
 * Device types, with zero reserved for Invalid.
 */
namespace DormeVex.Data
{
    public enum DeviceTypeEnum
    {
        Invalid = 0,
        DAC4 = 1,
        DAC5 = 2,
        DMA = 3,
        EPC = 4,
        OPHAT = 5,
    }
}
