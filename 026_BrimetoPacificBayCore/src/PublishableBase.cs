namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// Data that is valid once it carries the timestamp of when it was built.
	/// </summary>
	public interface IPublishable
	{
		ITimestamp Timestamp { get; }

		bool IsValid { get; }
	}

	public abstract class PublishableBase : IPublishable
	{
		public ITimestamp Timestamp { get; set; }

		public virtual bool IsValid
		{
			get { return Timestamp != null; }
			set { Timestamp = value ? new Timestamp() : null; }
		}
	}
}
