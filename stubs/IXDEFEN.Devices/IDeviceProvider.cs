/*
 * Replacement of the device-access library the serializer is written against, which no registry
 * serves: the providers of devices and device classes, with the members the serializer's file
 * providers define.
 */
namespace IXDEFEN.Devices
{
    public interface IDeviceProvider
    {
        event System.EventHandler<DeviceEventArgs> DeviceStarted;
        event System.EventHandler<DeviceEventArgs> DeviceRemoved;
        IDevice TryFindDevice(string instanceID);
        System.Collections.Generic.IEnumerable<IDevice> GetMembersOfClass(System.Guid deviceClass);
        bool TryGet(string instanceID, out IDevice result);
        IDevice RootDevice { get; }
    }

    public interface IDeviceClassProvider
    {
        System.Collections.Generic.IEnumerable<IDeviceClass> GetAll();
        bool TryGet(System.Guid deviceClassGuid, out IDeviceClass result);
    }

    /// <summary>
    /// Only named as a type by the serializer, so it has no members here.
    /// </summary>
    public class DeviceEventArgs : System.EventArgs
    {
    }
}
