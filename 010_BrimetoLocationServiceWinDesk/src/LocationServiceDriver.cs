using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using Brimeto.LocationService.WinDesk;
using Brimeto.LocationService;

namespace Brimeto.LocationService.WinDesk
{
#pragma warning disable CA1401
	/// <summary>
	/// Owns one driver handle, one worker thread and three events. Open sets them up and Close or
	/// Dispose tears them down; any failed step in Open undoes the others.
	/// </summary>
	public class LocationServiceDriver : IDisposable
	{
		#region P/Invoke and Structures
		/// <summary>
		/// These values land in bits 0-1 of a control code and TransferMode values in bits 14-15,
		/// as laid out by CtlCode.
		/// </summary>
		private enum AccessMode : uint {
			Read = 0,
			ReadWrite = 3
		}

		private enum TransferMode : uint {
			Normal = 1,
			Buffered = 2,
			Direct = 3
		}

		private enum DriverState : int {
			Idle = 0,
			Opening = 1,
			Open2 = 2,
			Closing = 3,
		};

		private enum ControlCode : uint {
			OpenSession = 0x0B00,
			WriteRaw2 = 0x0B01,
			SessionStart = 0x0B02,
			SessionEnd = 0x0B03,
			Close2 = 0x0B04,
			Position = 0x0B05
		};

        /// <summary>
        /// Two fixed 64-character UTF-16 fields, so Marshal.SizeOf gives 256 bytes. A longer string
        /// is cut to 63 characters plus the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct EventNames {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string ServiceEventName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string SessionEventName;
		}

		/// <summary>
		/// Same layout as the Win32 SYSTEMTIME: eight 16-bit fields in this order.
		/// </summary>
		private struct SystemTime {
			public ushort Year;
			public ushort Month;
			public ushort DayOfWeek;
			public ushort Day;
			public ushort Hour;
			public ushort Minute;
			public ushort Second;
			public ushort Millisecond;
		}

		/// <summary>
		/// Field order and packing define the bytes NewPosition sends. SystemTime (16) plus
		/// Validity (4) is padded to 24 before the first double, and nine doubles give 96 bytes in
		/// all.
		/// </summary>
		private struct PositionData {
			public SystemTime Time;
			public uint Validity;
			public double Latitude;
			public double Longitude;
			public double Altitude;
			public double Speed;
			public double Heading;
			public double PDOP;
			public double HDOP;
			public double VDOP;
			public double HorzAccuracy;
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFileW(
			[MarshalAs(UnmanagedType.LPWStr)] string filename,
			[MarshalAs(UnmanagedType.U4)] FileAccess fileaccess,
			[MarshalAs(UnmanagedType.U4)] FileShare fileshare,
			IntPtr cas,
			[MarshalAs(UnmanagedType.U4)] FileMode file_mode,
			[MarshalAs(UnmanagedType.U4)] FileAttributes fileattributes,
			IntPtr template
			);

		/// <summary>
		/// AsAny passes a struct, array or null as a pointer to its marshaled bytes.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern bool DeviceIoControl(
			Microsoft.Win32.SafeHandles.SafeFileHandle deviceHandle,
			uint CTLCode,
			[In, MarshalAs(UnmanagedType.AsAny)] object inBuffer,
			uint inBufferSize,
			[Out, MarshalAs(UnmanagedType.AsAny)] object outBuffer,
			uint outBufferSize,
			ref uint BytesReturned,
			[In] IntPtr overlapped
			);
		#endregion

		#region Private Members
		/// <summary>
		/// The device type fills the upper 16 bits of every control code below.
		/// </summary>
		private const uint FILE_DEVICE_LOCATION_SERVICE = 0x0000CA12;

