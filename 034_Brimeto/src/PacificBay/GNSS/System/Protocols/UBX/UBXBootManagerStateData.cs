namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
	/// <summary>
	/// <para>
	/// The external parameter to a UBX Boot Manager State.
	/// </para>
	/// </summary>
	internal sealed class UBXBootManagerStateData
	{
		/// <summary>
		/// <para>
		/// Indicates the maximum number of attempts to be made
		/// at the Boot Start State.
		/// </para>
		/// </summary>
		public const int MaxBootAttempts = 3;

		/// <summary>
		/// <para>
		/// Indicates the value required for the SNR to FreqRF connection. 
		/// Right now, this is 0x000C (SNR + FreqRF).
		/// </para>
		/// </summary>
		public const int RequiredSNRMask = 0x000C;

		/// <summary>
		/// <para>
		/// Indicates the maximum number of attempts to be made
		/// to reset the SNR to FreqRF connection
		/// </para>
		/// </summary>
		public const int MaxSNRResetAttempts = 3;

		/// <summary>
		/// <para>
		/// Indicates if the IConnection can accept data to be sent through the DataToSend.
		/// </para>
		/// </summary>
		public bool ConnectionCanSendData
		{
			get;
			private set;
		}

		/// <summary>
		/// <para>
		/// Indicates the number of boot attempts remaining.
		/// </para>
		/// </summary>
		public int BootAttemptsRemaining
		{
			get;
			set;
		}

		/// <summary>
		/// <para>
		/// A reference to the parent UBXBootManager instance.
		/// </para>
		/// </summary>
		public UBXBootManager BootManager
		{
			get;
			set;
		}

		/// <summary>
		/// <para>
		/// Constructor.
		/// </para>
		/// </summary>
		public UBXBootManagerStateData(bool connectionCanSendData)
		{
			// When the connection cannot send, the context never arms the timeout timer, so a boot
			// can only advance on data the receiver sends by itself.
			ConnectionCanSendData = connectionCanSendData;

			// Counts down once per entry into the start state; for example three attempts allow
			// entries at 3, 2 and 1, and the fourth entry at 0 fails the boot.
			BootAttemptsRemaining = MaxBootAttempts;
			
			BootManager = null;
		}
	}
}
