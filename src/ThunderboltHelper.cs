/*
 * TryGetUUID returns null for every device passed to it.
 */
using Devices;

namespace DaldeNor
{
    static class ThunderboltHelper
    {
        public static string TryGetUUID(IDevice ancestorOrSelfDevice)
        {
            return null;
        }
    }
}