		/// <summary>
		/// Example: (0xCA12 &lt;&lt; 16) | (3 &lt;&lt; 14) | (0x0B00 &lt;&lt; 2) | 0 = 0xCA12EC00.
		/// Each later function number adds 4.
		/// </summary>
		private uint m_cScrDataCTL = CtlCode(FILE_DEVICE_LOCATION_SERVICE, 0x0B00, AccessMode.Read, TransferMode.Direct);
		private uint m_cRawDataCTL = CtlCode(FILE_DEVICE_LOCATION_SERVICE, 0x0B01, AccessMode.Read, TransferMode.Direct);
		private uint m_cStartCTL = CtlCode(FILE_DEVICE_LOCATION_SERVICE, 0x0B02, AccessMode.Read, TransferMode.Direct);
		private uint m_cEndCTL = CtlCode(FILE_DEVICE_LOCATION_SERVICE, 0x0B03, AccessMode.Read, TransferMode.Direct);
		private uint m_cStopCTL = CtlCode(FILE_DEVICE_LOCATION_SERVICE, 0x0B04, AccessMode.Read, TransferMode.Direct);
		private uint m_cPositionCTL = CtlCode(FILE_DEVICE_LOCATION_SERVICE, 0x0B05, AccessMode.Read, TransferMode.Direct);

		/// <summary>
		/// [0] is the named session start event, [1] the named session end event, and [2] a local
		/// signal that tells the worker to exit.
		/// </summary>
		private EventWaitHandle []m_DriverEvent = new EventWaitHandle[3];

		private static uint CtlCode(uint device, uint cas, AccessMode type, TransferMode access)
		{
			// Bits 16-31 hold the device, 14-15 the fourth argument, 2-13 the function number and
			// 0-1 the third argument.
			return (device << 16) | ((uint)access << 14) | (cas << 2) | (uint)type;
		}

		private Microsoft.Win32.SafeHandles.SafeFileHandle m_cDriverHandle = null;
		private Thread m_cDriverWorkerThread = null;

