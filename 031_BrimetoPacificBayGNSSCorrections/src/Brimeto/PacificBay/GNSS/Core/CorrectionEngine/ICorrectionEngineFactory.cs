namespace Brimeto.PacificBay.GNSS.Core.CorrectionEngine
{
    /// <summary>
    /// Creates correction engines.
    /// </summary>
    public interface ICorrectionEngineFactory
    {
        ICorrectionEngine Create();
    }
}
