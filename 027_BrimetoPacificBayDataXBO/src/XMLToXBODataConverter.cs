/*
 * Turns an XML document into a binary value stream, using an XBOSchema that maps element names to
 * a type and an index. Convert passes each top-level element's subtree to ProcessValue.
 * ProcessValue reads each element's name and text and hands them to StoreValue. StoreValue looks
 * the name up in the current schema. An object element is written as a start token and its index,
 * then a recursive ProcessValue over the child schema. Any other type goes through WriteValue to a
 * typed writer, which parses the text and frames the bytes with WriteValueData or
 * WriteValueDataString. The first non-Success result stops every loop and is returned unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Data.XBO
{
    public class XMLToXBODataConverter
    {
        /// <summary>
        /// Marker bytes that frame each record. Both values fit in a byte and are cast to byte when
        /// written, so a record reads valueStart, ushort index, payload, valueEnd.
        /// </summary>
        private enum TokenType : ushort
        {
            None = 0x0000,
            valueStart = 0x00C0,
            valueEnd = 0x00DE
        }

        private enum ValueType : ushort
        {
            None = 0x0000,
            BoolValue = 0x0001,
            Int8Value = 0x0002,
            UInt8Value = 0x0003,
            Int16Value = 0x0004,
            UInt16Value = 0x0005,
            Int32Value = 0x0006,
            UInt32Value = 0x0007,
            Int64Value = 0x0008,
            UInt64Value = 0x0009,
            FloatValue = 0x000A,
            DoubleValue = 0x000B,
            StringValue = 0x000C,
            DateTimeValue = 0x000D,
            UUIDValue = 0x000E,
            ArrayValue = 0x000F,
            ObjectValue = 0x0010,
            Reserved = 0x0020,
        }

        /// <summary>
        /// Success is zero. Any other value means conversion stopped at the first failing element,
        /// and the stream keeps every byte written before it, since nothing is rolled back.
        /// </summary>
        public enum ResultType : int
        {
            Success = 0,
            XMLFormatError,
            ValueTypeError,
            ValueIndexError,
            ValueFormatError
        };

        /// <summary>
        /// The reader is consumed forward only, and bytes go to the stream as soon as each value is
        /// parsed. The schema given here is the top-level one; nested objects switch to their own
        /// child schemas in StoreValue.
        /// </summary>
        public ResultType Convert(XmlReader xmlReader, XBOSchema schema, Stream stream)
        {
            var result = ResultType.Success;
            // For a document with no start element this is false, and Success is returned with
            // nothing written.
            bool bProcess = ReadToNextElement(xmlReader);
            while (bProcess)
            {
                // ReadSubtree limits ProcessValue to this element and its descendants, so its loop
                // ends at this element's end tag.
                result = ProcessValue(xmlReader.ReadSubtree(), schema, stream);

                if (result != ResultType.Success)
                {
                    // Error converting file - exit conversion process
                    bProcess = false;
                }
                else
                {
                    bProcess = ReadToNextElement(xmlReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Visits the start elements this reader reaches, in document order. For each one it
        /// captures the name and the text right after the start tag before calling StoreValue, so
        /// StoreValue works on plain strings. The element's own subtree reader is passed along so
        /// an object can recurse into its children.
        /// </summary>
        private ResultType ProcessValue(XmlReader xmlReader, XBOSchema schema, Stream stream)
        {
            ResultType result = ResultType.Success;
            XmlReader subReader = null;

            // Now load next node                
            bool bProcess = ReadToNextElement(xmlReader);
            while (bProcess)
            {
                // Taken while the reader still stands on the start tag, because the Read below
                // moves past it.
                subReader = xmlReader.ReadSubtree();

                // Get information about value
                String name = xmlReader.Name;
                String value = null;
                // Must be read before the Read below, since afterwards the reader stands on
                // another node.
                bool bEmpty = xmlReader.IsEmptyElement;

                // Moves to the first node after the start tag. For <Age>42</Age> that is the text
                // node, so value becomes "42". For <Age/>, bEmpty is true and value stays null, so
                // the numeric, bool, DateTime and UUID writers all return ValueFormatError.
                bProcess = xmlReader.Read();
                if ((bEmpty == false) && (xmlReader.HasValue == true))
                {
                    value = xmlReader.Value;
                }

                // The schema here belongs to the current nesting level; StoreValue passes a child
                // schema when it recurses.
                result = StoreValue(subReader, schema, stream, name, value, bEmpty);

                if (result != ResultType.Success)
                {
                    // Error converting file - exit conversion process
                    bProcess = false;
                    break;
                }
                else
                {
                    // After an empty element the Read above may already stand on the next
                    // sibling's start tag, which must not be read past.
                    bProcess = (bEmpty && xmlReader.NodeType == XmlNodeType.Element) || ReadToNextElement(xmlReader);
                }
            }

            return result;
        }

        /// <summary>
        /// An element whose name the schema does not hold is not an error. It is skipped with
        /// Success and nothing is written for it.
        /// </summary>
        private ResultType StoreValue(XmlReader xmlReader, XBOSchema schema, Stream stream, string valueName, string value, bool emptyElement)
        {
            ResultType result = ResultType.Success;

            // Find ValueName from Schema
            XBOSchemaValue schemaValue = schema.ValueByName(valueName);
            if (schemaValue == null)
            {
                return ResultType.Success;
            }

            switch (schemaValue.Type)
            {
                case XBOSchema.ValueType.ObjectValue:
                    {
                        // An object writes valueStart and its index with no payload, then its
                        // children's records, then valueEnd. Example: an object with index 5 and
                        // one Int8 child with index 6 holding -1 gives C0, 5, C0, 6, FF, DE, DE,
                        // with each ushort index in StreamAccessor's byte layout.
                        WriteObjectStart(stream, schemaValue);
                        // An empty object element still gets its start and end tokens, which
                        // encodes an object with no children.
                        if (emptyElement == false)
                        {
                            result = ProcessValue(xmlReader, schemaValue.Values, stream);
                            if (result != ResultType.Success)
                            {
                                // Returns before WriteObjectEnd, so the stream ends with this
                                // object's start token unmatched.
                                return result;
                            }
                        }
                        WriteObjectEnd(stream);
                    }
                    break;
                case XBOSchema.ValueType.ArrayValue:
                    break;
                default:
                    // value may be null here when the element was empty.
                    result = WriteValue(stream, schemaValue, value);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Always calls Read first, so a reader already on a start element moves past it. The
        /// search stops on the next start element, and IsStartElement skips whitespace and comments
        /// on the way. Returns false once the reader runs out, which ends every loop that uses it.
        /// </summary>
        private bool ReadToNextElement(XmlReader xmlReader)
        {
            bool bRet = true;

            while (bRet)
            {
                bRet = xmlReader.Read();
                if (bRet)
                {
                    if (xmlReader.IsStartElement())
                    {
                        break;
                    }
                }
            }

            return (bRet);
        }

        /// <summary>
        /// Picks one writer for each scalar type. Any type not listed returns ValueTypeError and
        /// writes nothing.
        /// </summary>
        private ResultType WriteValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            switch (schemaValue.Type)
            {
                case XBOSchema.ValueType.BoolValue:
                    return WriteBoolValue(stream, schemaValue, value);
                case XBOSchema.ValueType.Int8Value:
                    return WriteInt8Value(stream, schemaValue, value);
                case XBOSchema.ValueType.UInt8Value:
                    return WriteUInt8Value(stream, schemaValue, value);
                case XBOSchema.ValueType.Int16Value:
                    return WriteInt16Value(stream, schemaValue, value);
                case XBOSchema.ValueType.UInt16Value:
                    return WriteUInt16Value(stream, schemaValue, value);
                case XBOSchema.ValueType.Int32Value:
                    return WriteInt32Value(stream, schemaValue, value);
                case XBOSchema.ValueType.UInt32Value:
                    return WriteUInt32Value(stream, schemaValue, value);
                case XBOSchema.ValueType.Int64Value:
                    return WriteInt64Value(stream, schemaValue, value);
                case XBOSchema.ValueType.UInt64Value:
                    return WriteUInt64Value(stream, schemaValue, value);
                case XBOSchema.ValueType.FloatValue:
                    return WriteFloatValue(stream, schemaValue, value);
                case XBOSchema.ValueType.DoubleValue:
                    return WriteDoubleValue(stream, schemaValue, value);
                case XBOSchema.ValueType.StringValue:
                    return WriteStringValue(stream, schemaValue, value);
                case XBOSchema.ValueType.DateTimeValue:
                    return WriteDateTimeValue(stream, schemaValue, value);
                case XBOSchema.ValueType.UUIDValue:
                    return WriteUUIDValue(stream, schemaValue, value);
                default:
                    return ResultType.ValueTypeError;
            }
        }

        private ResultType WriteBoolValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Write Value 
            byte[] byteData1 = null;
            // Only "true" or "false", in any letter case, are accepted; "1", "yes" and null leave
            // byteData1 null and fail. BitConverter writes a bool as one byte, 1 or 0.
            switch(value?.ToLowerInvariant())
            {
                case "true":
                    byteData1 = BitConverter.GetBytes(true);
                    break;
                case "false":
                    byteData1 = BitConverter.GetBytes(false);
                    break;
            }
            if(byteData1 == null)
            {
                return ResultType.ValueFormatError;
            }
            WriteValueData(stream, schemaValue.Index, byteData1);
            return ResultType.Success;
        }

        private ResultType WriteInt8Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Int8
            sbyte sbyteVal = 0;
            bool bRet = sbyte.TryParse(value, out sbyteVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = { (byte)sbyteVal };
            // The cast keeps the two's complement bits, so "-1" is stored as 0xFF and "-128" as
            // 0x80.
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteUInt8Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as UInt8
            byte byteVal = 0x00;
            // The range is 0 to 255, so "256" or "-1" fails with ValueFormatError.
            bool bRet = byte.TryParse(value, out byteVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = { byteVal };
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteInt16Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Int16
            short shortVal = 0;
            // The integer TryParse calls below follow the current culture and reject values out of
            // range. For example, "40000" fails for Int16 but fits UInt16. Byte order follows
            // BitConverter, which is little-endian on Windows.
            bool bRet = short.TryParse(value, out shortVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(shortVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteUInt16Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as UInt16
            ushort ushortVal = 0x0000;
            bool bRet = ushort.TryParse(value, out ushortVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(ushortVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteInt32Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Int32
            int intVal = 0;
            bool bRet = int.TryParse(value, out intVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(intVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteUInt32Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as UInt32
            uint uintVal = 0x00000000;
            bool bRet = uint.TryParse(value, out uintVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(uintVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteInt64Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Int64
            long lVal = 0;
            bool bRet = long.TryParse(value, out lVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(lVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteUInt64Value(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as UInt64
            ulong ulongVal = 0x0000000000000000;
            bool bRet = ulong.TryParse(value, out ulongVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(ulongVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteFloatValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Float
            float fVal = 0.0f;
            // XML writes numbers with a dot, so float and double are parsed in the invariant
            // culture, whatever the machine's decimal separator.
            bool bRet = float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal);
            // With AllowThousands, "1,234.5" parses to 1234.5. NumberStyles.Float also accepts
            // exponents such as "1e3" and a leading sign.
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(fVal);
            // A float keeps about seven significant digits, so "16777217" is stored as 16777216 in
            // 4 bytes.
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteDoubleValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Double
            double dVal = 0.0f;
            // Same styles and culture as the float writer, with 8 bytes written and about fifteen
            // significant digits kept.
            bool bRet = double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(dVal);
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        /// <summary>
        /// The text is written as read, without trimming, so spaces inside the element stay part of
        /// the string. This is the only writer with no failure path.
        /// </summary>
        private ResultType WriteStringValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as String
            String strVal = value;

            // Write value
            WriteValueDataString(stream, schemaValue.Index, strVal);
            return ResultType.Success;
        }

        private ResultType WriteDateTimeValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as DateTime
            DateTime dtVal = new DateTime();
            // Parsed with the current culture, so the same text can give a different result, or
            // fail, on machines with other settings.
            bool bRet = DateTime.TryParse(value, out dtVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = BitConverter.GetBytes(dtVal.ToBinary());
            // ToBinary packs the ticks and the Kind into one 64-bit value, so 8 bytes are written.
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteUUIDValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            // Parse value as Guid
            Guid uuidVal = new Guid();
            // Accepts the usual Guid text forms, with or without hyphens and braces.
            bool bRet = Guid.TryParse(value, out uuidVal);
            if (bRet == false)
            {
                return ResultType.ValueFormatError;
            }

            // Write value
            byte[] byteData = uuidVal.ToByteArray();
            // ToByteArray puts the first three groups in little-endian order, so
            // "00112233-4455-6677-8899-aabbccddeeff" is written as 33 22 11 00 55 44 77 66 88 99
            // AA BB CC DD EE FF.
            WriteValueData(stream, schemaValue.Index, byteData);
            return ResultType.Success;
        }

        private ResultType WriteArrayValue(Stream stream, XBOSchemaValue schemaValue, string value)
        {
            return ResultType.Success;
        }

        /// <summary>
        /// Writes only the header of an object record. Its valueEnd comes from WriteObjectEnd after
        /// the children, so each call here must be paired with one there.
        /// </summary>
        private void WriteObjectStart(Stream stream, XBOSchemaValue schemaValue)
        {
            StreamAccessor.Write(stream, (byte)TokenType.valueStart);
            StreamAccessor.Write(stream, (ushort)schemaValue.Index);
        }

        private void WriteObjectEnd(Stream stream)
        {
            StreamAccessor.Write(stream, (byte)TokenType.valueEnd);
        }

        /// <summary>
        /// Frame of every scalar record: a token byte, the index as a ushort, the raw payload, a
        /// token byte. No payload length is written, so the size follows from the type: 1 byte for
        /// bool, Int8 and UInt8, 2 for 16-bit, 4 for 32-bit and float, 8 for 64-bit, double and
        /// DateTime, and 16 for UUID.
        /// </summary>
        private void WriteValueData(Stream stream, ushort valueIndex, byte[] valueData)
        {
            StreamAccessor.Write(stream, (byte)TokenType.valueStart);
            StreamAccessor.Write(stream, (ushort)valueIndex);
            StreamAccessor.Write(stream, valueData);
            StreamAccessor.Write(stream, (byte)TokenType.valueEnd);
        }

        /// <summary>
        /// Like WriteValueData, with the payload written as a string with a one-byte count.
        /// </summary>
        private void WriteValueDataString(Stream stream, ushort valueIndex, string valueData)
        {
            StreamAccessor.Write(stream, (byte)TokenType.valueStart);
            StreamAccessor.Write(stream, (ushort)valueIndex);
            StreamAccessor.WriteOneByteCount(stream, valueData);
            StreamAccessor.Write(stream, (byte)TokenType.valueEnd);
        }
    }
}
