using System;

//
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// Base classs for Uplink input messages; derived classes implementer specific messages
/// </summary>
internal abstract class ReceivedFrameBase : FrameDecoderBase, IExtendedReceivedMessage, IBasicReceivedData<ReceivedFrameData>, IBasicReceivedData, IBasicData, IReceivedMessage, IBasicReceivedData<DcolFrame>
{
    public ReceivedFrameBase(IFrameHandler frame, ReceiverState input_id)
  {
      // Set before the checks so the expected id is known even if construction fails.
      ExpectedId2 = input_id;

      // Invalid frames abort construction, so the factory's catch turns them into a null result.
      if (false == frame.IsValid)
      {
          throw new System.Exception("Data invalid for this class");
      }

      //check if incoming ID is what converter believises is correct
      if ((int)ExpectedId2 == ((IFrameReceivedData)frame).ID)
      {
          ((IFrameData)frame).Index = 0;  // starting index
      }
      else
      {
          throw new System.Exception("Incorrect Message Type for this class");
      }
  }    
      /// <summary>
      /// ID of input type
      /// </summary>
      public ReceiverState ExpectedId2 { get; private set; }

  protected ReceivedFrameBase(ReceivedFrameBase other)
      : base(other)
  {
      if (null == other)
      {
          throw new ArgumentNullException(nameof(other));
      }
      else
      {
          // The copy keeps the expected id so a cloned message still matches its frame type.
          ExpectedId2 = other.ExpectedId2;
      }

  }
}
