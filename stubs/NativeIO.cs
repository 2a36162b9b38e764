/*
 * Stand-in for the native device I/O library: Windows' control code formula, unmanaged buffers and
 * device files. No device answers a path here but a stand-in registered under it, whose requests
 * go to a function of the control code and the input and output buffers.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NativeIO
{
    public enum FILE_DEVICE
    {
        UNKNOWN = 0x22
    }

    public enum METHOD
    {
        BUFFERED = 0
    }

    public enum FILE
    {
        ANY_ACCESS = 0,
        READ_ACCESS = 1
    }

    public static class Ioctl
    {
        public static int CTL_CODE(FILE_DEVICE deviceType, int function, METHOD method, FILE access)
        {
            return ((int)deviceType << 16) | ((int)access << 14) | (function << 2) | (int)method;
        }
    }

    public sealed class HGlobal : IDisposable
    {
        HGlobal(IntPtr handle)
        {
            Handle = handle;
        }

        public static HGlobal Alloc(int size) => new HGlobal(Marshal.AllocHGlobal(size));

        public IntPtr Handle { get; private set; }

        public T PtrToStructure<T>(int offset) => Marshal.PtrToStructure<T>(Handle + offset);

        public void StructureToPtr<T>(T value, int offset) => Marshal.StructureToPtr(value, Handle + offset, false);

        public void Dispose()
        {
            Marshal.FreeHGlobal(Handle);
            Handle = IntPtr.Zero;
        }
    }

    public sealed class NativeFile : IDisposable
    {
        [Flags]
        public enum DeviceAccess
        {
            None = 0,
            ANY_ACCESS = 1,
            READ_ACCESS = 2
        }

        /// <summary>
        /// The stand-in devices by path; a device answers a request with true once it has written
        /// its reply, or refuses it with false.
        /// </summary>
        static readonly ConcurrentDictionary<string, Func<int, HGlobal, HGlobal, bool>> _devices = new ConcurrentDictionary<string, Func<int, HGlobal, HGlobal, bool>>();

        readonly Func<int, HGlobal, HGlobal, bool> _device;

        NativeFile(Func<int, HGlobal, HGlobal, bool> device)
        {
            _device = device;
        }

        /// <summary>
        /// A later registration under the same path replaces the earlier; null leaves nothing
        /// answering there.
        /// </summary>
        public static void Register(string path, Func<int, HGlobal, HGlobal, bool> device) => _devices[path] = device;

        public static NativeFile TryOpenDevice(string path, DeviceAccess access)
        {
            return _devices.TryGetValue(path, out var device) && device != null ? new NativeFile(device) : null;
        }

        /// <summary>
        /// Throws ERROR_FILE_NOT_FOUND when nothing answers at the path.
        /// </summary>
        public static NativeFile OpenDevice(string path, DeviceAccess access) => TryOpenDevice(path, access) ?? throw new Win32Exception(2);

        public bool TryDeviceIoControl(int ioctl, HGlobal input, HGlobal output) => _device(ioctl, input, output);

        /// <summary>
        /// Throws ERROR_INVALID_FUNCTION when the device refuses the request.
        /// </summary>
        public void DeviceIoControl(int ioctl, HGlobal input, HGlobal output)
        {
            if (!TryDeviceIoControl(ioctl, input, output))
                throw new Win32Exception(1);
        }

        public TOut DeviceIoControl<TIn, TOut>(int ioctl, TIn input)
        {
            using (var inputBuffer = HGlobal.Alloc(Marshal.SizeOf<TIn>()))
            using (var outputBuffer = HGlobal.Alloc(Marshal.SizeOf<TOut>()))
            {
                inputBuffer.StructureToPtr(input, 0);
                DeviceIoControl(ioctl, inputBuffer, outputBuffer);
                return outputBuffer.PtrToStructure<TOut>(0);
            }
        }

        public void Dispose()
        {
        }
    }
}
