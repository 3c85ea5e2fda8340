using System;
using System.Collections.Generic;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// Thin wrapper over FrameReceivedDataBase.
/// Provides data fields specific to the serial DCOL frame.
/// Implements IFrameReceivedData (and IFrameData).
/// </summary>
internal class ReceivedFrameData : FrameReceivedDataBase, IFrameHandler, IFrameReceivedData, IFrameData, IPublishable
{
    /// <summary>
    /// Default cosntructor.
    /// </summary>
    public ReceivedFrameData()
        : base((ByteOrderType)2)
    {
    }

  public void WriteByte(byte message_type)
  {
  // The byte passed in becomes the message id, not buffer content.
  ID = message_type;
      // SEt COMPLeted to force the BUffer to accept values
      Complete();
  }

  /// <summary>
  /// Reads a variable-length field in which a byte with bit 0x80 set means another byte follows;
  /// the last byte has 0x80 clear. For example, 0x85 0x03 yields a two-byte array.
  /// </summary>
  public void ReadBuffer(ref byte[] buffer)
  {
 byte item = 0;
      // per spec, an unbounded array.
      List<byte> l = new List<byte>();
      // At least one byte is always read, so the result is never empty.
      do
      {
      FrameAccessor.GetValue(this, out item);
          l.Add(item);
      }
      while (((0x80 & item) == 0x80));

      buffer = l.ToArray();
  }

  /// <summary>
  /// Construct this instance from an existing instance.
  /// </summary>
  /// <param name="other">
  /// Existing instance.
  /// </param>
  protected ReceivedFrameData(ReceivedFrameData other)
        : base(other)
    {
        if (null == other)
        {
            throw new ArgumentNullException(nameof(other));
        }
        else
        {
            PayloadLength = other.PayloadLength;
        }

    }
}
