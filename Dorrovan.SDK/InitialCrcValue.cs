/*
 * Starting CRC register values; the transfer code here uses Zeros.
 */
namespace Dorrovan.SDK
{
    enum InitialCrcValue
    {
        Zeros, 
        NonZero1 = 0xffff, 
        NonZero2 = 0x1D0F
    }
}
