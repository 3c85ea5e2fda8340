/*
 * Lists the RTK radio initialisation kinds under fixed codes 0 to 4; NotInitialised is 0 and so
 * also the default value.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioAdditionalErrorInfoType
    {
        // DO NOT CHANGE VALUES
        NotInitialised = 0,
        UserSuppliedAPC = 1,
        AutoInitialisedStatic = 2,
        RealTimeFastStatic = 3,
        RealTimeOTF = 4
    }
}
