/*
 * Each test builds a tree in the in-memory stand-in, saves it with DeviceSerializer.Serialize to a
 * temporary file and reads it back with DeviceSerializer.Deserialize.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Devices.Tests
{
    public sealed class DeviceSerializerTests : System.IDisposable
    {
        private static readonly IXDEFEN.Devices.PropertyKey InstanceId = IXDEFEN.Devices.PropertyKeys.DEVPKEY_Device_InstanceId;
        private static readonly IXDEFEN.Devices.PropertyKey ClassGuid = IXDEFEN.Devices.PropertyKeys.DEVPKEY_Device_ClassGuid;
        private static readonly System.Guid Category = new System.Guid("6b1e3f2a-8d4c-4e7b-9a55-0c2d7f9e1b34");

        private readonly string _filePath = System.IO.Path.GetTempFileName();

        public void Dispose()
        {
            System.IO.File.Delete(_filePath);
        }

        private IXDEFEN.Devices.IDeviceProvider SaveAndLoad(MemoryDevices.MemoryDevice rootDevice, params MemoryDevices.MemoryDeviceClass[] classes)
        {
            var provider = new MemoryDevices.MemoryDeviceProvider(rootDevice, classes);

            DeviceSerializer.Serialize(provider, provider, _filePath);

            return DeviceSerializer.Deserialize(_filePath);
        }

        private static MemoryDevices.MemoryDevice Device(string instanceID, params MemoryDevices.MemoryDevice[] children)
        {
            return new MemoryDevices.MemoryDevice(new MemoryDevices.MemoryProperties { [InstanceId] = instanceID }, children);
        }

        private static MemoryDevices.MemoryDevice Device(string instanceID, System.Guid classGuid, params MemoryDevices.MemoryDevice[] children)
        {
            return new MemoryDevices.MemoryDevice(new MemoryDevices.MemoryProperties { [InstanceId] = instanceID, [ClassGuid] = classGuid }, children);
        }

        [Fact]
        public void TreeIsLoadedWithItsOrderAndParents()
        {
            var root = SaveAndLoad(Device("root", Device("first", Device("grandchild")), Device("second"))).RootDevice;

            Assert.Equal("root", root.InstanceID);
            Assert.Null(root.Parent);
            Assert.Equal(new[] { "first", "second" }, root.Children.Select(device => device.InstanceID));

            var first = root.Children.First();
            var grandchild = Assert.Single(first.Children);

            Assert.Equal("grandchild", grandchild.InstanceID);
            Assert.Empty(grandchild.Children);
            Assert.Empty(root.Children.Last().Children);
            Assert.Equal("first", grandchild.Parent.InstanceID);
            Assert.Equal("root", first.Parent.InstanceID);
        }

        [Fact]
        public void PropertyValuesOfEachWrittenTypeReadBackEqualAndOfTheSameType()
        {
            var values = new object[]
            {
                "two\r\nlines", System.Guid.NewGuid(), 1.0 / 3, (sbyte) -5, (byte) 200, (ushort) 65000, (short) -300,
                4000000000u, -70000, ulong.MaxValue, long.MinValue, true,
                new System.DateTime(2021, 4, 4, 12, 30, 15, 250, System.DateTimeKind.Utc), new byte[] { 0x0a, 0xff }, new[] { "a", "b c" }
            };
            var properties = new MemoryDevices.MemoryProperties();

            for (var index = 0; index < values.Length; index++)
            {
                properties[new IXDEFEN.Devices.PropertyKey(Category, (uint) index)] = values[index];
            }

            // Saved where the decimal separator is a comma and the minus sign is U+2212, read back
            // elsewhere.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("sv-SE");

            var loaded = SaveAndLoad(new MemoryDevices.MemoryDevice(properties)).RootDevice.Properties;

            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            for (var index = 0; index < values.Length; index++)
            {
                var value = loaded[new IXDEFEN.Devices.PropertyKey(Category, (uint) index)];

                Assert.IsType(values[index].GetType(), value);
                Assert.Equal(values[index], value);
            }

            Assert.Equal(System.DateTimeKind.Utc, ((System.DateTime) loaded[new IXDEFEN.Devices.PropertyKey(Category, 12)]).Kind);
        }

        [Fact]
        public void DeviceFindsItsClassAndClassListsItsMembersAtAnyDepth()
        {
            var usedClass = System.Guid.NewGuid();
            var unusedClass = System.Guid.NewGuid();
            var className = new IXDEFEN.Devices.PropertyKey(Category, 2);

            var root = SaveAndLoad(
                Device("root", Device("member", usedClass), Device("other", Device("deep member", usedClass))),
                new MemoryDevices.MemoryDeviceClass(unusedClass, new MemoryDevices.MemoryProperties { [className] = "unused" }),
                new MemoryDevices.MemoryDeviceClass(usedClass, new MemoryDevices.MemoryProperties { [className] = "used" })).RootDevice;

            var deviceClass = root.Children.First().Class;

            Assert.Equal(usedClass, deviceClass.ClassGuid);
            Assert.Equal("used", deviceClass.Properties[className]);
            Assert.Equal(new[] { "member", "deep member" }, deviceClass.Devices.Select(device => device.InstanceID));
            Assert.Null(root.Class);

            using (var gzip = new System.IO.Compression.GZipStream(System.IO.File.OpenRead(_filePath), System.IO.Compression.CompressionMode.Decompress))
            {
                var writtenClasses = XDocument.Load(gzip).Descendants().Attributes("ClassGuid")
                    .Select(attribute => System.Guid.Parse(attribute.Value));

                Assert.Equal(new[] { usedClass }, writtenClasses);
            }
        }

        [Fact]
        public void MissingKeyThrowsFromTheIndexerAndInstanceIDButNotFromTheTryLookups()
        {
            var missing = new IXDEFEN.Devices.PropertyKey(Category, 1);
            var device = SaveAndLoad(new MemoryDevices.MemoryDevice(new MemoryDevices.MemoryProperties())).RootDevice;

            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => device.Properties[missing]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => device.InstanceID);
            Assert.False(device.Properties.TryGetValue(missing, out _));
            Assert.Null(device.Properties.Value<string>(missing));
            Assert.Equal(7, device.Properties.Value(missing, 7));
        }

        [Fact]
        public void ValueOfATypeWithoutABranchIsListedButThrowsWhenRead()
        {
            var key = new IXDEFEN.Devices.PropertyKey(Category, 1);
            var properties = SaveAndLoad(new MemoryDevices.MemoryDevice(new MemoryDevices.MemoryProperties { [key] = 1.5f })).RootDevice.Properties;

            Assert.Contains(key, properties.Keys);
            Assert.Throws<System.NotSupportedException>(() => properties[key]);
        }
    }
}
