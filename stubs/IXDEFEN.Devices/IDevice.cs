/*
 * Replacement of the device-access library the serializer is written against, which no registry
 * serves: a device and a device class, with the members the serializer's file types define.
 */
namespace IXDEFEN.Devices
{
    public interface IDevice
    {
        string InstanceID { get; }
        IProperties Properties { get; }
        bool TryGetInterface(System.Guid deviceInterfaceClassGuid, out IDeviceInterface result);
        void RequestEject();
        void QueryAndRemoveSubtree();
        IDeviceClass Class { get; }
        IDevice Parent { get; }
        System.Collections.Generic.IEnumerable<IDevice> Children { get; }
        bool IsPresent { get; }
        string FriendlyName { get; }
        string[] HardwareIDs { get; }
        string[] CompatibleHardwareIDs { get; }
        DeviceCapabilities Capabilities { get; }
        byte[] PhysicalDeviceLocation { get; }
        string Manufacturer { get; }
        string Model { get; }
        DeviceRemovalPolicy RemovalPolicy { get; }
        string VendorID { get; }
        string ProductID { get; }
        string RevisionID { get; }
    }

    public interface IDeviceClass
    {
        System.Guid ClassGuid { get; }
        IProperties Properties { get; }
        System.Collections.Generic.IEnumerable<IDevice> Devices { get; }
    }

    /// <summary>
    /// Only named as a type by the serializer, so it has no members here.
    /// </summary>
    public interface IDeviceInterface
    {
    }

    public enum DeviceCapabilities
    {
    }

    public enum DeviceRemovalPolicy
    {
    }
}
