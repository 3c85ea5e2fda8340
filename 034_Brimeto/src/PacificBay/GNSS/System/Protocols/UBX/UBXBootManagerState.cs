namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
	/// <summary>
	/// <para>
	/// Abstract base class for a UBX Boot Manager State.
	/// </para>
	/// </summary>
	internal abstract class UBXBootManagerState
	{
		#region Internal Methods

		/// <summary>
		/// <para>
		/// Notification of a state change.
		/// </para>
		/// </summary>
		public abstract void Change();

		/// <summary>
		/// <para>
		/// Applied external parameter to the state.
		/// </para>
		/// </summary>
		public UBXBootManagerStateData Param
		{
			get;
			set;
		}

		/// <summary>
		/// <para>
		/// A handle to the context.
		/// </para>
		/// </summary>
		public IUBXBootManagerContext Context
		{
			get;
			set;
		}

		#endregion Internal Methods

		#region Constructors

		/// <summary>
		/// <para>
		/// Default constructor.
		/// </para>
		/// </summary>
		public UBXBootManagerState() { }

		/// <summary>
		/// <para>
		/// Constructor with state data;
		/// </para>
		/// </summary>
		public UBXBootManagerState(UBXBootManagerStateData stateData)
		{
			Param = stateData;
		}

		/// <summary>
		/// Called by the context just before leaving this state; the default does nothing.
		/// </summary>
		public virtual void OnFinished()
		{ }

		#endregion Constructors
	}
}
