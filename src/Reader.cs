/*
 * Opens a saved file, gzip-decompresses it and parses the XML into an XDocument wrapped in a
 * FileDeviceProvider.
 */
using System.Xml.Linq;

namespace Devices
{
    internal static class Reader
    {
        private static readonly XNamespace _namespace = DeviceSerializer.Namespace;

        internal static IXDEFEN.Devices.IDeviceProvider Read(string filePath)
        {
            using (var file = System.IO.File.OpenRead(filePath))
            {
                using (var gzip = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Decompress))
                {
                    // Load reads the stream to its end, so closing the streams afterwards leaves
                    // the provider's document intact.
                    var document = XDocument.Load(gzip);

                    return new FileDeviceProvider(document, _namespace);
                }
            }
        }
    }
}