		/// <summary>
		/// Runs Close at most once. Later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!this.disposed)
			{
				if(disposing)
				{
					Close();
				}
				this.disposed = true;
			}
		}
		#endregion

		#region IDisposable Member
		public void Dispose()
		{
			// Call the Dispose(bool) helper and indicate
			// that we are explicitly disposing
			this.Dispose(true);
		}
		#endregion

		#region Public Members
		/// <summary>
		/// Driver Opened
		/// </summary>
		public bool isDriverOpen { get; private set; }

		/// <summary>
		/// Driver has an active session
		/// </summary>
		public bool isSessionOpen { get; private set; }

		/// <summary>
		/// Driver connected to LocationService
		/// </summary>
		public bool isServiceOpen { get; private set; }

        /// <summary>
        /// Both events are raised on the worker thread, so UI handlers must switch to their own
        /// thread.
        /// </summary>
        public event System.EventHandler SessionStart_Event;
		public event System.EventHandler SessionEnd_Event;

		private bool disposed = false;
		#endregion

		/// <summary>
		/// Locationservice driver managed class GPS driver wrapper
		/// </summary>
		public LocationServiceDriver() {
			this.isDriverOpen = false;
			this.isSessionOpen = false;
			this.isServiceOpen = false;
		}

		/// <summary>
		/// Connects to locationservice driver and creates DriverReady event
		/// to allow for bi-directional communication
		/// </summary>
		/// <returns>Flag that determines whether driver was opened</returns>
		public bool Open() {
			// Returns false, and releases whatever was set up, if any step fails.
			return StartDriver();
		}

		/// <summary>
		/// Disconnects from locationservice driver
		/// </summary>
		/// <returns>Flag that determines if driver was closed</returns>
		public bool Close() {
			return StopDriver();
		}

		/// <summary>
		/// Method to send raw bytes to LocationService
		/// </summary>
		/// <param name="buffer">buffer contains bytes to be sent to LocationService</param>
		/// <param name="offset">starting point of buffer contents to be sent</param>
		/// <param name="count">number of bytes to send from buffer</param>
		/// <returns>Flag that determines success of transmission of data</returns>
		public bool WriteRaw(byte[] buffer, int offset, int count) {
			bool bRC = true;

            // When the driver or session is not open, nothing is sent and the call still returns
            // true.
            if (this.isDriverOpen && this.isSessionOpen)
            {
			    try
                {
				    // Setup variables
				    uint bytesWritten = 0;

				    // Copy the requested slice of the buffer
				    byte[] slice = new byte[count];
				    Array.Copy(buffer, offset, slice, 0, count);

                    // Pin the slice so GC cannot move it 
				    GCHandle hBuffer = GCHandle.Alloc(slice, GCHandleType.Pinned);

				    // Issue the command to send raw bytes from the driver to LocationService
				    bRC = DeviceIoControl(m_cDriverHandle, (uint)m_cRawDataCTL, slice, (uint)count, IntPtr.Zero,  0, ref bytesWritten, IntPtr.Zero);

				    // Free pinned buffer
				    hBuffer.Free();
                }
			    catch(Exception) {
					bRC = false;
			    }
            }

			return bRC;
		}

		/// <summary>
		/// Sends position to locationservice
		/// </summary>
		/// <param name="position">position to send</param>
		/// <returns>Flag that determines success of transmission</returns>
		public bool NewPosition(LocationServicePosition position) {
			// Nothing is sent when the driver or session is closed, the time is missing or any
			// field is NaN; the call still returns true. A null Position or DOPInfo throws inside
			// the try and the call returns false.
			bool bRC = true;

            if (this.isDriverOpen && this.isSessionOpen)
            {
			    try
			    {
                    // DateTime.MinValue means no time was set; the parameterless
                    // LocationServicePosition leaves Time at that value.
                    bool bHasTime = (position.Time != DateTime.MinValue);

                    if (bHasTime
                    && !Double.IsNaN(position.Position.Latitude)
                    && !Double.IsNaN(position.Position.Longitude)
                    && !Double.IsNaN(position.Position.Altitude)
                    && !Double.IsNaN(position.Speed)
                    && !Double.IsNaN(position.Heading)
                    && !Double.IsNaN(position.DOPInfo.PDOP)
                    && !Double.IsNaN(position.DOPInfo.HDOP)
                    && !Double.IsNaN(position.DOPInfo.VDOP)
                    && !Double.IsNaN(position.HorzAccuracy))
                    {
                        // Package data
					    PositionData data = new PositionData();

					    // The fields are copied as stored; the DateTime Kind is not looked at and
					    // no UTC conversion is made.
					    data.Time.Year = (ushort)position.Time.Year;
					    data.Time.Month = (ushort)position.Time.Month;
					    // .NET DayOfWeek counts from Sunday = 0, the same as SYSTEMTIME.
					    data.Time.DayOfWeek = (ushort)((uint)position.Time.DayOfWeek);
					    data.Time.Day = (ushort)position.Time.Day;
					    data.Time.Hour = (ushort)position.Time.Hour;
					    data.Time.Minute = (ushort)position.Time.Minute;
					    data.Time.Second = (ushort)position.Time.Second;
					    data.Time.Millisecond = (ushort)position.Time.Millisecond;

                        data.Validity = (position.Position != null) ? (uint)0 : (uint)0xC0000001;

					    data.Latitude = position.Position.Latitude;
					    data.Longitude = position.Position.Longitude;
					    data.Altitude = position.Position.Altitude;
					    data.Speed = position.Speed;
					    data.Heading = position.Heading;
					    data.PDOP = position.DOPInfo.PDOP;
					    data.HDOP = position.DOPInfo.HDOP;
					    data.VDOP = position.DOPInfo.VDOP;
					    data.HorzAccuracy = position.HorzAccuracy;

                        // Issue a command to pass the position structure to LocationService
                        uint bytesWritten = 0;
                        // 96 bytes; see PositionData.
                        uint structSize = (uint)Marshal.SizeOf(data);
                        bRC = DeviceIoControl(m_cDriverHandle, (uint)m_cPositionCTL, data, structSize, IntPtr.Zero, 0, ref bytesWritten, IntPtr.Zero);
                    }
			    }
			    catch(Exception) {
					bRC = false;
			    }
            }

			return bRC;
		}

		#region Thread Worker
		/// <summary>
		/// Worker thread entry. The argument must be the driver instance passed to Thread.Start.
		/// </summary>
		internal static void ThreadEntry(Object locationServiceDriver) {
			((LocationServiceDriver)locationServiceDriver).MonitorSession();
		}

        /// <summary>
        /// Runs until event [2] is set. It first reports the current session state, then alternates
        /// between waiting for session start and session end.
        /// </summary>
        internal void MonitorSession()
        {
            uint bytesWritten = 0;
            bool bExit = false;

            // The driver may already have requested a session
            isSessionOpen = this.m_DriverEvent[0].WaitOne(0);

            try
            {
                if (isSessionOpen)
                {
                    // Session open, call the delegate for state preservation
                    if (SessionStart_Event != null)
                    {
                        // Invoke delegate to display on management UI
                        this.SessionStart_Event?.Invoke(this, new System.EventArgs());
                    }
                }
                else
                {
                    // Session not open, call the delegate for state preservation
                    if (SessionEnd_Event != null)
                    {
                        // Invoke delegate to display on management UI
                        this.SessionEnd_Event?.Invoke(this, new System.EventArgs());
                    }
                }
            }
            catch (Exception)
            {
                // Ignore exceptions
            }

            // Exit sits at index 0. WaitAny returns the lowest signaled index, so an exit request
            // wins over a session change.
            EventWaitHandle[] waitEvent = { this.m_DriverEvent[2], null };

            while (!bExit)
            {
                // Wait for user action
                waitEvent[1] = isSessionOpen ? this.m_DriverEvent[1] : this.m_DriverEvent[0];
                // Both named events are manual-reset and this loop never resets them; it only
                // switches which of the two it waits on.
                int nEvent = WaitHandle.WaitAny(waitEvent);

                // Exit event - stop the worker thread
                if (nEvent == 0)
                {
                    // Driver closing
                    bExit = true;
                }
                else if (nEvent == 1)
                {
                    // Toggle the session state
                    isSessionOpen = !isSessionOpen;

                    // Process the event
                    try
                    {
                        // The control code goes to the driver before the application is told, for
                        // both start and end.
                        if (isSessionOpen)
                        {
                            // Start a session
                            DeviceIoControl(this.m_cDriverHandle, (uint)m_cStartCTL, null, 0, null, 0, ref bytesWritten, IntPtr.Zero);

                            // Invoke delegate to display on management UI
                            if (SessionStart_Event != null)
                            {
                                // Invoke delegate to display on management UI
                                this.SessionStart_Event?.Invoke(this, new System.EventArgs());
                            }
                        }
                        else
                        {
                            // End the session
                            DeviceIoControl(this.m_cDriverHandle, (uint)m_cEndCTL, null, 0, null, 0, ref bytesWritten, IntPtr.Zero);

                            // Invoke delegate to display on management UI
                            if (SessionEnd_Event != null)
                            {
                                // Invoke delegate to display on management UI
                                this.SessionEnd_Event?.Invoke(this, new System.EventArgs());
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore any exceptions
                    }
                }
            }
        }
		#endregion

		#region Helper Methods
		/// <summary>
		/// Order: open the device, send the event names, create the events, start the worker. The
		/// names reach the driver before the events exist.
		/// </summary>
		internal bool StartDriver() {
			bool bRC = false;

			// Ensure the the driver handle is valid and we can talk to it
			if (null == m_cDriverHandle ||
				m_cDriverHandle.IsInvalid ||
				m_cDriverHandle.IsClosed)
			{
				// Open the driver
				m_cDriverHandle = CreateFileW("LSA1:", FileAccess.ReadWrite, FileShare.None, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
				// CreateFileW returns an invalid handle, not null, on failure.
				bRC = !m_cDriverHandle.IsInvalid;
			}
			else
			{
				// Already open; keep the existing connection
				return this.isDriverOpen;
			}
			
			// Setup the driver ready event if possible
			if(bRC) {
				// Define two new inter-process events and pass the names to LocationService
				Guid driverGuid = Guid.NewGuid();

				// A fresh GUID per open gives new event names each time.
				EventNames cDriverData;

				// 19 + 36 GUID characters = 55, which fits the 64-character field.
				cDriverData.ServiceEventName = "Driver_Ready_Event_" + driverGuid.ToString();
				cDriverData.SessionEventName = "Driver_Exit_Event_" + driverGuid.ToString();
				
				// If we're still valid and have not encountered any errors...
				if(bRC) {
					try {
						// Setup variables
						uint BytesWritten = 0;
						// 2 x 64 UTF-16 characters = 256 bytes.
						uint iMarshalSize = (uint)Marshal.SizeOf(cDriverData); // Create a new buffer for the packed structure

						// Issue a command to pass the data structure back to LocationService
						bRC = DeviceIoControl(this.m_cDriverHandle, (uint)m_cScrDataCTL , cDriverData, iMarshalSize, IntPtr.Zero, 0, ref BytesWritten, IntPtr.Zero);
					} catch(Exception) {
						bRC = false;
					}
				}

				// Create the ready/exit events until we can confirm they have been opened in LocationService
				if(bRC) {

					// Setup a new security identifier and access rule and apply them to our event
					var securityIdentifier = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
					// Any authenticated user's process may open, signal and reset these events,
					// not only this account.
					var accessRule = new EventWaitHandleAccessRule(securityIdentifier, EventWaitHandleRights.FullControl, AccessControlType.Allow);
					var eventSecurity = new EventWaitHandleSecurity();
					eventSecurity.AddAccessRule(accessRule);

					try {
						bool newWaitEventCreated;
						// [0] starts unsignaled and [1] signaled, so the session starts closed
						// unless [0] is already set. If a named event already exists, it is opened
						// and the initial state is ignored.
						m_DriverEvent[0] = EventWaitHandleAcl.Create(false, EventResetMode.ManualReset, (string)cDriverData.ServiceEventName, out newWaitEventCreated, eventSecurity);
						m_DriverEvent[1] = EventWaitHandleAcl.Create(true, EventResetMode.ManualReset, (string)cDriverData.SessionEventName, out newWaitEventCreated, eventSecurity);
						// Unnamed and auto-reset, so one Set wakes the worker once.
						m_DriverEvent[2] = new EventWaitHandle(false, EventResetMode.AutoReset);
					} catch(Exception){
						bRC = false;
					}
				}

				if(bRC) {
					// Start a new thread to monitor the driver events
					try {
						// Threads start in the foreground by default, so a running worker keeps
						// the process alive until Close.
						m_cDriverWorkerThread = new Thread(new ParameterizedThreadStart(ThreadEntry));
						m_cDriverWorkerThread.Start(this);
					} catch(Exception){
						bRC = false;
					}
				}
			}

			// The driver could not be opened, close the handle
			if(!bRC)
			{
				// Undoes whichever steps succeeded.
				StopDriver();
			}

			this.isServiceOpen = bRC;
			this.isDriverOpen = bRC;
			
			return bRC;
		}

		/// <summary>
		/// The stop code is sent while the handle is still open. The worker is stopped before the
		/// events and the handle it uses are closed. Returns the result of the stop code, or false
		/// when there is no handle.
		/// </summary>
		internal bool StopDriver() {
			
			bool bRC = false;

			// Close the driver handle
			if (null != m_cDriverHandle) {
				if (!m_cDriverHandle.IsInvalid && !m_cDriverHandle.IsClosed)
				{
					try
					{
						uint bytesWritten = 0;
						bRC = DeviceIoControl(this.m_cDriverHandle, (uint) m_cStopCTL, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesWritten, IntPtr.Zero);
					}
					catch(Exception) {
						bRC = false;
					}
				}
			}

			// Close the worker thread
			if (null != m_cDriverWorkerThread)
			{
				try
				{
					if (m_cDriverWorkerThread.IsAlive && null != m_cDriverWorkerThread)
					{
						// Wakes the worker through index 0 of its wait, then waits up to 5 seconds
						// before waiting on until it ends (Thread.Abort is not supported on .NET;
						// the worker leaves at its next wait, as the exit event stays set).
						this.m_DriverEvent[2].Set();
						if(!m_cDriverWorkerThread.Join(5000)) {
							m_cDriverWorkerThread.Join();
						}
					}
				}
				catch(Exception) {
					bRC = false;
				}
			}

			m_cDriverWorkerThread = null;

            // Closed only after the worker has stopped, because it waits on these events.
            for (int i = 0; i < this.m_DriverEvent.Length; i++) {
				if(this.m_DriverEvent[i] != null)
				{
					// Resetting a named event changes the state seen by every process that holds
					// it.
					this.m_DriverEvent[i].Reset();
					this.m_DriverEvent[i].Close();
					this.m_DriverEvent[i].Dispose();
					this.m_DriverEvent[i] = null;
				}
			}

			if (null != m_cDriverHandle) {
				if (!m_cDriverHandle.IsInvalid && !m_cDriverHandle.IsClosed)
				{
					try {
						m_cDriverHandle.Close();
						m_cDriverHandle.Dispose();
					} catch(Exception) {
						bRC = false;
					}
				}
			}
			m_cDriverHandle = null;

			this.isDriverOpen = false;
			return bRC;
		}
		#endregion
	}
#pragma warning restore CA1401
}
