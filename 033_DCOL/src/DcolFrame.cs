/*
 * Assembles DCOL frames one byte at a time, with Build as a state machine. A frame is byte 2, one
 * more byte, a frame ID, a length byte (plus a second length byte for ID 193), the payload, a
 * checksum and a closing byte 3. The single bytes 6, 8 and 21 each form a complete one-byte frame.
 * A bad byte calls Reset and returns a failure state, so the next byte starts again from Idle.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.Logging;

/// <summary>
/// Represents a IFrameReceivedData Object for the DCOL Protocol
/// </summary>
internal class DcolFrame : FrameReceivedDataBase, FrameBuffer, IFrameReceivedData, IFrameData, IPublishable
{
	public const int SyncLength = 4;
	public const int ExtendedLengthMarker = 5;
	/// <summary>
	/// Matches the literal 6 that the Length state sets as headerLength: four leading bytes plus
	/// the checksum and trailer bytes.
	/// </summary>
	public const int BaseHeaderLength = 6;
	private ParseState state;
	private const int MinimumFrameLength = 6;
	protected int headerLength;
	protected int expectedPayloadLength;
	/// <summary>
	/// Sum of every byte after the leading 2 up to the end of the payload. Only its low eight bits
	/// are compared with the checksum byte.
	/// </summary>
	protected int runningSum;
	protected int frameId;
	protected bool hasExtendedHeader;
	public DcolFrame() : base(ByteOrderType.BigEndian)
	{
	}

	public override void Reset()
	{
		state = ParseState.Idle;
		expectedPayloadLength = 0;
		runningSum = 0;
		frameId = 0;
		hasExtendedHeader = false;
		PayloadLength = 0;
		base.Reset();
	}

	/// <summary>
	/// Builds a frame from the data received.
	/// </summary>
	/// <param name="data">the data supplied</param>
	/// <returns>FrameReceivedState</returns>
	public override FrameReceivedState Build(byte data)
	{
		FrameReceivedState result = FrameReceivedState.ValidData;
		switch (state)
		{
			case ParseState.Idle:
			{
				CheckInvariant(Count == 0, ResourceText.GetString(16685));
				if (data == 2)
				{
					Add(data);
					state = ParseState.Sync;
					runningSum = 0;
				}
				else
				{
					if (data == 6 || data == 8 || data == 21)
					{
						// A one-byte frame gets an ID above the byte range, so it cannot collide
						// with an ID read in the Id state; for example, data 6 gives 65280 + 6 =
						// 65286.
						frameId = 65280 + data;
						ID = frameId;
						Add(data);
						Complete();
					}
					else
					{
						Reset();
						result = FrameReceivedState.InvalidData;
					}
				}

				break;
			}

			case ParseState.Sync:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(17107));
				Add(data);
				runningSum = runningSum + data;
				state = ParseState.Id;
				break;
			}

			case ParseState.Id:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(17133));
				Add(data);
				runningSum = runningSum + data;
				frameId = data;
				ID = frameId;
				CheckExtendedHeader(ID);
				state = ParseState.Length;
				break;
			}

			case ParseState.Length:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(17043));
				Add(data);
				runningSum = runningSum + data;
				expectedPayloadLength = data;
				headerLength = 6;
				if (hasExtendedHeader)
				{
					headerLength = headerLength + 1;
					state = ParseState.ExtendedLength;
				}
				else
				{
					if (expectedPayloadLength == 0)
					{
						state = ParseState.Checksum;
					}
					else
					{
						state = ParseState.Payload;
						PayloadStartIndex = Count;
					}
				}

				break;
			}

			case ParseState.ExtendedLength:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(17068));
				Add(data);
				runningSum = runningSum + data;
				// The first length byte is the high byte: 1 then 4 gives (1 << 8) + 4 = 260.
				expectedPayloadLength = (expectedPayloadLength << 8) + data;
				if (expectedPayloadLength == 0)
				{
					state = ParseState.Checksum;
				}
				else
				{
					state = ParseState.Payload;
					PayloadStartIndex = Count;
				}

				break;
			}

			case ParseState.Payload:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(16969));
				Add(data);
				runningSum = runningSum + data;
				// headerLength - 2 is the number of bytes before the payload: 4, or 5 with the
				// extended length. With a 3-byte payload and no extension, Count reaches 7, and 7
				// - 4 = 3 ends the payload.
				if (Count - (headerLength - 2) == expectedPayloadLength)
				{
					state = ParseState.Checksum;
				}

				break;
			}

			case ParseState.Checksum:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(17002));
				Add(data);
				// For bytes 0, 64, 1 and a payload byte 5, the sum is 70, so the checksum byte
				// must be 70. Sums over 255 wrap, so a sum of 300 needs 44.
				if (data == (byte)(runningSum % 256))
				{
					state = ParseState.Trailer;
				}
				else
				{
					Reset();
					result = FrameReceivedState.ChecksumMismatch;
					CheckInvariant(false, ResourceText.GetString(16902));
				}

				break;
			}

			case ParseState.Trailer:
			{
				CheckInvariant(Count != 0, ResourceText.GetString(16929));
				if (data == 3)
				{
					Add(data);
					PayloadLength = expectedPayloadLength;
					Complete();
				}
				else
				{
					Reset();
					result = FrameReceivedState.MissingTerminator;
					CheckInvariant(false, ResourceText.GetString(17350));
				}

				break;
			}

			default:
			{
				result = FrameReceivedState.InvalidData;
				CheckInvariant(false, ResourceText.GetString(17392));
				break;
			}
		}

		return result;
	}

	protected virtual void CheckInvariant(bool condition, string message)
	{
		// Logging stays off until at least one frame has completed, so failures before the first
		// good frame are not reported.
		if (!condition && CompletedFramesCount != 0)
		{
			Log.Instance<DcolFrame>(this).Debug(ResourceText.GetString(17306) + message);
		}
	}

	/// <summary>
	/// Only ID 193 turns on the extra length byte, and the flag stays set until Reset.
	/// </summary>
	private void CheckExtendedHeader(int id)
	{
		ushort frameType = (ushort)id;
		switch (frameType)
		{
			case 193:
			{
				hasExtendedHeader = true;
				break;
			}
		}
	}

	private enum ParseState
	{
		Idle,
		Sync,
		Id,
		Length,
		ExtendedLength,
		Payload,
		Checksum,
		Trailer,
	}
}
