using System;
using System.Globalization;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    //  =============================================================================
    //
    //	   SSSSS   EEEEE  TTTTTT  TTTTTT  II  NN    N   GGGGG   NN    N  TTTTTT  RRRRR   IIIII  PPPP
    //    S       E        TT      TT    II  N N   N  G        N N   N    TT    R   R    I    P   P
    //   S        EE       TT      TT    II  N  N  N  G        N  N  N    TT    RRRRR    I    PPPP
    //    S       E        TT      TT    II  N   N N  G    GG  N   N N    TT    R  R     I    P
    //	   SSSSS   EEEEE    TT      TT    II  N    NN   GGGGG   N    NN    TT    R   R IIIII  P
    //
    //  =============================================================================

    public interface ISettingsNTRIP : IEquatable<ISettingsNTRIP>
    {
        NTRIPSourceTableEntry SourceDetails { get; set; }
        String Username { get; set; }
        String Password { get; set; }

        /// <summary>
        /// The copy is shallow; SourceDetails is shared with the original.
        /// </summary>
        ISettingsNTRIP Clone();
    }

    //  =============================================================================

    public class SettingsNTRIP : ISettingsNTRIP
    {
        public NTRIPSourceTableEntry SourceDetails { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }

        //  =============================================================================

        public override String ToString()
        {
            // The password is printed in plain text in the output.
            return String.Format(CultureInfo.InvariantCulture,
                "[SourceDetails: {0}, Username: {1}, Password: {2}]",
                     (SourceDetails == null ? "(null)" : (object)SourceDetails), (Username == null ? "(null)" : Username), (Password == null ? "(null)" : Password));
        }

        //  =============================================================================

        public SettingsNTRIP()
        {
            SourceDetails = null;
            Username = null;
            Password = null;
        }

        //  =============================================================================

        public SettingsNTRIP(NTRIPSourceTableEntry sourceDetails, string userID, string password)
        {
            SourceDetails = sourceDetails;
            Username = userID;
            Password = password;
        }

        //  =============================================================================

        public SettingsNTRIP(ISettingsNTRIP other)
        {
            SourceDetails = other.SourceDetails;
            Username = other.Username;
            Password = other.Password;
        }

        //  =============================================================================

        public virtual ISettingsNTRIP Clone()
        {
            return new SettingsNTRIP(this);
        }

        //  =============================================================================

        public static bool operator ==(SettingsNTRIP first, ISettingsNTRIP second)
        {
            return Object.Equals(first, second);
        }

        //  =============================================================================

        public static bool operator !=(SettingsNTRIP first, ISettingsNTRIP second)
        {
            return !(first == second);
        }

        //  =============================================================================

        public override bool Equals(Object o)
        {
            if (o == null)
                return false;

            if (ReferenceEquals(this, o))
                return true;

            // Objects of different runtime types, including subclasses, never compare equal.
            if (GetType() != o.GetType())
                return false;

            var other = (SettingsNTRIP)o;

            return Object.Equals(SourceDetails, other.SourceDetails)
             && StringComparer.InvariantCulture.Equals(Username, other.Username)
             && StringComparer.InvariantCulture.Equals(Password, other.Password);
        }

        //  =============================================================================

        public Boolean Equals(ISettingsNTRIP other)
        {
            return Equals((object)other);
        }

        //  =============================================================================

        public override int GetHashCode()
        {
            // Every instance gets the same hash, which stays in line with Equals but makes all
            // instances share one bucket.
            return 0;
        }
    }
}
