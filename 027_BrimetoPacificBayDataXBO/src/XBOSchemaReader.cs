/*
 * Builds an XBOSchema from a stream of framed entry records. Each record gives an index, a name, a
 * type code and, for arrays, an element type code. Read calls ReadValues, which loops over the
 * instance ReadValue until it returns something other than Success. Object entries recurse into
 * ReadValues with a fresh XBOSchema, which becomes the entry's nested schema. ToSchemaValueType
 * maps the raw ushort type codes to XBOSchema.ValueType, and XBODataReader consults the resulting
 * schema to decode data records.
 */
using System;
using System.IO;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Data.XBO
{
    using static Core.StreamAccessor;

    public class XBOSchemaReader
    {
        private enum ResultType
        {
            None = 0,
            Success,
            EndOfValue,
            EndOfStream,
            Error
        }

        /// <summary>
        /// Schema records open with 0xDE and close with 0xAD. In XBODataReader, 0xDE is instead the
        /// byte that closes a record.
        /// </summary>
        private enum TokenType : ushort
        {
            None = 0x00,
            valueStart = 0xDE,
            valueEnd = 0xAD
        }

        private enum ValueType : ushort
        {
            None = 0x00,
            BoolValue = 0x01,
            Int8Value = 0x02,
            UInt8Value = 0x03,
            Int16Value = 0x04,
            UInt16Value = 0x05,
            Int32Value = 0x06,
            UInt32Value = 0x07,
            Int64Value = 0x08,
            UInt64Value = 0x09,
            FloatValue = 0x0A,
            DoubleValue = 0x0B,
            StringValue = 0x0C,
            DateTimeValue = 0x0D,
            UUIDValue = 0x0E,
            ArrayValue = 0x0F,
            ObjectValue = 0x10,
            Reserved = 0x20
        }

        /// <summary>
        /// Returns true with the schema when reading stops at end of stream, and false with schema
        /// null on any error. A stream that starts with 0xAD fails, because the end check needs at
        /// least one entry to have been read already.
        /// </summary>
        public bool Read(Stream stream, out XBOSchema schema)
        {
            var readSchema = new XBOSchema();
            schema = null;

            var actionResult = ResultType.None;
            actionResult = this.ReadValues(stream, readSchema);
            switch (actionResult)
            {
                case ResultType.None:
                    return false;
                case ResultType.Success:
                case ResultType.EndOfValue:
                case ResultType.EndOfStream:
                    schema = readSchema;
                    break;
                default:
                    return false;
            }
            return true;
        }

        private ResultType ReadValues(Stream stream, XBOSchema schema)
        {
            ResultType actionResult = ResultType.None;

            var processNextValue = true;
            while (processNextValue)
            {
                actionResult = this.ReadValue(stream, schema);
                switch (actionResult)
                {
                    case ResultType.None:
                    case ResultType.EndOfValue:
                    case ResultType.EndOfStream:
                        processNextValue = false;
                        break;
                    case ResultType.Success:
                        continue;
                    default:
                        processNextValue = false;
                        break;
                }
            }
            return actionResult;
        }

        /// <summary>
        /// Reads one entry record: 0xDE, a ushort index, the name via GetOneByteCount, and a ushort
        /// type code. An extra ushort element type follows only when the type code is ArrayValue.
        /// Then come either nested entries for an object or a closing 0xAD. Example: 0xDE, index 1,
        /// name "id", type 0x06, 0xAD adds entry 1 "id" of Int32Value with ArrayType None and
        /// returns Success.
        /// </summary>
        private ResultType ReadValue(Stream stream, XBOSchema schema)
        {
            ResultType actionResult = ResultType.None;
            byte valueToken = 0;

            try
            {
                if (stream.Get(out valueToken) == false)
                {
                    return ResultType.EndOfStream;
                }

                // An end byte only counts as closing when this level already has an entry. On an
                // empty level it falls through to the start check and fails, so an object entry
                // must declare at least one member.
                if (valueToken == (ushort)TokenType.valueEnd && schema.Count > 0)
                {
                    return ResultType.EndOfValue;
                }

                if (valueToken != (ushort)TokenType.valueStart)
                {
                    return ResultType.Error;
                }

                ushort valueIndex = 0;
                string valueName = string.Empty;
                ushort valueType = 0;
                ushort arrayType = 0;

                if (stream.Get(out valueIndex) == false)
                {
                    return ResultType.Error;
                }

                if (stream.GetOneByteCount(out valueName) == false)
                {
                    return ResultType.Error;
                }

                if (stream.Get(out valueType) == false)
                {
                    return ResultType.Error;
                }

                // Only array entries carry an element type. For every other type, arrayType stays
                // 0, which maps to None.
                if (valueType == (ushort)ValueType.ArrayValue)
                {
                    if (stream.Get(out arrayType) == false)
                    {
                        return ResultType.Error;
                    }
                }

                if (valueType == (ushort)ValueType.ObjectValue)
                {
                    var valueSchema = new XBOSchema();

                    // The nested loop stops on the 0xAD that closes the object, so that byte also
                    // serves as the entry's own end byte, and the trailing check below is skipped
                    // for objects. An object record is therefore 0xDE, index, name, 0x10, member
                    // records, 0xAD.
                    actionResult = this.ReadValues(stream, valueSchema);
                    if (actionResult == ResultType.None ||
                        actionResult == ResultType.EndOfStream ||
                        actionResult == ResultType.Error)
                    {
                        return ResultType.Error;
                    }

                    // A duplicate index or name makes XBOSchema.Add throw, and the catch below
                    // turns that into Error.
                    schema.Add(new XBOSchemaValue
                    (
                        valueIndex: valueIndex,
                        valueName: valueName,
                        valueType: ToSchemaValueType(valueType),
                        values: valueSchema
                    ));
                }
                else
                {
                    schema.Add(new XBOSchemaValue
                    (
                        valueIndex: valueIndex,
                        valueName: valueName,
                        valueType: ToSchemaValueType(valueType),
                        arrayType: ToSchemaValueType(arrayType)
                    ));
                }

                if (actionResult != ResultType.EndOfValue)
                {
                    if (stream.Get(out valueToken) == false)
                    {
                        return ResultType.Error;
                    }

                    if (valueToken != (ushort)TokenType.valueEnd)
                    {
                        return ResultType.Error;
                    }
                }
                return ResultType.Success;
            }
            catch (Exception exception)
            {
                Log.Instance(this).Error(exception.Message, exception);
            }
            return ResultType.Error;
        }

        /// <summary>
        /// Maps a raw type code onto the XBOSchema.ValueType of the same name. Codes outside 0x00
        /// to 0x10, including the local Reserved value 0x20, become None. XBODataReader then treats
        /// such an entry as having no payload.
        /// </summary>
        private XBOSchema.ValueType ToSchemaValueType(ushort valueType)
        {
            switch ((ValueType)valueType)
            {
                case ValueType.None:
                    return XBOSchema.ValueType.None;
                case ValueType.BoolValue:
                    return XBOSchema.ValueType.BoolValue;
                case ValueType.Int8Value:
                    return XBOSchema.ValueType.Int8Value;
                case ValueType.UInt8Value:
                    return XBOSchema.ValueType.UInt8Value;
                case ValueType.Int16Value:
                    return XBOSchema.ValueType.Int16Value;
                case ValueType.UInt16Value:
                    return XBOSchema.ValueType.UInt16Value;
                case ValueType.Int32Value:
                    return XBOSchema.ValueType.Int32Value;
                case ValueType.UInt32Value:
                    return XBOSchema.ValueType.UInt32Value;
                case ValueType.Int64Value:
                    return XBOSchema.ValueType.Int64Value;
                case ValueType.UInt64Value:
                    return XBOSchema.ValueType.UInt64Value;
                case ValueType.FloatValue:
                    return XBOSchema.ValueType.FloatValue;
                case ValueType.DoubleValue:
                    return XBOSchema.ValueType.DoubleValue;
                case ValueType.StringValue:
                    return XBOSchema.ValueType.StringValue;
                case ValueType.DateTimeValue:
                    return XBOSchema.ValueType.DateTimeValue;
                case ValueType.UUIDValue:
                    return XBOSchema.ValueType.UUIDValue;
                case ValueType.ArrayValue:
                    return XBOSchema.ValueType.ArrayValue;
                case ValueType.ObjectValue:
                    return XBOSchema.ValueType.ObjectValue;
                default:
                    return XBOSchema.ValueType.None;
            }
        }
    }
}
