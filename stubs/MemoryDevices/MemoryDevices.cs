/*
 * Stand-in for the live device tree, which on Windows comes from the system's device manager and
 * which these machines lack: devices and device classes built in code and held in memory, so that
 * DeviceSerializer.Serialize has something to save. Only the members the serializer and the
 * example call do work; the others throw NotSupportedException.
 */
using System.Linq;

namespace MemoryDevices
{
    /// <summary>
    /// A property bag with keys of any PropertyKey and values of any type, built with a collection
    /// initializer.
    /// </summary>
    public class MemoryProperties : System.Collections.Generic.Dictionary<IXDEFEN.Devices.PropertyKey, object>, IXDEFEN.Devices.IProperties
    {
        public TValue Value<TValue>(IXDEFEN.Devices.PropertyKey key) => throw new System.NotSupportedException();
        public TValue Value<TValue>(IXDEFEN.Devices.PropertyKey key, TValue defaultValue) => throw new System.NotSupportedException();
    }

    /// <summary>
    /// A device is its property bag and its children, in the order given.
    /// </summary>
    public class MemoryDevice : IXDEFEN.Devices.IDevice
    {
        public MemoryDevice(MemoryProperties properties, params MemoryDevice[] children)
        {
            Properties = properties;
            Children = children;
        }

        public IXDEFEN.Devices.IProperties Properties { get; }

        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> Children { get; }

        public bool TryGetInterface(System.Guid deviceInterfaceClassGuid, out IXDEFEN.Devices.IDeviceInterface result)
        {
            throw new System.NotSupportedException();
        }

        public void RequestEject()
        {
            throw new System.NotSupportedException();
        }

        public void QueryAndRemoveSubtree()
        {
            throw new System.NotSupportedException();
        }

        public string InstanceID => throw new System.NotSupportedException();
        public IXDEFEN.Devices.IDeviceClass Class => throw new System.NotSupportedException();
        public IXDEFEN.Devices.IDevice Parent => throw new System.NotSupportedException();
        public bool IsPresent => throw new System.NotSupportedException();
        public string FriendlyName => throw new System.NotSupportedException();
        public string[] HardwareIDs => throw new System.NotSupportedException();
        public string[] CompatibleHardwareIDs => throw new System.NotSupportedException();
        public IXDEFEN.Devices.DeviceCapabilities Capabilities => throw new System.NotSupportedException();
        public byte[] PhysicalDeviceLocation => throw new System.NotSupportedException();
        public string Manufacturer => throw new System.NotSupportedException();
        public string Model => throw new System.NotSupportedException();
        public IXDEFEN.Devices.DeviceRemovalPolicy RemovalPolicy => throw new System.NotSupportedException();
        public string VendorID => throw new System.NotSupportedException();
        public string ProductID => throw new System.NotSupportedException();
        public string RevisionID => throw new System.NotSupportedException();
    }

    /// <summary>
    /// A class is its GUID and its property bag; its members are found by the provider.
    /// </summary>
    public class MemoryDeviceClass : IXDEFEN.Devices.IDeviceClass
    {
        public MemoryDeviceClass(System.Guid classGuid, MemoryProperties properties)
        {
            ClassGuid = classGuid;
            Properties = properties;
        }

        public System.Guid ClassGuid { get; }

        public IXDEFEN.Devices.IProperties Properties { get; }

        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> Devices => throw new System.NotSupportedException();
    }

    /// <summary>
    /// Serves one tree of devices and a list of classes, the two providers Serialize takes.
    /// </summary>
    public class MemoryDeviceProvider : IXDEFEN.Devices.IDeviceProvider, IXDEFEN.Devices.IDeviceClassProvider
    {
        private readonly MemoryDeviceClass[] _classes;

        public MemoryDeviceProvider(MemoryDevice rootDevice, params MemoryDeviceClass[] classes)
        {
            RootDevice = rootDevice;
            _classes = classes;
        }

        public IXDEFEN.Devices.IDevice RootDevice { get; }

        public event System.EventHandler<IXDEFEN.Devices.DeviceEventArgs> DeviceStarted
        {
            add { throw new System.NotSupportedException(); }
            remove { throw new System.NotSupportedException(); }
        }

        public event System.EventHandler<IXDEFEN.Devices.DeviceEventArgs> DeviceRemoved
        {
            add { throw new System.NotSupportedException(); }
            remove { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Walks the whole tree, as the live provider would, so a class with no member device
        /// gets none.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> GetMembersOfClass(System.Guid deviceClass)
        {
            return SelfAndDescendants(RootDevice)
                .Where(device => device.Properties.TryGetValue(IXDEFEN.Devices.PropertyKeys.DEVPKEY_Device_ClassGuid, out var classGuid)
                    && deviceClass.Equals(classGuid))
                .ToList();
        }

        private static System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> SelfAndDescendants(IXDEFEN.Devices.IDevice device)
        {
            return new[] { device }.Concat(device.Children.SelectMany(SelfAndDescendants));
        }

        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDeviceClass> GetAll()
        {
            return _classes;
        }

        public IXDEFEN.Devices.IDevice TryFindDevice(string instanceID)
        {
            throw new System.NotSupportedException();
        }

        public bool TryGet(string instanceID, out IXDEFEN.Devices.IDevice result)
        {
            throw new System.NotSupportedException();
        }

        public bool TryGet(System.Guid deviceClassGuid, out IXDEFEN.Devices.IDeviceClass result)
        {
            throw new System.NotSupportedException();
        }
    }
}
