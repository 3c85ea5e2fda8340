using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.PacificBay.Data.XBO
{
    /// <summary>
    /// A group of Values identified by name
    /// </summary>
    public class XBODataSet : IEnumerable<IXBODataValue>, IEquatable<XBODataSet>
    {
        /// <summary>
        /// Stays null until the first Add, so null means empty. Keys use the default string
        /// comparer, so lookups here are case-sensitive, even though XBODataValue compares names
        /// ignoring case.
        /// </summary>
        private Dictionary<string, IXBODataValue> _valuesByName;

        /// <summary>
        /// The encoding type of a value. This is the serializer's data type identifier.
        /// </summary>
        public enum ValueType : ushort
        {
            /// <summary>
            /// An undefined value type.
            /// </summary>
            None = 0,

            /// <summary>
            /// A boolean true or false value.
            /// </summary>
            BoolValue = 1,

            /// <summary>
            /// An 8-bit signed value.
            /// </summary>
            Int8Value = 2,

            /// <summary>
            /// An 8-bit unsigned value.
            /// </summary>
            UInt8Value = 3,

            /// <summary>
            /// A 16-bit signed value.
            /// </summary>
            Int16Value = 4,

            /// <summary>
            /// A 16-bit unsigned value.
            /// </summary>
            UInt16Value = 5,

            /// <summary>
            /// A 32-bit signed value.
            /// </summary>
            Int32Value = 6,

            /// <summary>
            /// A 32bit unsigned value.
            /// </summary>
            UInt32Value = 7,

            /// <summary>
            /// A 64-bit signed value.
            /// </summary>
            Int64Value = 8,

            /// <summary>
            /// A 64-bit unsigned value.
            /// </summary>
            UInt64Value = 9,

            /// <summary>
            /// A single float value
            /// </summary>
            FloatValue = 10,

            /// <summary>
            /// A double float value
            /// </summary>
            DoubleValue = 11,

            /// <summary>
            /// A string value
            /// </summary>
            StringValue = 12,

            /// <summary>
            /// A date time value
            /// </summary>
            DateTimeValue = 13,

            /// <summary>
            /// A UUID value
            /// </summary>
            UUIDValue = 14,

            /// <summary>
            /// A collection of Values
            /// </summary>
            ArrayValue = 15,

            /// <summary>
            /// An object or reference value
            /// </summary>
            ObjectValue = 16,
        };

        /// <summary>
        /// Get the count of values in the packet.
        /// </summary>
        public int Count
        {
            get
            {
                if (_valuesByName == null)
                {
                    return 0;
                }
                return _valuesByName.Count;
            }
        }

        /// <summary>
        /// Add a value to the packet.
        /// </summary>
        /// <param name="value">The value to add.</param>
        public void Add(IXBODataValue value)
        {
            if (_valuesByName == null)
            {
                _valuesByName = new Dictionary<string, IXBODataValue>(1);
            }

            // Throws ArgumentException when a value with the same name is already present, because
            // names are the dictionary keys. A null value fails at value.Name before anything is
            // stored.
            _valuesByName.Add(value.Name, value);
        }

        /// <summary>
        /// Get a named datavalue
        /// </summary>
        /// <param name="valueName">The name of the DataValue to retreive</param>
        /// <returns></returns>
        public IXBODataValue ValueByName(string valueName)
        {
            // An empty set has no dictionary, so every lookup returns null.
            if (_valuesByName == null)
            {
                return null;
            }

            IXBODataValue value = null;
            // A null valueName throws from TryGetValue once any value exists, but returns null on
            // an empty set.
            if(!_valuesByName.TryGetValue(valueName, out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Get if the packets are equal.
        /// </summary>
        /// <param name="other">The other packet to check against.</param>
        /// <returns>True if the packets are equal, false otherwise.</returns>
        public override bool Equals(object other)
        {
            // Any object that is not an XBODataSet becomes null and compares unequal.
            return Equals(other as XBODataSet);
        }

        /// <summary>
        /// Get if the packets are equal.
        /// </summary>
        /// <param name="other">The other packet to check against.</param>
        /// <returns>True if the packets are equal, false otherwise.</returns>
        public bool Equals(XBODataSet other)
        {
            // Check for null on left side.
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (Count != other.Count)
            {
                return false;
            }

            // Both sets are empty here, and their dictionaries may be null, so this must return
            // before the loop touches _valuesByName.
            if (Count == 0)
            {
                return true;
            }

            bool result = true;
            IXBODataValue otherValue = null;

            foreach(KeyValuePair<string, IXBODataValue> thisValue in _valuesByName)
            {
                // other._valuesByName cannot be null here because both counts are equal and
                // non-zero. Equal counts plus every key being found means both sets hold the same
                // names.
                if(!other._valuesByName.TryGetValue(thisValue.Key, out otherValue))
                {
                    result = false;
                    break;
                }

                // The reference check skips a possibly recursive Equals when both sets share the
                // same value instance.
                if(!object.ReferenceEquals(thisValue.Value, otherValue) && !object.Equals(thisValue.Value, otherValue))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Get the hash code for this packet.
        /// </summary>
        /// <returns>The hash code for the packet.</returns>
        public override int GetHashCode()
        {
            // A constant keeps equal sets hashing equally whatever their contents. Every set
            // shares one hash bucket.
            return 0;
        }

        /// <summary>
        /// Get the enumerator for this collection.
        /// </summary>
        /// <returns>An iterator for the values.</returns>
        public IEnumerator<IXBODataValue> GetEnumerator()
        {
            if (_valuesByName == null)
            {
                // Lets a set that was never added to be enumerated without a dictionary.
                return Enumerable.Empty<IXBODataValue>().GetEnumerator();
            }
            // Dictionary enumeration order is unspecified, so callers must not rely on insertion
            // order.
            return _valuesByName.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A named datavalue.  
    /// </summary>
    public class XBODataValue : IXBODataValue, IEquatable<IXBODataValue>
    {
        /// <summary>
        /// Object values are always XBODataSet.ValueType.ObjectValue
        /// </summary>
        public XBODataSet.ValueType Type
        {
            get { return XBODataSet.ValueType.ObjectValue; }
        }
        /// <summary>
        /// The name of the data value.
        /// </summary>
        public string Name { get; private set; }
        
        /// <summary>
        /// The object value
        /// </summary>
        public object Object
        {
            get { return null; }
        }

        /// <summary>
        /// The child XBODataSet
        /// </summary>
        public XBODataSet Values { get; private set; }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="valueName">Name of the value</param>
        /// <param name="values">Child values</param>
        public XBODataValue(string valueName, XBODataSet values)
        {
            Name = valueName;
            Values = values;
        }

        /// <summary>
        /// Cannot convert general objects explicitly
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <returns></returns>
        public U ToSpecifcValue<U>()
        {
            // This always throws, because a nested group has no single primitive form.
            throw new InvalidOperationException("Cannot convert object values to specific primitive values.");
        }

        /// <summary>
        /// Tests for equals
        /// </summary>
        /// <param name="other">The other</param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            return Equals(other as IXBODataValue);
        }

        /// <summary>
        /// Tests for equals
        /// </summary>
        /// <param name="other">The other</param>
        /// <returns></returns>
        public bool Equals(IXBODataValue other)
        {
            // Check for null on left side.
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Type is always ObjectValue and Object is always null, so only Name and Values decide
            // the result. Names match ignoring case under the invariant culture, and Values
            // compare through XBODataSet.Equals. Two null Values are equal.
            return this.Type == other.Type && StringComparer.InvariantCultureIgnoreCase.Equals(this.Name, other.Name) && object.Equals(this.Object, other.Object) && object.Equals(this.Values, other.Values);
        }

        /// <summary>
        /// Routes to the interface overload so both typed calls compare the same way.
        /// </summary>
        public bool Equals(XBODataValue other)
        {
            return Equals(other as IXBODataValue);
        }

        /// <summary>
        /// Get the hash code for this packet.
        /// </summary>
        /// <returns>The hash code for the packet.</returns>
        public override int GetHashCode()
        {
            // Names compare ignoring case, so a hash built from Name would have to ignore case as
            // well. A constant keeps equal values hashing equally.
            return 0;
        }
    }
}
