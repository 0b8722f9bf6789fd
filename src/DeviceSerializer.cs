/*
 * Exposes the save and load entry points and the read-only types that present a loaded XML
 * document through the device interfaces. Saving goes to Writer and loading to Reader, which
 * returns a FileDeviceProvider over the whole in-memory XDocument. Each wrapper keeps only an
 * XElement and the namespace. Parents, children, classes and property values are therefore found
 * by querying the document on every access, and new wrapper objects are built each time. Members
 * for which the document holds no data throw NotSupportedException, so callers navigate from
 * RootDevice through Children, Parent, Class and Properties.
 */
using System.Linq;
using System.Xml.Linq;
using IXDEFEN.Devices;

namespace Devices
{
    public static class DeviceSerializer
    {
        /// <summary>
        /// Namespace of every element Writer emits and of every element name the file types look
        /// up; a file written under a different value yields no matching elements when read.
        /// </summary>
        public const string Namespace = @"http://schemas.vendor.example/deviceexplorer/2021-04-04";

        /// <summary>
        /// Writes the tree below RootDevice plus every class that has members, gzip-compressed, to
        /// filePath; File.Create creates the file or overwrites an existing one.
        /// </summary>
        public static void Serialize(IXDEFEN.Devices.IDeviceProvider deviceSource,
            IXDEFEN.Devices.IDeviceClassProvider deviceClassProvider, string filePath)
        {
            Writer.Write(deviceSource, deviceClassProvider, filePath);
        }

        /// <summary>
        /// The whole file is parsed before this returns, so the provider holds no open file handle
        /// and later changes to the file do not affect it.
        /// </summary>
        public static IXDEFEN.Devices.IDeviceProvider Deserialize(string filePath)
        {
            return Reader.Read(filePath);
        }
    }

    /// <summary>
    /// Device view over one Device element, whose Properties child holds its data and whose
    /// optional nested Devices child holds its children.
    /// </summary>
    internal class FileDevice : IXDEFEN.Devices.IDevice
    {
        private readonly XElement _element;
        private readonly XNamespace _namespace;

