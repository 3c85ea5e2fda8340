/*
 * Compiles an XML schema description into a binary list of value definitions. Each element needs a
 * type attribute, and each array an itemtype attribute, naming a type that GetValueTypeEnum knows.
 * ProcessValue writes a record for each element: a new index from the _valueIndex counter, the
 * element name, the type code and, for arrays, the item type code. An object record encloses its
 * children's records, written by a recursive ProcessValue, before its own end token. Convert runs
 * ProcessValue on each top-level subtree, and the first failure ends every loop.
 */
using System;
using System.IO;
using System.Xml;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Data.XBO
{
    public class XMLToXBOSchemaConverter
    {
        /// <summary>
        /// Framing bytes for definition records, cast to byte when written. A record runs
        /// valueStart, index, name, type code, then an item type code or nested records, then
        /// valueEnd.
        /// </summary>
        private enum TokenType : ushort
        {
            None = 0x0000,
            valueStart = 0x00DE,
            valueEnd = 0x00AD
        }

        /// <summary>
        /// Type codes written into the stream. GetValueTypeEnum maps type strings to them, and None
        /// marks an unknown string. No string maps to Reserved, which is the starting value of the
        /// index counter.
        /// </summary>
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
        /// Success is zero. Any other value stops the conversion, and the stream keeps what was
        /// written before the failure.
        /// </summary>
        public enum ResultType : int
        {
            Success = 0,
            XMLFormatError,
            ValueTypeError,
            ValueIndexError,
        };

        /// <summary>
        /// Indexes continue from the instance's counter, so a second Convert on the same instance
        /// numbers its records after the first run's. A new instance starts again at 0x0021.
        /// </summary>
        public ResultType Convert(XmlReader xmlReader, Stream stream)
        {
            var result = ResultType.Success;
            bool bProcess = ReadToNextElement(xmlReader);
            while (bProcess)
            {
                result = ProcessValue(xmlReader.ReadSubtree(), stream);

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
        /// Handles each start element this reader reaches. Attribute names match in any letter
        /// case. type is required; itemtype is read for every element but checked only for arrays;
        /// other attributes are ignored.
        /// </summary>
        private ResultType ProcessValue(XmlReader xmlReader, Stream stream)
        {
            bool bRet = true;
            ResultType result = ResultType.Success;
            XmlReader subReader = null;

            // Now load next node                
            bool bProcess = ReadToNextElement(xmlReader);
            while (bProcess)
            {
                // Get information about value
                String name = xmlReader.Name;

                // Taken before the attributes are visited, while the reader still stands on the
                // element, for use by the object case.
                subReader = xmlReader.ReadSubtree();
                // An element with no attributes at all fails here with XMLFormatError, before type
                // is checked.
                if (xmlReader.MoveToFirstAttribute() == false)
                {
                    bProcess = false;
                    result = ResultType.XMLFormatError;
                    break;
                }

                int iIndex = 0;
                bool bFoundType = false;
                bool bFoundItemType = false;
                String typeString = null;
                ValueType itemTypeEnum = ValueType.None;
                ushort itemTypeValue = 0xFFFF;
                // Runs AttributeCount times and advances with MoveToNextAttribute, so each
                // attribute is seen once.
                for (iIndex = 0; iIndex < xmlReader.AttributeCount; iIndex++)
                {
                    switch (xmlReader.Name.ToLower())
                    {
                        case ("type"):
                            {
                                typeString = xmlReader.Value;
                                bFoundType = true;
                                break;
                            }
                        case ("itemtype"):
                            {
                                // An unknown itemtype is not an error here; bFoundItemType just
                                // stays false.
                                bRet = GetValueType(xmlReader.Value, out itemTypeEnum, out itemTypeValue);
                                if (bRet == true)
                                {
                                    bFoundItemType = true;
                                }
                                break;
                            }
                    }

                    xmlReader.MoveToNextAttribute();
                }

                // A missing type gives ValueTypeError, while a type string that is present but
                // unknown gives ValueIndexError below.
                if (bFoundType == false)
                {
                    bProcess = false;
                    result = ResultType.ValueTypeError;
                    break;
                }

                ValueType valueTypeEnum = ValueType.None;
                ushort valueTypeValue = 0xFFFF;
                String valueTypeString = typeString;
                bRet = GetValueType(valueTypeString, out valueTypeEnum, out valueTypeValue);
                if (bRet == false)
                {
                    bProcess = false;
                    result = ResultType.ValueIndexError;
                    break;
                }

                // Example: the first record from a new instance, for an element named Age of type
                // int32, is DE, index 0x0021, "Age" with its one-byte count, code 0x0006, then AD.
                switch (valueTypeEnum)
                {
                    case ValueType.ObjectValue:
                        // Write value name (create DataSet node)
                        StreamAccessor.Write(stream, (byte)TokenType.valueStart);
                        // Pre-increment assigns the object's index before its children are
                        // processed, so an object always has a lower index than any of its
                        // children.
                        StreamAccessor.Write(stream, (ushort)(++_valueIndex));
                        StreamAccessor.WriteOneByteCount(stream, name);
                        StreamAccessor.Write(stream, (ushort)valueTypeValue);

                        // Move back from the attributes to the element, so IsEmptyElement and
                        // Depth refer to the element itself.
                        xmlReader.MoveToElement();
                        int iDepth = xmlReader.Depth;
                        // An object written as a self-closing element fails here after its header
                        // is already in the stream, leaving that record without an end token.
                        if (xmlReader.IsEmptyElement == true)
                        {
                            // An object element must hold sub values
                            bProcess = false;
                            result = ResultType.XMLFormatError;
                            break;
                        }

                        bProcess = ReadToNextElement(xmlReader);
                        // The next start element must be deeper than the object. If it is a
                        // sibling or the input ends, the object has no children and fails with
                        // XMLFormatError.
                        if (bProcess == false || xmlReader.Depth <= iDepth)
                        {
                            bProcess = false;
                            result = ResultType.XMLFormatError;
                            break;
                        }

                        // Process sub values (recursive call)
                        result = ProcessValue(subReader, stream);
                        if (result != ResultType.Success)
                        {
                            bProcess = false;
                            break;
                        }

                        // Write value end
                        StreamAccessor.Write(stream, (byte)TokenType.valueEnd);
                        break;
                    case ValueType.ArrayValue:
                        // An array without a valid itemtype writes nothing and uses up no index.
                        // It stops the conversion with ValueTypeError.
                        if (bFoundItemType == false)
                        {
                            bProcess = false;
                            result = ResultType.ValueTypeError;
                            break;
                        }

                        // Write value name (create DataSet node)
                        StreamAccessor.Write(stream, (byte)TokenType.valueStart);
                        StreamAccessor.Write(stream, (ushort)(++_valueIndex));
                        StreamAccessor.WriteOneByteCount(stream, name);
                        StreamAccessor.Write(stream, (ushort)valueTypeValue);
                        // Arrays add the item type code after their own code 0x000F; for example,
                        // itemtype int32 adds 0x0006.
                        StreamAccessor.Write(stream, itemTypeValue);

                        // Write value end
                        StreamAccessor.Write(stream, (byte)TokenType.valueEnd);
                        break;
                    default:
                        // Write value name
                        StreamAccessor.Write(stream, (byte)TokenType.valueStart);
                        StreamAccessor.Write(stream, (ushort)(++_valueIndex));
                        StreamAccessor.WriteOneByteCount(stream, name);
                        StreamAccessor.Write(stream, (ushort)valueTypeValue);

                        // Write value end
                        StreamAccessor.Write(stream, (byte)TokenType.valueEnd);
                        break;
                }

                if (bProcess)
                {
                    bProcess = ReadToNextElement(xmlReader);
                }
            }

            return result;
        }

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
        /// Returns false with 0xFFFF when the string is unknown. Otherwise the code is the enum
        /// value, so "UInt16" gives 0x0005.
        /// </summary>
        private bool GetValueType(string valueTypeString, out ValueType valueTypeEnum, out ushort valueTypeValue)
        {
            bool bRet = false;
            valueTypeEnum = ValueType.None;
            valueTypeValue = 0xFFFF;

            valueTypeEnum = GetValueTypeEnum(valueTypeString);
            if (valueTypeEnum != ValueType.None)
            {
                valueTypeValue = (ushort)valueTypeEnum;
                bRet = true;
            }

            return (bRet);
        }

        private ValueType GetValueTypeEnum(String valueTypeString)
        {
            ValueType enumRet = ValueType.None;
            // Letter case is ignored, so "INT32" and "int32" both match. Any string not listed,
            // including "reserved" or "none", yields None.
            switch (valueTypeString.ToLower())
            {
                case "bool":
                    {
                        enumRet = ValueType.BoolValue;
                        break;
                    }
                case "int8":
                    {
                        enumRet = ValueType.Int8Value;
                        break;
                    }
                case "uint8":
                    {
                        enumRet = ValueType.UInt8Value;
                        break;
                    }
                case "int16":
                    {
                        enumRet = ValueType.Int16Value;
                        break;
                    }
                case "uint16":
                    {
                        enumRet = ValueType.UInt16Value;
                        break;
                    }
                case "int32":
                    {
                        enumRet = ValueType.Int32Value;
                        break;
                    }
                case "uint32":
                    {
                        enumRet = ValueType.UInt32Value;
                        break;
                    }
                case "int64":
                    {
                        enumRet = ValueType.Int64Value;
                        break;
                    }
                case "uint64":
                    {
                        enumRet = ValueType.UInt64Value;
                        break;
                    }
                case "float":
                    {
                        enumRet = ValueType.FloatValue;
                        break;
                    }
                case "double":
                    {
                        enumRet = ValueType.DoubleValue;
                        break;
                    }
                case "string":
                    {
                        enumRet = ValueType.StringValue;
                        break;
                    }
                case "datetime":
                    {
                        enumRet = ValueType.DateTimeValue;
                        break;
                    }
                case "uuid":
                    {
                        enumRet = ValueType.UUIDValue;
                        break;
                    }
                case "array":
                    {
                        enumRet = ValueType.ArrayValue;
                        break;
                    }
                case "object":
                    {
                        enumRet = ValueType.ObjectValue;
                        break;
                    }
            }

            return (enumRet);
        }

        /// <summary>
        /// Shared by every ProcessValue call on the instance and never reset. It starts at
        /// Reserved, 0x0020, and is incremented before use, so indexes begin at 0x0021 and values
        /// up to 0x0020 are never assigned. Past 0xFFFF it wraps to 0 in an unchecked context.
        /// </summary>
        private UInt16 _valueIndex = (UInt16)ValueType.Reserved;
    }
}
