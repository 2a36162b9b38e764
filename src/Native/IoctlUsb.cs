/*
 * Builds two USB hub control codes from function numbers, with unknown device type, buffered
 * transfer and any access.
 */
using NativeIO;

namespace DaldeNor.Native
{
    internal static class IoctlUsb
    {
        /// <summary>
        /// Computed once at type initialization; only these two enum members are turned into
        /// control codes.
        /// </summary>
        public static readonly int GET_PORT_CONNECTOR_PROPERTIES = Ioctl.CTL_CODE(NativeIO.FILE_DEVICE.UNKNOWN, (int)IOCTL.GET_PORT_CONNECTOR_PROPERTIES, NativeIO.METHOD.BUFFERED, NativeIO.FILE.ANY_ACCESS);
        public static readonly int GET_HUB_INFORMATION_EX = Ioctl.CTL_CODE(NativeIO.FILE_DEVICE.UNKNOWN, (int)IOCTL.GET_HUB_INFORMATION_EX, NativeIO.METHOD.BUFFERED, NativeIO.FILE.ANY_ACCESS);

        /// <summary>
        /// These are function numbers, not full control codes, so they must go through CTL_CODE
        /// before use. Values run from 258 to 288 with gaps, such as 265 to 270 and 280.
        /// </summary>
        enum IOCTL
        {
            GET_NODE_INFORMATION = 258,
            GET_NODE_CONNECTION_INFORMATION = 259,
            GET_DESCRIPTOR_FROM_NODE_CONNECTION = 260,
            GET_NODE_CONNECTION_NAME = 261,
            DIAG_IGNORE_HUBS_ON = 262,
            DIAG_IGNORE_HUBS_OFF = 263,
            GET_NODE_CONNECTION_DRIVERKEY_NAME = 264,
            GET_HUB_CAPABILITIES = 271,
            GET_NODE_CONNECTION_ATTRIBUTES = 272,
            HUB_CYCLE_PORT = 273,
            GET_NODE_CONNECTION_INFORMATION_EX = 274,
            RESET_HUB = 275,
            GET_HUB_CAPABILITIES_EX = 276,
            GET_HUB_INFORMATION_EX = 277,
            GET_PORT_CONNECTOR_PROPERTIES = 278,
            GET_NODE_CONNECTION_INFORMATION_EX_V2 = 279,
            GET_TRANSPORT_CHARACTERISTICS = 281,
            REGISTER_FOR_TRANSPORT_CHARACTERISTICS_CHANGE = 282,
            NOTIFY_ON_TRANSPORT_CHARACTERISTICS_CHANGE = 283,
            UNREGISTER_FOR_TRANSPORT_CHARACTERISTICS_CHANGE = 284,
            START_TRACKING_FOR_TIME_SYNC = 285,
            GET_FRAME_NUMBER_AND_QPC_FOR_TIME_SYNC = 286,
            STOP_TRACKING_FOR_TIME_SYNC = 287,
            GET_DEVICE_CHARACTERISTICS = 288,
        }
    }
}
