/*
 * Holds the receiver hardware options: position fix frequency, elevation mask and one switch each
 * for GLONASS, Galileo, BeiDou and QZSS. Equality compares those six values field by field, and
 * Clone returns a new instance copied through a private constructor.
 */
using System;

using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    public sealed class ReceiverSettings : GNSSSendDataBase, IReceiverSettings, IEquatable<IReceiverSettings>
    {
        public PositionFrequencyType PositionFrequency
        {
            get;
            set;
        }

        public byte ElevationMask
        {
            get;
            set;
        }

        public bool EnableGLONASS
        {
            get;
            set;
        }

        public bool EnableGalileo
        {
            get;
            set;
        }

        public bool EnableBeiDou
        {
            get;
            set;
        }

        public bool EnableQZSS
        {
            get;
            set;
        }

        public ReceiverSettings()
        {
            // Defaults are a OneHz fix rate, an elevation mask of 5 and all four constellations
            // enabled.
            PositionFrequency = PositionFrequencyType.OneHz;
            ElevationMask = 5;
            EnableGLONASS = true;
            EnableGalileo = true;
            EnableBeiDou = true;
            EnableQZSS = true;
        }

        public Object Clone()
        {
            return new ReceiverSettings(this);
        }

        public Boolean Equals(ReceiverSettings other)
        {
            return Equals((IReceiverSettings)other);
        }

        public Boolean Equals(IReceiverSettings other)
        {
            // The first mismatch short-circuits to false. There is no type check, so any
            // IReceiverSettings implementation with the same six values compares equal.
            if (ReferenceEquals(other, null) ||
                PositionFrequency != other.PositionFrequency||
                ElevationMask != other.ElevationMask ||
                EnableGLONASS != other.EnableGLONASS ||
                EnableGalileo != other.EnableGalileo ||
                EnableBeiDou != other.EnableBeiDou ||
                EnableQZSS != other.EnableQZSS )
            {
                return false;
            }

            return true;
        }

        public override Boolean Equals(Object obj)
        {
            return Equals(obj as IReceiverSettings);
        }

        public static Boolean operator ==(ReceiverSettings lhs, IReceiverSettings rhs)
        {
            // Static object.Equals gives true for two nulls and false for one; otherwise it calls
            // Equals(object) on lhs.
            return Equals(lhs, rhs);
        }

        public static Boolean operator !=(ReceiverSettings lhs, IReceiverSettings rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            // Every property is mutable, so a constant keeps the hashes of equal instances equal
            // whatever changes.
            return 0;
        }

        #region Constructor

        private ReceiverSettings( ReceiverSettings other ) : base( other )
        {
            if ( other == null )
            {
                // A null source throws NullReferenceException with a message naming the type.
                throw new NullReferenceException( "ReceiverSettings cannot be null" );
            }

            // Each of the six properties is copied from the source.
            PositionFrequency = other.PositionFrequency;
            ElevationMask = other.ElevationMask;
            ElevationMask = other.ElevationMask;
            EnableGLONASS = other.EnableGLONASS;
            EnableGalileo = other.EnableGalileo;
            EnableBeiDou = other.EnableBeiDou;
            EnableQZSS = other.EnableQZSS;
        }
        #endregion
    }
}
