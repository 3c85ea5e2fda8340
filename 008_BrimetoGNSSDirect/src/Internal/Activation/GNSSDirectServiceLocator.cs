/*
 * Finds the GNSS Direct service address by reading a length-prefixed XML block from a named
 * shared-memory mapping, and reports the result through the Located or NotLocated event. Locate
 * opens the mapping, copies out the bytes, closes the mapping and then parses the copy, so the
 * mapping is held only while the bytes are read. Address elements count only after a service
 * element has appeared, and an IPv6 address wins over an IPv4 one. Both events are raised on the
 * thread that called Locate.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;

namespace Brimeto.GNSSDirect.Internal.Activation
{
    /// <summary>
    /// Locates the GNSS Direct Service.
    /// </summary>
    internal class GNSSDirectServiceLocator : IGNSSDirectServiceLocator
    {
        /// <summary>
        /// Mapping name with the Global\ prefix; OpenServiceUriMemMappedFile falls back to the text
        /// after the backslash when this name cannot be opened.
        /// </summary>
        private const string MEMMAPPEDMUTEX_UUID = @"Global\E9A3BD67-99A6-4BB9-A791-8D66619AD1F5";

        MemoryMappedFile _memMappedFile = null;
        MemoryMappedViewAccessor _memMappedFileAccessor = null;

        /// <summary>
        /// Occurs when the service URI is located.
        /// </summary>
        public event Action<Uri> Located;

        /// <summary>
        /// Occurs when the service URI cannot be located.
        /// </summary>
        public event Action NotLocated;

        public void Locate()
        {
            OpenServiceUriMemMappedFile();
            if (_memMappedFileAccessor == null)
            {
                if (NotLocated != null) { NotLocated(); }
                return;
            }

            // The block starts with a 4-byte Int32 byte count, followed by that many bytes of XML;
            // a count of 10 means bytes 4 through 13 are read.
            int offset = 0;
            int sizeofServiceUriData = 0;
            _memMappedFileAccessor.Read(offset, out sizeofServiceUriData);
            offset += 4; // sizeof(Int32 n)
            byte[] serviceUriData = new byte[sizeofServiceUriData];
            _memMappedFileAccessor.ReadArray(offset, serviceUriData, 0, sizeofServiceUriData);

            // The bytes are already copied, so the mapping is released before parsing and each
            // Locate call opens it afresh.
            CloseServiceUriMemMappedFile();

            Uri ipv4 = null;
            Uri ipv6 = null;
            MemoryStream memoryStream = new MemoryStream(serviceUriData);
            bool isNextAvailable = true;
            bool isServiceFound = false;
            XmlReader xmlReader = new XmlTextReader(memoryStream) { DtdProcessing = DtdProcessing.Prohibit };
            while (isNextAvailable)
            {
                isNextAvailable = xmlReader.Read();
                if (isNextAvailable && xmlReader.IsStartElement())
                {
                    switch (xmlReader.Name.ToLower())
                    {
                        case "service":
                            isServiceFound = true;
                            break;
                        case "ipv4":
                            if (!isServiceFound) { break; }
                            // For an address element the next node is read, which is its text;
                            // non-whitespace text goes to new Uri, which throws on malformed text
                            // and so ends Locate with an exception. A later element of the same
                            // name overwrites an earlier one.
                            isNextAvailable = xmlReader.Read();
                            if (isNextAvailable && !string.IsNullOrWhiteSpace(xmlReader.Value)) { ipv4 = new Uri(xmlReader.Value); }
                            break;
                        case "ipv6":
                            if (!isServiceFound) { break; }
                            isNextAvailable = xmlReader.Read();
                            if (isNextAvailable && !string.IsNullOrWhiteSpace(xmlReader.Value)) { ipv6 = new Uri(xmlReader.Value); }
                            break;
                    }
                }
            }

            xmlReader.Close();
            xmlReader.Dispose();
            xmlReader = null;
            memoryStream.Close();
            memoryStream.Dispose();
            memoryStream = null;

            // With both ipv4 and ipv6 under service, Located receives the IPv6 Uri; with neither,
            // NotLocated is raised.
            var foundUri = (ipv6 != null) ? ipv6 : (ipv4 != null) ? ipv4 : null;
            if (foundUri != null)
            {
                if (Located != null) { Located(foundUri); }
            }
            else
            {
                if (NotLocated != null) { NotLocated(); }
            }
        }

        public void Dispose()
        {
        }

        ///<summary>
        /// Open the memory mapped file that contains the service Uris.
        ///</summary>
        private void OpenServiceUriMemMappedFile()
        {
            // Skips reopening while an accessor from an earlier open is still held.
            if (_memMappedFileAccessor != null) { return; }

            try { 
                _memMappedFile = MemoryMappedFile.OpenExisting(MEMMAPPEDMUTEX_UUID); 
            }
            catch (Exception ex)
            {
                Debug.WriteLine("GNSSDirectServiceLocator.OpenMemMappedFile Exception: {0}", ex.Message);
            }
            // When OpenExisting throws, _memMappedFile stays null, which triggers a second try
            // with the name after the backslash, that is, without the Global\ prefix.
            if (_memMappedFile == null)
            {
                string[] virtualSessionName = MEMMAPPEDMUTEX_UUID.Split('\\');
                try
                {
                    _memMappedFile = MemoryMappedFile.OpenExisting(virtualSessionName[1]);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("GNSSDirectServiceLocator.OpenMemMappedFile Exception: {0}", ex.Message);
                }
            }

            if (_memMappedFile == null) { return; }
            try
            {
                // CreateViewAccessor with no arguments maps the whole mapping; if it throws, the
                // accessor stays null and Locate reports NotLocated.
                _memMappedFileAccessor = _memMappedFile.CreateViewAccessor();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("GNSSDirectServiceLocator.OpenMemMappedFile Exception: {0}", ex.Message);
            }
        }

        ///<summary>
        /// Close the memory mapped file that contains the code.
        ///</summary>
        private void CloseServiceUriMemMappedFile()
        {
            // The view is disposed before the mapping it was created from, and both fields are
            // nulled so the early return in OpenServiceUriMemMappedFile does not reuse them.
            if (_memMappedFileAccessor != null)
            {
                _memMappedFileAccessor.Dispose();
                _memMappedFileAccessor = null;
            }

            if (_memMappedFile != null)
            {
                _memMappedFile.Dispose();
                _memMappedFile = null;
            }
        }
    }
}
