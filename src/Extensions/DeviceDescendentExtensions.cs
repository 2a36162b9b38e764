/*
 * Searches a device's direct children or its whole subtree for the first node matching a
 * predicate.
 */
using System;
using System.Linq;
using Devices;

namespace DaldeNor.Extensions
{
    static class DeviceDescendentExtensions
    {
        /// <summary>
        /// Depth-first pre-order: each child is tested and then its subtree searched before the
        /// next sibling; the starting node itself is never tested.
        /// </summary>
        public static IDevice Descendent(this IDevice device, Func<IDevice, bool> predicate)
        {
            foreach (var child in device.Children)
            {
                if (predicate(child))
                    return child;

                var descendent = child.Descendent(predicate);
                if (descendent != null)
                    return descendent;
            }

            return null;
        }

        public static bool HasDescendent(this IDevice device, Func<IDevice, bool> predicate) => device.Descendent(predicate) != null;

        /// <summary>
        /// Direct children only.
        /// </summary>
        public static IDevice Child(this IDevice device, Func<IDevice, bool> predicate)
        {
            return device.Children.FirstOrDefault(child => predicate(child));
        }

        public static bool HasChild(this IDevice device, Func<IDevice, bool> predicate) => device.Child(predicate) != null;
    }
}
