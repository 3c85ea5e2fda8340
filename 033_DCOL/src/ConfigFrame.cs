/*
 * Builds the payload for command code 182: a service-area byte, then, depending on that byte, part
 * of the mode array.
 */
using Brimeto.PacificBay.Core.Framing;

sealed class ConfigFrame : CommandFrameBase
{
    private byte m_byServiceAreaNo;
    private byte[] m_byVTMode;

    private byte ServiceAreaNo
    {
        get => m_byServiceAreaNo;
        set => m_byServiceAreaNo = value;
    }

    private byte[] VTMode
    {
        get => m_byVTMode;
        set => m_byVTMode = value;
    }

    public enum ModeKind : byte
    {
        None = 0,
        Short = 2,
        Long = 4
    }

    public ConfigFrame(byte bytServiceAreaNo, byte[] bytVTMode)
        : base((ReceiverCommand)182) // 0xB6
    {
        ServiceAreaNo = bytServiceAreaNo;
        VTMode = bytVTMode;
    }

    /// <summary>
    /// Defaults to service area 4 with no mode array. Value 4 matches ModeKind.Long, which falls to
    /// the default branch, so only the single byte is written and the null array never reaches the
    /// writer.
    /// </summary>
    public ConfigFrame()
        : base((ReceiverCommand)182) // 0xB6
    {
        ServiceAreaNo = 4;
        VTMode = null;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(ServiceAreaNo); // Keep always first

        // Value 0 passes the array with a count of 5 and value 2 with a count of 16; any other
        // value, including 4, adds nothing after the first byte.
        switch ((ModeKind)ServiceAreaNo)
        {
            case ModeKind.None:
                frame.Add(VTMode, 5);
                break;

            case ModeKind.Short:
                frame.Add(VTMode, 16);
                break;

            default:
                break;
        }
    }
}
