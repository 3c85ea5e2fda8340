/*
 * Base for device classes, with the subclass as its own type argument so that equality can be
 * typed to the concrete class. Two devices are equal only when their runtime types match and their
 * identifiers match ordinally. The hash code comes from Identifier alone. The Name supplied by
 * each subclass appears in ToString.
 */
using System;

namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    public abstract class DeviceSkeleton<TImplementation>
        where TImplementation : DeviceSkeleton<TImplementation>
    {
        public abstract string Name { get; }

        public DeviceSkeleton(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }

        public bool Equals(ISupportedDevice other)
        {
            // An argument that is not a TImplementation becomes null here, so the comparison
            // returns false.
            return EqualsImpl(other as TImplementation);
        }

        private bool EqualsImpl(TImplementation other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if ((object) other == null)
            {
                return false;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // Ordinal comparison is case-sensitive, so "0A:1B" and "0a:1b" differ.
            return String.CompareOrdinal(Identifier, other.Identifier) == 0;
        }

        public override bool Equals(object obj)
        {
            return EqualsImpl(obj as TImplementation);
        }

        public override int GetHashCode()
        {
            // A null Identifier throws here.
            return Identifier.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("{{Device name: \"{0}\", identifier: {1}}}", Name, Identifier);
        }
    }
}
