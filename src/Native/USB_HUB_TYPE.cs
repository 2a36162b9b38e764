/*
 * Hub kinds numbered from 1, so zero matches no named member.
 */
namespace DaldeNor.Native
{
    enum USB_HUB_TYPE
    {
        UsbRootHub = 1,
        Usb20Hub = 2,
        Usb30Hub = 3
    }
}
