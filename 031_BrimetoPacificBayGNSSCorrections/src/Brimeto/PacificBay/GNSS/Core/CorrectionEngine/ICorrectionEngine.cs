namespace Brimeto.PacificBay.GNSS.Core.CorrectionEngine
{
    /// <summary>
    /// A source of corrections that a receiver is built with.
    /// </summary>
    public interface ICorrectionEngine
    {
    }
}
