/*
 * Streams a live device tree and its device classes into a gzip-compressed, indented XML file that
 * Reader and the file types read back. Write emits the root element with a Classes section, filled
 * through WriteClasses, and a Devices section holding one recursive WriteDevice call on the root
 * device. Every class and device gets a Properties element. For each value, WriteProperty records
 * its runtime type name next to the text WriteValue produces, so FileProperties can parse it back.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace Devices
{
    internal static class Writer
    {
        public static void Write(IXDEFEN.Devices.IDeviceProvider deviceProvider, IXDEFEN.Devices.IDeviceClassProvider deviceClassProvider, string filePath)
        {
            // Entitize writes line breaks inside text as character references, so multi-line
            // property strings keep their exact line breaks when parsed again.
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                NewLineHandling = NewLineHandling.Entitize
            };
            using (Stream file = File.Create(filePath))
            {
                using (var gzip = new GZipStream(file, CompressionMode.Compress))
                {
                    using (var writer = XmlWriter.Create(gzip, settings))
                    {
                        // Only the root names the namespace, as the default one; the unprefixed
                        // child elements written later inherit it, which is why the reader finds
                        // them under that namespace. Attributes stay unqualified, matching the
                        // reader's plain attribute lookups.
                        writer.WriteStartElement("Devices", DeviceSerializer.Namespace);
                        // Reader does not check this attribute.
                        writer.WriteAttributeString("Version", "2021-03-18");
                        writer.WriteStartElement("Classes");
                        WriteClasses(writer, deviceProvider, deviceClassProvider.GetAll());
                        writer.WriteFullEndElement();
                        writer.WriteStartElement("Devices");
                        WriteDevice(writer, deviceProvider.RootDevice);
                        writer.WriteFullEndElement();
                        writer.WriteFullEndElement();
                        // Flushes the XML into the gzip stream; disposal then runs inner to outer,
                        // so gzip finishes its data before the file closes.
                        writer.Flush();
                    }
                }
            }
        }

        private static void WriteClasses(XmlWriter writer, IXDEFEN.Devices.IDeviceProvider deviceProvider,
            System.Collections.Generic.IEnumerable<IXDEFEN.Devices.IDeviceClass> deviceClasses)
        {
            foreach (var deviceClass in deviceClasses)
            {
                WriteClass(writer, deviceProvider, deviceClass);
            }
        }

        private static void WriteClass(XmlWriter writer, IXDEFEN.Devices.IDeviceProvider deviceProvider,
            IXDEFEN.Devices.IDeviceClass deviceClass)
        {
            // Classes for which the live provider reports no member devices are left out of the
            // file.
            if (!deviceProvider.GetMembersOfClass(deviceClass.ClassGuid).Any())
            {
                return;
            }

            writer.WriteStartElement("Class");
            writer.WriteAttributeString("ClassGuid", deviceClass.ClassGuid.ToString("B"));
            WriteProperties(writer, deviceClass.Properties);
            writer.WriteFullEndElement();
        }

        private static void WriteProperties(XmlWriter writer, IXDEFEN.Devices.IProperties properties)
        {
            // Written even when empty, because FileDevice and FileDeviceClass look this element up
            // unconditionally.
            writer.WriteStartElement("Properties");

            foreach (var key in properties.Keys)
            {
                // Keys whose value cannot be read are skipped rather than written empty.
                if (properties.TryGetValue(key, out var value))
                {
                    WriteProperty(writer, key, value);
                }
            }

            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Recurses one call level per tree depth, writing each device's properties before its
        /// children.
        /// </summary>
        private static void WriteDevice(XmlWriter writer, IXDEFEN.Devices.IDevice device)
        {
            writer.WriteStartElement("Device");

            WriteProperties(writer, device.Properties);
            WriteChildren(writer, device);

            writer.WriteEndElement();
        }

        private static void WriteChildren(XmlWriter writer, IXDEFEN.Devices.IDevice device)
        {
            // Read once into a list, so Children is enumerated a single time for both the
            // emptiness check and the loop.
            var childrenDevices = device.Children.ToList();

            // Leaf devices get no Devices wrapper; FileDevice.Children treats its absence as no
            // children.
            if (childrenDevices.Any())
            {
                writer.WriteStartElement("Devices");

                foreach (var childDevice in childrenDevices)
                {
                    WriteDevice(writer, childDevice);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Chooses the text form by exact runtime type, so each branch matches one Type name that
        /// FileProperties.PropertyValue parses.
        /// </summary>
        private static void WriteValue(object value, XmlWriter writer)
        {
            if (value.GetType() == typeof(byte))
            {
                writer.WriteString(((byte)value).ToString());
            } else if (value.GetType() == typeof(sbyte))
            {
                writer.WriteString(((sbyte)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            } else if (value.GetType() == typeof(ushort))
            {
                writer.WriteString(((ushort)value).ToString());
            } else if (value.GetType() == typeof(short))
            {
                writer.WriteString(((short)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            } else if (value.GetType() == typeof(uint))
            {
                writer.WriteString(((uint)value).ToString());
            } else if (value.GetType() == typeof(int))
            {
                writer.WriteString(((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            } else if (value.GetType() == typeof(ulong))
            {
                writer.WriteString(((ulong)value).ToString());
            } else if (value.GetType() == typeof(long))
            {
                writer.WriteString(((long)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            } else if (value.GetType() == typeof(double))
            {
                // Round-trip form in the invariant culture, so any machine reads back the same value.
                writer.WriteString(((double)value).ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            } else if (value.GetType() == typeof(string))
            {
                writer.WriteString((string)value);
            } else if (value.GetType() == typeof(System.Guid))
            {
                // Braced B form, the same form used for ClassGuid attributes; Guid.Parse reads it
                // back.
                writer.WriteValue(((System.Guid)value).ToString("B"));
            } else if (value.GetType() == typeof(bool))
            {
                writer.WriteValue(((bool)value).ToString());
            } else if (value.GetType() == typeof(System.DateTime))
            {
                writer.WriteValue(((System.DateTime)value).ToString("o"));
            } else if (value.GetType() == typeof(byte[]))
            {
                // Two lowercase hex digits per byte with no separator; for example, the bytes 10
                // and 255 become 0aff.
                foreach (var b in (byte[])value)
                {
                    writer.WriteString(b.ToString("x2"));
                }
            } else if (value.GetType() == typeof(string[]))
            {
                // Each string gets its own Value element, so item boundaries survive.
                foreach (var s in (string[])value)
                {
                    writer.WriteStartElement("Value");
                    writer.WriteString(s);
                    writer.WriteEndElement();
                }
            }
            else
            {
                // Types with no branch get a marker text; their Type attribute has no case in the
                // reader, so reading them back throws NotSupportedException.
                writer.WriteStartElement("Value");
                writer.WriteString("(unknown data type $" + value.GetType().Name + ")");
                writer.WriteEndElement();
            }
        }


        private static void WriteProperty(XmlWriter writer, IXDEFEN.Devices.PropertyKey propertyKey, object propertyValue)
        {
            writer.WriteStartElement("Property");
            // This is the key text FileProperties.TryGetValue rebuilds and compares, so the two
            // formats must stay identical.
            writer.WriteAttributeString("Key", $"{propertyKey.Category:B},{propertyKey.ID}");
            // The short runtime type name, for example Int32 or String[], is what the reader
            // switches on.
            writer.WriteAttributeString("Type", propertyValue.GetType().Name);
            WriteValue(propertyValue, writer);
            writer.WriteEndElement();
        }
    }
}
