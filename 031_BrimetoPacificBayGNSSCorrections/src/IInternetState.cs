using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    /* Class to publish Internet State Updates */

    //  =============================================================================
    //
    //	  IIIII  N    N  TTTTTT  EEEEEE  RRRRR   N    N   EEEEEE  TTTTTT     SSSSS   TTTTTT   A    TTTTTT  EEEEEE
    //    I    I N N  N    TT    E       R   R   I N  N   E         TT      S        TT      A A     TT    E
    //    I    N  N N    TT    EEEE    RRRRR   N  N N   EEEE      TT       S        TT     A   A    TT    EEEE
    //    I    N   N N    TT    E       R  R    N   N N   E         TT        S       TT    AAAAA    TT    E
    //	IIIII  N    N    TT    EEEEEE  R   R   N    N   EEEEEE    TT    SSSSS     TT    A  A     TT    EEEEEE
    //
    // ==============================================================================

    public interface IInternetState
    {
        event ProtectedEventHandler<bool> StateChanged;
        bool Established { get; }
    }
}
