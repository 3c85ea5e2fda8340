/*
 * Passes each message from the base converter on to DataReceived subscribers, but only when the
 * message is non-null and valid.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;

internal sealed class DataReceivedConverter : BasicInputConverter<DcolFrame, IReceivedMessage>
{
	public event ProtectedEventHandler<IReceivedMessage> DataReceived;

	public DataReceivedConverter(IBasicReceivedDataFactory<DcolFrame, IReceivedMessage> dataFactory) : base(dataFactory)
	{
	}

	protected override void OnDataReceived(IReceivedMessage data)
	{
		// Base handling runs for every message, including null or invalid ones, before the filter
		// below.
		base.OnDataReceived(data);

		if (data != null && data.IsValid)
		{
			DataReceived.Publish(data);
		}
	}
}
