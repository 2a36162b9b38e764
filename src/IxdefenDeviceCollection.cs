/*
 * Holds the set of recognized units and raises collection and Count notifications on add and
 * remove. Every read or write of the set happens under one lock, and enumeration walks a copy.
 * Events fire only after the lock is released, so handlers may read the collection again without
 * blocking on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Devices;

namespace DaldeNor
{
    public interface IIxdefenDeviceCollection : IReadOnlyCollection<IIxdefenDevice>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public class IxdefenDeviceCollection : IIxdefenDeviceCollection
    {
        readonly object _syncRoot = new object();

        readonly HashSet<IIxdefenDevice> _ixdefenDevices = new HashSet<IIxdefenDevice>();

        internal IxdefenDeviceCollection()
        {
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #region IReadOnlyCollection<IIxdefenDevice>

        public int Count { get { lock (_syncRoot) return _ixdefenDevices.Count; } }

        public IEnumerator<IIxdefenDevice> GetEnumerator()
        {
            // Copies under the lock so callers can iterate while other threads add or remove
            // entries.
            lock (_syncRoot)
                return new List<IIxdefenDevice>(_ixdefenDevices).GetEnumerator();
            }

        #endregion

        #region INotifyCollectionChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        internal bool TryAdd(IIxdefenDevice ixdefenDevice)
        {
            lock (_syncRoot)
            {
                // HashSet rejects an equal unit, so a duplicate add returns false and raises
                // nothing.
                if (!_ixdefenDevices.Add(ixdefenDevice))
                    return false;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ixdefenDevice));
            return true;
        }

        internal bool TryRemove(IDevice device)
        {
            IxdefenDevice ownedDeviceToRemove = null;

            lock (_syncRoot)
            {
                var existingIxdefenDevice = _ixdefenDevices.OfType<IxdefenDevice>().FirstOrDefault(od => od.RootDevices.Contains(device));
                // Only the first unit owning the device as a root is updated, and it leaves the
                // set only once its last root is gone. Example: a unit with two roots loses one,
                // stays listed, and the call returns false, so the caller then also tries port
                // removal.
                if (existingIxdefenDevice != null)
                {
                    existingIxdefenDevice.OnDeviceRemoved(device);

                    if (existingIxdefenDevice.RootDevices.Count() == 0)
                    {
                        _ixdefenDevices.Remove(existingIxdefenDevice);
                        ownedDeviceToRemove = existingIxdefenDevice;
                    }
                }
            }

            if (ownedDeviceToRemove != null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, ownedDeviceToRemove));
            }

            return ownedDeviceToRemove != null;
        }
    }
}