        public FileDevice(XElement element, XNamespace @namespace)
        {
            _element = element;
            _namespace = @namespace;

            // Writer always emits a Properties element for each device, so for files it produced
            // this lookup finds one.
            Properties = new FileProperties(element.Element(_namespace + "Properties"), _namespace);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when the element has no instance-ID property,
        /// rather than returning null.
        /// </summary>
        public string InstanceID => (string) Properties[IXDEFEN.Devices.PropertyKeys.DEVPKEY_Device_InstanceId];

        public IXDEFEN.Devices.IProperties Properties { get; }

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

        /// <summary>
        /// The class is found by matching the device's class GUID property against the ClassGuid
        /// attribute of each Class element under the document root.
        /// </summary>
        public IXDEFEN.Devices.IDeviceClass Class {
            get
            {
                var classGuid = Properties.Value<System.Guid?>(IXDEFEN.Devices.PropertyKeys.DEVPKEY_Device_ClassGuid);

                if (classGuid == null)
                {
                    return null;
                }

                // First throws InvalidOperationException if no Class element carries that GUID;
                // Writer writes a class only when the live provider reported members for it.
                return new FileDeviceClass(
                    _element.Document.Root.Element(_namespace + "Classes").Elements(_namespace + "Class").First(classElement =>
                        System.Guid.Parse(classElement.Attribute("ClassGuid").Value) == classGuid), _namespace);
            }
        }

        public IXDEFEN.Devices.IDevice Parent
        {
            get
            {
                // A Device element sits inside a Devices wrapper, which sits either inside the
                // parent Device or, for the root device, directly inside the document root
                // element, so two steps up reach the parent.
                var parentDevice = _element.Parent.Parent;

                // Reaching the document root means this is the root device, which has no parent.
                return parentDevice.Equals(_element.Document.Root) ? null : new FileDevice(parentDevice, _namespace);
            }
        }

        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> Children
        {
            get
            {
                // Writer omits the Devices wrapper for devices without children, so a missing
                // wrapper means an empty list.
                var devices = _element.Element(_namespace + "Devices");

                return devices == null
                    ? new IXDEFEN.Devices.IDevice[] { }
                    : devices.Elements(_namespace + "Device")
                        .Select(deviceElement => (IXDEFEN.Devices.IDevice) new FileDevice(deviceElement, _namespace))
                        .ToList();
            }
        }

        public bool IsPresent => true;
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
    /// Class view over one Class element; its ClassGuid attribute identifies it and its Properties
    /// child holds the class properties.
    /// </summary>
    internal class FileDeviceClass : IXDEFEN.Devices.IDeviceClass
    {
        private readonly XElement _element;
        private readonly XNamespace _namespace;

        public FileDeviceClass(XElement element, XNamespace @namespace)
        {
            _element = element;
            _namespace = @namespace;

            Properties = new FileProperties(element.Element(_namespace + "Properties"), _namespace);
            // Parsed once here, so a malformed attribute fails at construction and Devices
            // compares against the stored value.
            ClassGuid = System.Guid.Parse(element.Attribute("ClassGuid").Value);
        }

        public System.Guid ClassGuid { get; }

        public IXDEFEN.Devices.IProperties Properties { get; }

        /// <summary>
        /// Walks every Device element at any depth and keeps those whose class GUID property equals
        /// this class, so each access scans the whole document. The &amp;&amp; evaluates Guid.Parse
        /// only for the class GUID property, because other property values need not be GUIDs.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> Devices =>
            _element.Document.Root.Element(_namespace + "Devices").Descendants(_namespace + "Device").Where(deviceElement =>
                    deviceElement.Element(_namespace + "Properties").Elements(_namespace + "Property").Any(propertyElement =>
                        IXDEFEN.Devices.PropertyKey.Parse(propertyElement.Attribute("Key").Value).Equals(IXDEFEN.Devices.PropertyKeys.DEVPKEY_Device_ClassGuid)
                        && System.Guid.Parse(propertyElement.Value) == ClassGuid))
                .Select(deviceElement => (IXDEFEN.Devices.IDevice) new FileDevice(deviceElement, _namespace)).ToList();
    }

    internal class FileDeviceClassProvider : IXDEFEN.Devices.IDeviceClassProvider
    {
        private readonly XDocument _document;
        private readonly XNamespace _namespace;

        public FileDeviceClassProvider(XDocument document, XNamespace @namespace)
        {
            _document = document;
            _namespace = @namespace;
        }

        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDeviceClass> GetAll()
        {
            return _document.Root.Element(_namespace + "Classes").Elements(_namespace + "Class").Select(element => (IXDEFEN.Devices.IDeviceClass) new FileDeviceClass(element, _namespace)).ToList();
        }

        public bool TryGet(System.Guid deviceClassGuid, out IXDEFEN.Devices.IDeviceClass result)
        {
            throw new System.NotSupportedException();
        }
    }

    internal class FileDeviceProvider : IXDEFEN.Devices.IDeviceProvider
    {
        private readonly XDocument _document;
        private readonly XNamespace _namespace;

        public FileDeviceProvider(XDocument document, XNamespace @namespace)
        {
            _document = document;
            _namespace = @namespace;
        }

        public event System.EventHandler<IXDEFEN.Devices.DeviceEventArgs> DeviceStarted;
        public event System.EventHandler<IXDEFEN.Devices.DeviceEventArgs> DeviceRemoved;

        public IXDEFEN.Devices.IDevice TryFindDevice(string instanceID)
        {
            throw new System.NotSupportedException();
        }

        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDevice> GetMembersOfClass(System.Guid deviceClass)
        {
            throw new System.NotSupportedException();
        }

        public bool TryGet(string instanceID, out IXDEFEN.Devices.IDevice result)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Writer writes exactly one Device, the live root, directly under the top-level Devices
        /// element; each access wraps it anew.
        /// </summary>
        public IXDEFEN.Devices.IDevice RootDevice {
            get
            {
                return new FileDevice(
                        _document.Root.Element(_namespace + "Devices").Element(_namespace + "Device"),
                        _namespace);
            }
        }
    }

    /// <summary>
    /// Property bag over one Properties element. Each Property child carries a Key attribute and a
    /// Type attribute, and holds the value as text or as Value children.
    /// </summary>
    internal class FileProperties : IXDEFEN.Devices.IProperties
    {
        private readonly XElement _element;
        private readonly XNamespace _namespace;

        public FileProperties(XElement element, XNamespace @namespace)
        {
            _element = element;
            _namespace = @namespace;
        }

        /// <summary>
        /// Missing keys throw KeyNotFoundException through GetValue, whereas TryGetValue and Value
        /// report absence.
        /// </summary>
        public object this[IXDEFEN.Devices.PropertyKey key] => GetValue(key);

        private object GetValue(IXDEFEN.Devices.PropertyKey key)
        {
            if (!TryGetValue(key, out var value))
            {
                throw new System.Collections.Generic.KeyNotFoundException();
            }

            return value;
        }

        public bool TryGetValue(IXDEFEN.Devices.PropertyKey key, out object value)
        {
            // Must equal the key text Writer.WriteProperty produces, which is the category as a
            // braced GUID, a comma, then the ID. Lookup is a plain string comparison, so both
            // formats have to change together.
            var attributeKey = $"{key.Category:B},{key.ID}";

            // Linear scan; with duplicate keys the first Property wins.
            var propertyElement = _element.Elements(_namespace + "Property")
                .FirstOrDefault(el => el.Attribute("Key").Value == attributeKey);

            if (propertyElement == null)
            {
                value = null;
                return false;
            }

            value = PropertyValue(propertyElement);

            return true;
        }

        /// <summary>
        /// Switches on the Type attribute, the runtime type name Writer recorded, such as Int32 for
        /// int or Byte[] for byte[].
        /// </summary>
        private object PropertyValue(XElement propertyElement)
        {
            switch (propertyElement.Attribute("Type").Value)
            {
                case "String":
                    return propertyElement.Value;

                case "Guid":
                    return System.Guid.Parse(propertyElement.Value);

                case "Double":
                    return double.Parse(propertyElement.Value, System.Globalization.CultureInfo.InvariantCulture);

                case "SByte":
                    return sbyte.Parse(propertyElement.Value, System.Globalization.CultureInfo.InvariantCulture);

                case "Byte":
                    return byte.Parse(propertyElement.Value);

                case "UInt16":
                    return ushort.Parse(propertyElement.Value);

                case "Int16":
                    return short.Parse(propertyElement.Value, System.Globalization.CultureInfo.InvariantCulture);

                case "UInt32":
                    return uint.Parse(propertyElement.Value);

                case "Int32":
                    return int.Parse(propertyElement.Value, System.Globalization.CultureInfo.InvariantCulture);

                case "UInt64":
                    return ulong.Parse(propertyElement.Value);

                case "Int64":
                    return long.Parse(propertyElement.Value, System.Globalization.CultureInfo.InvariantCulture);

                case "Boolean":
                    return bool.Parse(propertyElement.Value);

                case "DateTime":
                    return System.DateTime.Parse(propertyElement.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);

                case "Byte[]":
                    return ParseByteArray(propertyElement.Value);

                case "String[]":
                    return propertyElement.Elements(_namespace + "Value").Select(valueElement => valueElement.Value).ToArray();

                // Types with no case, including values Writer stored with its unknown-type marker,
                // throw NotSupportedException when read.
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Decodes two hex digits per byte, the form Writer emits; for example 0aff becomes the
        /// bytes 10 and 255, and an empty string yields an empty array.
        /// </summary>
        private byte[] ParseByteArray(string stringValue)
        {
            var stringBytes = new byte[stringValue.Length / 2];

            for (var index = 0; index < stringValue.Length; index += 2)
            {
                stringBytes[index / 2] = byte.Parse(stringValue.Substring(index, 2), System.Globalization.NumberStyles.HexNumber);
            }

            return stringBytes;
        }

        /// <summary>
        /// Lists every key, including those whose Type has no case in PropertyValue, so reading a
        /// listed key can still throw.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IXDEFEN.Devices.PropertyKey> Keys {
            get
            {
                return _element.Elements(_namespace + "Property")
                    .Select(
                        propertyElement =>
                            IXDEFEN.Devices.PropertyKey.Parse(propertyElement.Attribute("Key")
                                .Value)).ToList();
            }
        }

        public System.Collections.Generic.IEnumerable<object> Values => throw new System.NotSupportedException();
        public int Count => throw new System.NotSupportedException();

        public bool ContainsKey(IXDEFEN.Devices.PropertyKey key)
        {
            throw new System.NotSupportedException();
        }

        public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<IXDEFEN.Devices.PropertyKey, object>> GetEnumerator()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// A missing key returns default(TValue). A present value is unboxed by a plain cast, which
        /// needs the exact stored type: a property stored as UInt32 throws InvalidCastException
        /// when read as Value&lt;long&gt;, while Value&lt;uint?&gt; works.
        /// </summary>
        public TValue Value<TValue>(IXDEFEN.Devices.PropertyKey key)
        {
            if (!TryGetValue(key, out var value))
            {
                return default;
            }

            return (TValue)value;
        }

        /// <summary>
        /// A missing key returns defaultValue; a present value of another type still throws
        /// InvalidCastException.
        /// </summary>
        public TValue Value<TValue>(IXDEFEN.Devices.PropertyKey key, TValue defaultValue)
        {
            if (!TryGetValue(key, out var value))
            {
                return defaultValue;
            }

            return (TValue)value;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new System.NotSupportedException();
        }
    }
}
