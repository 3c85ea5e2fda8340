/*
 * Base for decoded UBX messages. The frame constructor rejects a frame that failed validation or
 * carries another message ID, then rewinds the frame to its payload for the subclass to read.
 * MarkValid stamps the decoded data with a timestamp.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
  internal abstract class UBXReceivedDataBase : PublishableBase, IUBXReceivedData
  {
    #region Constructors

    public UBXReceivedDataBase() {}

    public UBXReceivedDataBase(UBXReceivedDataID id)
    {
      this.ID = id;
    }

    public UBXReceivedDataBase(IUBXReceivedFrame frame, UBXReceivedDataID id)
    {
      this.ID = id;

      if (!frame.IsValid)
      {
        throw new global::System.Exception("[UBX] Invalid Frame");
      }

      // frame.ID holds the class in its high byte and the message ID in its low byte, so the enum
      // value must use the same layout to match.
      if ((ushort)frame.ID != (ushort)this.ID)
      {
        throw new global::System.Exception("[UBX] Bad Frame ID");
      }

      // PayloadStartIndex is set by the frame parser, so reading starts at the first payload byte.
      frame.Index = frame.PayloadStartIndex;
    }

    #endregion

    #region Properties

    public UBXReceivedDataID ID { get; protected set; }

    #endregion

    #region Methods

    protected void MarkValid(Brimeto.PacificBay.Core.ITimestamp seed)
    {
      this.Timestamp = seed;
    }

    #endregion
  }
}
