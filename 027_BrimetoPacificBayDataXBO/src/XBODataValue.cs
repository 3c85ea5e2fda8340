/*
 * Holds one decoded value: its XBODataSet type tag, its name, the value boxed as an object, and an
 * optional nested set. Equality compares the type, the name ignoring case, the value and the
 * nested set.
 */
using System;

namespace Brimeto.PacificBay.Data.XBO
{
    public class XBODataValue<T> : IXBODataValue, IEquatable<IXBODataValue>
    {
        public XBODataSet.ValueType Type { get; private set; }
        public string Name { get; private set; }
        public Object Object { get; private set; }
        public XBODataSet Values { get; private set; }

        public XBODataValue(XBODataSet.ValueType valueType, string valueName, T valueObject) : this(valueType, valueName, valueObject, null)
        {
        }

        public XBODataValue(XBODataSet.ValueType valueType, string valueName, T valueObject, XBODataSet values)
        {
            this.Type = valueType;
            this.Name = valueName;
            this.Object = valueObject;
            this.Values = values;
        }

        /// <summary>
        /// The cast unboxes without converting, so U must match the stored type exactly. An
        /// Int32Value needs U = int, and asking for long throws InvalidCastException.
        /// </summary>
        public U ToSpecifcValue<U>()
        {
            if (this.Type == XBODataSet.ValueType.ObjectValue)
            {
                throw new InvalidOperationException("Cannot convert object values to specific primitive values.");
            }

            return (U)this.Object;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IXBODataValue);
        }

        public bool Equals(IXBODataValue other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Type == other.Type &&
                   StringComparer.InvariantCultureIgnoreCase.Equals(Name, other.Name) &&
                   Object.Equals(Object, other.Object) &&
                   Object.Equals(Values, other.Values);
        }

        public bool Equals(XBODataValue<T> other)
        {
            return Equals(other as IXBODataValue);
        }

        /// <summary>
        /// The hash code is the same constant for every instance, so values that Equals treats as
        /// equal, such as names differing only in case, always share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

    }
}
