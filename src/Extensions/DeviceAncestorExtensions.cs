/*
 * Parent-chain searches over device nodes; each walk starts at the parent, so a node is never its
 * own ancestor.
 */
using System;
using Devices;

namespace DaldeNor.Extensions
{
    public static class DeviceAncestorExtensions
    {
        public static bool IsAncestorOf(this IDevice potentialAncestor, IDevice device)
        {
            return device.TryFindFirstAncestorDevice(d => d.Equals(potentialAncestor)) != null;
        }

        public static bool IsSelfOrAncestorOf(this IDevice potentialAncestor, IDevice device)
        {
            return device.Equals(potentialAncestor) || device.TryFindFirstAncestorDevice(d => d.Equals(potentialAncestor)) != null;
        }

        public static IDevice TryFindFirstAncestorDevice(this IDevice device, Func<IDevice, bool> recognizerCallback)
        {
            while ((device = device.Parent) != null)
            {
                if (recognizerCallback(device))
                    return device;
            }

            return null;
        }
        
        /// <summary>
        /// Returns the topmost match, because each found ancestor becomes the start of the next
        /// search. Example: from D with parents C, B, A and matches C and A, the walk finds C, then
        /// A, then nothing, and returns A; it returns null if nothing matches.
        /// </summary>
        public static IDevice TryFindLastAncestorDevice(this IDevice device, Func<IDevice, bool> recognizerCallback)
        {
            IDevice last = null;

            while ((device = device.TryFindFirstAncestorDevice(recognizerCallback)) != null)
                last = device;

            return last;
        }
    }
}
