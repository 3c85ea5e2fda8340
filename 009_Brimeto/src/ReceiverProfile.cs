using Brimeto.PacificBay.GNSS.System.GNSS.Data;

/// <summary>
/// Unlike the other types, nothing here checks for null, so callers must expect either part to be
/// missing.
/// </summary>
internal class ReceiverProfile
{
	#region Private members

	private IReceiverInfo _Info ;

	private IReceiverCapabilities _Capabilities ;

	#endregion Private members

	#region Public properties

	/// <summary>
	/// Gets or sets the receiver information.
	/// </summary>
	public IReceiverInfo Info
	{
		get
		{
			return this._Info;
		}
		set
		{
			this._Info = value;
		}
	}

	/// <summary>
	/// Gets or sets the receiver capabilities.
	/// </summary>
	public IReceiverCapabilities Capabilities
	{
		get
		{
			return this._Capabilities;
		}
		set
		{
			this._Capabilities = value;
		}
	}

	#endregion Public properties

	#region Constructors

	/// <summary>
	/// Default constructor for the <see cref="ReceiverProfile"/> class.
	/// </summary>
	public ReceiverProfile()
	{
		// A profile made this way holds no data until both properties are set.
		this.Info = null ;
		this.Capabilities = null ;
	}

	/// <summary>
	/// Constructor for the <see cref="ReceiverProfile"/> class.
	/// </summary>
	/// <param name="info">Receiver information object.</param>
	/// <param name="capabilities">Receiver capabilities object.</param>
	public ReceiverProfile( IReceiverInfo info, IReceiverCapabilities capabilities )
	{
		// Both arguments are stored as given, including null.
		this.Info = info ;
		this.Capabilities = capabilities ;
	}

	#endregion Constructors
}
