/*
 * Decodes a geodetic position payload into a PosLLHData object by reading seven 32-bit fields in
 * order. The result is stored in Data, and the object is marked valid with the frame timestamp.
 * Any exception during the reads is logged and leaves Data null and the object unmarked.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_POSLLH : UBXReceivedDataBase
    {
        #region Properties

        /// <summary>The data from the frame</summary>
        public PosLLHData Data { get; private set; }

        #endregion

        #region Constructors

        public ReceivedData_UBX_NAV_POSLLH(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_POSLLH)
        {
            try
            {
                // The reads follow the payload order with no offsets, 28 bytes in all: longitude
                // comes before latitude, and ellipsoid height before sea-level height.
                uint tow = frame.GetUInt32Value();
                // Position and heights are read as signed values so that western, southern and
                // below-reference values stay negative.
                int longitude = frame.GetInt32Value();
                int latitude = frame.GetInt32Value();
                int heightHAE = frame.GetInt32Value();
                int height = frame.GetInt32Value();
                uint horizontalAccuracy = frame.GetUInt32Value();
                uint verticalAccuracy = frame.GetUInt32Value();

                // Create a data object to return information back
                PosLLHData pesLLHSkyTraqProtocol = new PosLLHData(tow, longitude, latitude, heightHAE, height, horizontalAccuracy, verticalAccuracy);

                Data = pesLLHSkyTraqProtocol;

                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_POSLLH>(this).Error(ex.Message, ex);
            }

        }

        #endregion

        #region Data Members
        
        public class PosLLHData
        {
            #region Properties

            /// <summary>
            /// Time of week (milliseconds)
            /// </summary>
            public uint TimeOfWeekMS { get; private set; }

            /// <summary>
            /// Longitude e7 deg
            /// </summary>
            public int Longitude { get; private set; }

            /// <summary>
            /// Latitude e7 deg
            /// </summary>
            public int Latitude { get; private set; }

            /// <summary>
            /// Height above ellipsoid mm
            /// </summary>
            public int AltitudeHAE { get; private set; }

            /// <summary>
            /// Height above mean sea level mm
            /// </summary>
            public int AltitudeMSL { get; private set; }

            /// <summary>
            ///  Horizontal estimated accuracy mm
            /// </summary>
            public uint HorizontalEstimate { get; private set; }

            /// <summary>
            /// Vertical estimated accuracy mm
            /// </summary>
            public uint VerticalEstimate { get; private set; }
            
            #endregion

            #region Constructors

            /// <summary>
            /// Values are stored unscaled; with the e7 degree unit noted above, a raw longitude of
            /// 1234567890 means 123.4567890 degrees, and with the mm unit a height of 15250 means
            /// 15.25 m.
            /// </summary>
            public PosLLHData(
                uint timeOfWeekMS,
                int longitude,
                int latitude,
                int altitudeHAE,
                int altitudeMSL,
                uint horizontalEstimate,
                uint verticalEstimate)
            {
                TimeOfWeekMS = timeOfWeekMS;

                // Position and height arguments are all int, so passing latitude and longitude in
                // swapped order would compile silently; the caller above passes longitude first to
                // match this signature.
                Longitude = longitude;
                Latitude = latitude;
                AltitudeHAE = altitudeHAE;
                AltitudeMSL = altitudeMSL;

                HorizontalEstimate = horizontalEstimate;
                VerticalEstimate = verticalEstimate;
            }
            #endregion
        }
        #endregion
    }
}
