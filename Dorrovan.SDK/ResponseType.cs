/*
 * Labels the kinds of reply data, from images to messages.
 */
namespace Dorrovan.SDK
{
    public enum ResponseType
    {
        Image,
        ErrorMessage, 
        BarCodeImage,
        RAW,
        Message,
        END
    }
}
