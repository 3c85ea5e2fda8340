using System;
using System.IO;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Data.XBO;

namespace Brimeto.PacificBay.Authorization.v2
{
    /// <summary>
    /// Parses a product configuration from Base64 text or from a stream. The stream layout is read
    /// in order: a name read by GetOneByteCount, a Guid, and then an XBO schema. A short or
    /// malformed stream returns false from the stream overload. The string overload logs and
    /// rethrows exceptions such as a Base64 FormatException.
    /// </summary>
    public static class ProductConfigReader
    {
        public static bool Read(string productConfigBase64, out ProductConfig productConfig)
        {
            // An empty argument throws before the try block, so this case is not logged.
            if (string.IsNullOrEmpty(productConfigBase64))
                throw new InvalidDataException();
            try
            {
                productConfig = null;
                MemoryStream stream = new MemoryStream(Convert.FromBase64String(productConfigBase64));
                // The bool result is passed through, so truncated data gives false rather than an
                // exception.
                bool result = ProductConfigReader.Read((Stream)stream, out productConfig);
                stream.Dispose<MemoryStream>();
                return result;
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(ProductConfigReader)).Error((object)ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Stops at the first field that cannot be read and returns false with productConfig still
        /// null. A ProductConfig is built only when the name, ID and schema were all read.
        /// </summary>
        public static bool Read(Stream stream, out ProductConfig productConfig)
        {
            productConfig = (ProductConfig)null;
            string stringValue;
            if (!stream.GetOneByteCount(out stringValue))
                return false;
            Guid guid;
            if (!stream.Get(out guid))
                return false;
            XBOSchema schema;
            if (!new XBOSchemaReader().Read(stream, out schema))
                return false;
            productConfig = new ProductConfig(stringValue, guid, schema);
            return true;
        }

        public enum ResultType
        {
            Success,
        }
    }
}
