using System ;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

internal class ReceiverConfigurationHolder
{
	#region Private members

	private IReceiverConfiguration _ReceiverConfiguration ;

	#endregion Private members

	#region Public properties

	/// <summary>
	/// Gets the receiver configuration information.
	/// </summary>
	public IReceiverConfiguration Configuration
	{
		get
		{
			return this._ReceiverConfiguration;
		}
		// Only the constructor assigns this, so the configuration stays fixed for the holder's
		// lifetime.
		private set
		{
			this._ReceiverConfiguration = value;
		}
	}

	#endregion Public properties

	#region Constructors
	/// <summary>
	/// Constructor for the <see cref="ReceiverConfigurationHolder"/> class.
	/// </summary>
	/// <param name="receiverConfiguration">Receiver configuration information object.</param>
	/// <exception cref="ArgumentNullException">If the argument receiverConfiguration is null.</exception>
	public ReceiverConfigurationHolder( IReceiverConfiguration receiverConfiguration )
	{
		// Null falls through to the throw below, so Configuration is never null on a constructed
		// holder.
		if ( receiverConfiguration is null )
		{ /* Nothing to do, always throwing a null argument exception */ }
		else
		{
			this.Configuration = receiverConfiguration ;
			// This return is the only thing that keeps a valid configuration from reaching the
			// throw.
			return ;
		}

		throw new ArgumentNullException( nameof( receiverConfiguration ) ) ;

	}
	#endregion Constructors

}
