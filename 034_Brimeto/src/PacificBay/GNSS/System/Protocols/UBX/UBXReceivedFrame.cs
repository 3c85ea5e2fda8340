/*
 * Assembles one UBX frame a byte at a time with a state machine that follows the wire layout: two
 * sync bytes, class, ID, a two-byte length, the payload and two checksum bytes. Each Build call
 * consumes one byte, moves _parseState on and reports whether the byte was accepted, rejected as a
 * bad sync byte, or ended a frame whose checksum failed. Class, ID, length and payload bytes feed
 * an 8-bit Fletcher checksum. Only when both checksum bytes match are PayloadLength and ID
 * published and Complete called; any failure calls Reset and parsing starts over at the first sync
 * byte.
 */
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
  internal class UBXReceivedFrame : FrameReceivedDataBase, IUBXReceivedFrame
  {
    #region Fields

    private enum ExpectedToken
    {
      STX1 = 0,
      STX2,
      Class,
      ID,
      Length1,
      Length2,
      Payload,
      Checksum1,
      Checksum2,
    }

    private ExpectedToken _parseState;
    /// <summary>
    /// Bytes outside the payload: 2 sync, class, ID, 2 length and 2 checksum make 8. The
    /// payload-end test subtracts the 6 bytes that come before the payload.
    /// </summary>
    protected int _frameSize = 8;
    protected int _payloadLength;
    protected byte _calculatedChecksum1;
    protected byte _calculatedChecksum2;
    protected byte _packetChecksum1;
    protected byte _packetChecksum2;
    protected int _packetID;

    #endregion

    #region Constructors

    public UBXReceivedFrame():base(ByteOrderType.LittleEndian) {  }
     
		#endregion

    #region Methods

    /// <summary>
    /// Clears every parse field, so after a bad sync byte or a checksum failure the next byte must
    /// again be 0xB5.
    /// </summary>
    public override void Reset()
    {
      _parseState = ExpectedToken.STX1;

      _payloadLength = 0;
      _calculatedChecksum1 = 0;
      _calculatedChecksum2 = 0;
      _packetChecksum1 = 0;
      _packetChecksum2 = 0;
      _packetID = 0;

      this.PayloadLength = 0;

      base.Reset();
    }

    public override FrameReceivedState Build(byte data)
    {
      FrameReceivedState nextState = FrameReceivedState.ValidData;
      switch (_parseState)
      {
        case ExpectedToken.STX1:
          // CheckState only logs a broken expectation; parsing carries on either way.
          CheckState((Count == 0), "Frame should be empty for STX1");

          // 0xB5 followed by 0x62 is the UBX sync pair; both bytes are stored but kept out of the
          // checksum.
          if (data == 0xB5)
          {
            Add(data);
            _parseState = ExpectedToken.STX2;
          }
          else
          {
            Reset();
            nextState = FrameReceivedState.InvalidData;
          }

          break;
        case ExpectedToken.STX2:
          CheckState((Count != 0), "Unexpected empty frame for STX2");

          if (data == 0x62)
          {
            Add(data);
            _parseState = ExpectedToken.Class;
          }
          else
          {
            Reset();
            nextState = FrameReceivedState.InvalidData;
          }

          break;
        case ExpectedToken.Class:
          CheckState((Count != 0), "Unexpected empty frame for Class");

          Add(data);
          // Class fills the high byte of _packetID and the ID is added to the low byte. For
          // example, class 0x01 with ID 0x07 gives 0x0107.
          _packetID = data << 8;
          // Fletcher-8: CK_A adds each byte and CK_B adds each new CK_A, both wrapping modulo 256
          // in byte arithmetic. Tracing class 0x01 then ID 0x07 gives CK_A 1 and CK_B 1, then CK_A
          // 8 and CK_B 9.
          _calculatedChecksum1 += data;
          _calculatedChecksum2 += _calculatedChecksum1;

          _parseState = ExpectedToken.ID;
          break;
        case ExpectedToken.ID:
          CheckState((Count != 0), "Unexpected empty frame for ID");

          Add(data);
          _packetID += data;
          _calculatedChecksum1 += data;
          _calculatedChecksum2 += _calculatedChecksum1;

          _parseState = ExpectedToken.Length1;
          break;
        case ExpectedToken.Length1:
          CheckState((Count != 0), "Unexpected empty frame for Length1");

          Add(data);
          _calculatedChecksum1 += data;
          _calculatedChecksum2 += _calculatedChecksum1;

          _payloadLength = data;
          _parseState = ExpectedToken.Length2;
          break;
        case ExpectedToken.Length2:
          CheckState((Count != 0), "Unexpected empty frame for Length2");

          Add(data);
          _calculatedChecksum1 += data;
          _calculatedChecksum2 += _calculatedChecksum1;

          // UBX sends the length low byte first, so bytes 0x10 0x00 mean 16. Here they are
          // combined as 0x1000 and passed through ByteOrdering.Convert with BigEndian to give the
          // payload length.
          _payloadLength = ByteOrdering.Convert((ushort)((_payloadLength << 8) + data), ByteOrderType.BigEndian);

          // A zero-length frame skips the Payload state, because that state only tests for the end
          // after adding a byte.
          if (_payloadLength == 0)
          {
            _parseState = ExpectedToken.Checksum1;
          }
          else
          {
            _parseState = ExpectedToken.Payload;
            // Count is 6 at this point, which is the index of the first payload byte.
            PayloadStartIndex = Count;
          }

          break;
        case ExpectedToken.Payload:
          CheckState((Count != 0), "Unexpected empty frame for Payload");

          Add(data);
          _calculatedChecksum1 += data;
          _calculatedChecksum2 += _calculatedChecksum1;

          // Count minus the 6 header bytes is the number of payload bytes taken so far. With
          // _payloadLength 2, the switch to Checksum1 happens when Count reaches 8.
          if (Count - (_frameSize - 2) == _payloadLength)
          {
            _parseState = ExpectedToken.Checksum1;
          }
          break;
        case ExpectedToken.Checksum1:
          CheckState((Count != 0), "Unexpected empty frame for Checksum1");
          Add(data);
          _packetChecksum1 = data;
          _parseState = ExpectedToken.Checksum2;
          break;
        case ExpectedToken.Checksum2:
          CheckState((Count != 0), "Unexpected empty frame for Checksum2");
          Add(data);
          _packetChecksum2 = data;

          // The received checksum bytes were stored but never added to the running sums. On a
          // match the returned state stays ValidData.
          if ((_calculatedChecksum1 == _packetChecksum1) &&
              (_calculatedChecksum2 == _packetChecksum2))
          {
            this.PayloadLength = _payloadLength;
            this.ID = _packetID;

            Complete();
          }
          else
          {
            // A mismatch throws away the whole frame and returns ChecksumMismatch; the log call
            // comes after the reset.
            Reset();
            nextState = FrameReceivedState.ChecksumMismatch;
            CheckState(false, "Frame failed checksum validation");
          }
          break;
        default:
          nextState = FrameReceivedState.InvalidData;
          CheckState(false, "Invalid frame parse state");
          break;
      }
      return nextState;
    }

    /// <summary>
    /// Logs at debug level only once at least one frame has completed, so failed checks while first
    /// locking onto the stream go unlogged. It never throws and never changes parse state.
    /// </summary>
    protected virtual void CheckState(bool stateOK, string msg)
    {
      if (!stateOK && (this.CompletedFramesCount != 0))
      {
        Log.Instance(this).Debug("[UBX] " + msg);
      }
    }

    #endregion
  }
}
