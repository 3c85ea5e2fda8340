/*
 * Base for decoded DCOL messages: it records the expected message type and checks a frame before a
 * subclass reads it.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;

internal abstract class DcolReceivedDataBase : PublishableBase, IReceivedMessage, IBasicReceivedData<DcolFrame>, IBasicReceivedData, IBasicData
{
	private FrameType expectedId;
	public DcolReceivedDataBase()
	{
	}

	public DcolReceivedDataBase(FrameType id)
	{
		MessageType = id;
	}

	/// <summary>
	/// Rejects a frame that is not valid or whose ID differs from MessageType in the low 16 bits.
	/// It then moves the frame's read index to the payload start, so decoding begins after the
	/// header.
	/// </summary>
	public DcolReceivedDataBase(FrameBuffer frame, FrameType id)
	{
		MessageType = id;
		if (!frame.IsValid)
		{
			throw new Exception(ResourceText.GetString(16668));
		}

		if ((ushort)frame.ID != (ushort)MessageType)
		{
			throw new Exception(ResourceText.GetString(16651));
		}

		frame.Index = frame.PayloadStartIndex;
	}

	/// <summary>
	/// Gets or sets the message id.
	/// </summary>
	/// <value>The message id.</value>
	public FrameType MessageType
	{
		get
		{
			return expectedId;
		}

		protected set
		{
			expectedId = value;
		}
	}

	protected DcolReceivedDataBase(DcolReceivedDataBase other)
	{
		if (other == null)
		{
			throw new ArgumentNullException(ResourceText.GetString(16695));
		}

		MessageType = other.MessageType;
	}

	protected void SetTimestamp(ITimestamp timestamp)
	{
		base.Timestamp = timestamp;
	}
}
