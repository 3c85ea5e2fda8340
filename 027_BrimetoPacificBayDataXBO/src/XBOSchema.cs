/*
 * Keeps the entries of one schema level in two dictionaries, one keyed by ushort index and one by
 * name. The data reader resolves a record's index through the first, and callers can look entries
 * up by name through the second. Both maps are created on the first Add and filled together.
 * Before that, Count is zero, lookups return null and enumeration is empty. Object entries carry
 * their own XBOSchema in XBOSchemaValue.Values, one level per object.
 */
using System.Collections.Generic;
using System.Collections;


namespace Brimeto.PacificBay.Data.XBO
{
    public class XBOSchema : IEnumerable<XBOSchemaValue>
    {
        public enum ValueType : ushort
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
            ObjectValue = 0x10
        }

        private Dictionary<ushort, XBOSchemaValue> _schemaByIndex = null;
        private Dictionary<string, XBOSchemaValue> _schemaByName = null;

        public int Count
        {
            get
            {
                if (_schemaByIndex == null)
                {
                    return 0;
                }

                return _schemaByIndex.Count;
            }
        }

        public void Add(XBOSchemaValue value)
        {
            if (_schemaByIndex == null)
            {
                _schemaByIndex = new Dictionary<ushort, XBOSchemaValue>(1);
            }

            if (_schemaByName == null)
            {
                _schemaByName = new Dictionary<string, XBOSchemaValue>(1);
            }

            // Dictionary.Add throws ArgumentException on a duplicate key, and
            // ArgumentNullException on a null name. The index entry is stored first, so a
            // duplicate name throws after the index map already holds the new entry.
            _schemaByIndex.Add(value.Index, value);
            _schemaByName.Add(value.Name, value);
        }

        public XBOSchemaValue ValueByIndex(ushort valueIndex)
        {
            if (_schemaByIndex == null)
            {
                return null;
            }

            XBOSchemaValue schemaValue = null;
            if (_schemaByIndex.TryGetValue(valueIndex, out schemaValue) == false)
            {
                return null;
            }
            return schemaValue;
        }

        public XBOSchemaValue ValueByName(string valueName)
        {
            if (_schemaByName == null)
            {
                return null;
            }

            XBOSchemaValue schemaValue = null;
            // Name lookup uses the default string comparer, which is case-sensitive.
            if (_schemaByName.TryGetValue(valueName, out schemaValue) == false)
            {
                return null;
            }
            return schemaValue;
        }

        public IEnumerator<XBOSchemaValue> GetEnumerator()
        {
            if (_schemaByIndex == null)
            {
                // An empty schema yields an empty enumerator.
                return new List<XBOSchemaValue>().GetEnumerator();
            }

            // The order follows the index dictionary's Values, and Dictionary does not tie that
            // order to the order of Add.
            return _schemaByIndex.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (_schemaByIndex == null)
            {
                return new List<XBOSchemaValue>().GetEnumerator();
            }

            return (IEnumerator)_schemaByIndex.Values.GetEnumerator();
        }
    }
}
