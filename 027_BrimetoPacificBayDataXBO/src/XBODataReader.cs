/*
 * Decodes a stream of data records against a previously read XBOSchema into an XBODataSet. Read
 * drives ReadValues, which calls the instance ReadValue in a loop until that call reports anything
 * other than Success. Each call consumes one record: a start byte, a ushort schema index, a
 * payload and an end byte. The index is resolved in the schema to get the name and type. Primitive
 * payloads are decoded by the static ReadValue overload, and object entries recurse into
 * ReadValues with the entry's nested schema and a fresh data set. The reader keeps no fields, so
 * the stream position is the only state shared across calls, and records must be read strictly in
 * order.
 */
using System;
using System.IO;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Data.XBO
{
    using static Core.StreamAccessor;

    public class XBODataReader
    {
        /// <summary>
        /// Outcome of reading one record. Success means a whole record was added and reading goes
        /// on. EndOfValue means an end byte appeared where a record should start, which closes a
        /// nested object. EndOfStream means no byte could be read at a record boundary. Error
        /// covers every malformed or unreadable input.
        /// </summary>
        private enum ResultType
        {
            None = 0,
            Success,
            EndOfValue,
            EndOfStream,
            Error
        }

        /// <summary>
        /// Marker bytes framing each data record: 0xC0 opens it and 0xDE closes it. In
        /// XBOSchemaReader, 0xDE is instead the byte that opens a record.
        /// </summary>
        private enum TokenType : ushort
        {
            None = 0x00,
            valueStart = 0xC0,
            valueEnd = 0xDE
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
        /// Returns true with the decoded set when reading stops at the end of the stream or at a
        /// stray end byte; the rest of the stream is then left unread. On any error it returns
        /// false with values left null, and the values read before the error are discarded.
        /// Example: two complete records followed by end of stream yield a set of two values and
        /// true.
        /// </summary>
        public bool Read(Stream stream, XBOSchema schema, out XBODataSet values)
        {
            var readValues = new XBODataSet();
            values = null;

            var actionResult = ResultType.None;
            actionResult = this.ReadValues(stream, schema, readValues);
            switch (actionResult)
            {
                case ResultType.None:
                    return false;
                case ResultType.Success:
                case ResultType.EndOfValue:
                case ResultType.EndOfStream:
                    values = readValues;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads sibling records into one set until a record does not return Success. It hands back
        /// that last result so the caller can tell a closing end byte (EndOfValue) apart from end
        /// of stream or an error. A nested object depends on the loop stopping on EndOfValue.
        /// </summary>
        private ResultType ReadValues(Stream stream, XBOSchema schema, XBODataSet values)
        {
            ResultType actionResult = ResultType.None;

            var processNextValue = true;
            while (processNextValue)
            {
                actionResult = this.ReadValue(stream, schema, values);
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
        /// Reads one framed record, and the first byte decides the case. No byte gives EndOfStream.
        /// 0xDE gives EndOfValue, so an empty list is allowed and nested lists end here. Any byte
        /// other than 0xC0 is an Error. Any exception thrown while reading, including from the
        /// stream accessors, is logged and turned into Error.
        /// </summary>
        private ResultType ReadValue(Stream stream, XBOSchema schema, XBODataSet values)
        {
            ResultType actionResult = ResultType.None;
            byte valueToken = 0;

            try
            {
                if (stream.Get(out valueToken) == false)
                {
                    return ResultType.EndOfStream;
                }

                if (valueToken == (ushort)TokenType.valueEnd)
                {
                    return ResultType.EndOfValue;
                }

                if (valueToken != (ushort)TokenType.valueStart)
                {
                    return ResultType.Error;
                }

                // The ushort index selects the schema entry. An index absent from the given schema
                // fails the record, so records inside an object must use indices from that
                // object's own nested schema.
                ushort valueIndex = 0;
                if (stream.Get(out valueIndex) == false)
                {
                    return ResultType.Error;
                }

                // ValueByIndex returns null both for an unknown index and for a schema with no
                // entries, so both cases fail here.
                var schemaValue = schema.ValueByIndex(valueIndex);
                if (schemaValue == null)
                {
                    return ResultType.Error;
                }

                valueIndex = schemaValue.Index;
                string valueName = schemaValue.Name;
                var valueType = schemaValue.Type;
                var arrayType = schemaValue.ArrayType;

                // Array entries can be declared by the schema but are not decoded here, so any
                // record whose schema entry is an array fails.
                if (valueType == XBOSchema.ValueType.ArrayValue)
                {
                    return ResultType.Error;
                }

                if (valueType == XBOSchema.ValueType.ObjectValue)
                {
                    var valueObject = new XBODataSet();

                    // The nested list has no separate end byte of its own: the 0xDE that stops the
                    // inner ReadValues is the object's closing byte. An object record therefore
                    // looks like 0xC0, index, member records, 0xDE. Running out of stream inside
                    // the object gives EndOfStream, which is rejected here as an Error.
                    actionResult = this.ReadValues(stream, schemaValue.Values, valueObject);
                    if (actionResult != ResultType.EndOfValue)
                    {
                        return ResultType.Error;
                    }

                    values.Add(new XBODataValue
                    (
                        valueName: valueName,
                        values: valueObject
                    ));
                }
                else
                {
                    // The static overload decodes and adds primitive payloads. Its Success leaves
                    // actionResult unchanged, so the trailing end byte is still checked below.
                    actionResult = ReadValue(stream, values, valueName, valueType, arrayType);
                    if (actionResult != ResultType.Success)
                    {
                        return actionResult;
                    }
                }

                // Only primitive records reach this check with Success. Object records arrive with
                // EndOfValue because the nested loop has already consumed their closing byte.
                // Example: 0xC0, the index of an Int32 entry, an int payload, then 0xDE adds one
                // int value and returns Success.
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
                // The exception is logged, not rethrown, so the caller only sees Error.
                Log.Instance(this).Error(exception.Message, exception);
            }
            return ResultType.Error;
        }

        /// <summary>
        /// Decodes one primitive payload of the schema's type and adds it to the set as a typed
        /// XBODataValue, tagged with the matching XBODataSet type. It returns Success through the
        /// None case. A failed read returns Error without adding anything. A schema entry typed
        /// None reads no payload and adds nothing, so its record is just the start byte, the index
        /// and the end byte.
        /// </summary>
        private static ResultType ReadValue
        (
            Stream stream,
            XBODataSet values,
            string valueName,
            XBOSchema.ValueType valueType,
            XBOSchema.ValueType arrayType
        )
        {
            switch (valueType)
            {
                case XBOSchema.ValueType.BoolValue:
                    {
                        bool value = false;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<bool>
                        (
                            valueType: XBODataSet.ValueType.BoolValue,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    // Each case jumps to the None case after adding its value, so every successful
                    // payload returns Success from one place.
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.Int8Value:
                    {
                        sbyte value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<sbyte>
                        (
                            valueType: XBODataSet.ValueType.Int8Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.UInt8Value:
                    {
                        byte value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<byte>
                        (
                            valueType: XBODataSet.ValueType.UInt8Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.Int16Value:
                    {
                        short value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<short>
                        (
                            valueType: XBODataSet.ValueType.Int16Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.UInt16Value:
                    {
                        ushort value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<ushort>
                        (
                            valueType: XBODataSet.ValueType.UInt16Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.Int32Value:
                    {
                        int value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<int>
                        (
                            valueType: XBODataSet.ValueType.Int32Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.UInt32Value:
                    {
                        uint value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<uint>
                        (
                            valueType: XBODataSet.ValueType.UInt32Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.Int64Value:
                    {
                        long value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<long>
                        (
                            valueType: XBODataSet.ValueType.Int64Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.UInt64Value:
                    {
                        ulong value = 0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<ulong>
                        (
                            valueType: XBODataSet.ValueType.UInt64Value,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.FloatValue:
                    {
                        float value = 0.0f;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<float>
                        (
                            valueType: XBODataSet.ValueType.FloatValue,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.DoubleValue:
                    {
                        double value = 0.0;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<double>
                        (
                            valueType: XBODataSet.ValueType.DoubleValue,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.StringValue:
                    {
                        string value = string.Empty;
                        // Strings are read with GetOneByteCount rather than Get, so that accessor
                        // alone decides their encoding on the stream.
                        if (stream.GetOneByteCount(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<string>
                        (
                            valueType: XBODataSet.ValueType.StringValue,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.DateTimeValue:
                    {
                        DateTime value = DateTime.MinValue;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<DateTime>
                        (
                            valueType: XBODataSet.ValueType.DateTimeValue,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                case XBOSchema.ValueType.UUIDValue:
                    {
                        Guid value = Guid.Empty;
                        if (stream.Get(out value) == false)
                        {
                            return ResultType.Error;
                        }

                        values.Add(new XBODataValue<Guid>
                        (
                            valueType: XBODataSet.ValueType.UUIDValue,
                            valueName: valueName,
                            valueObject: value
                        ));
                    }
                    goto case XBOSchema.ValueType.None;
                // The instance ReadValue handles objects and rejects arrays before calling this
                // method. Reaching here with either, or with an unknown type, gives Error.
                case XBOSchema.ValueType.ObjectValue:
                default:
                    return ResultType.Error;
                case XBOSchema.ValueType.None:
                    return ResultType.Success;
            }
        }
    }
}
