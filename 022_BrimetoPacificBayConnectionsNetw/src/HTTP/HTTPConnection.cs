namespace Brimeto.PacificBay.Connections.Network.HTTP
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Cache;
	using System.Threading;

	using Java.Net;

	using Core;

	using Logging;
	using PacificBay.Core;

	/// <summary>
	/// Fetches a single URI on a thread-pool thread, publishes its status code, and then streams
	/// the body to listeners in chunks of up to 2048 bytes.
	/// </summary>
	public class HTTPConnection : Connection
	{
		#region Events
		public virtual event ProtectedEventHandler<HttpStatusCode> ResponseReceived;
		#endregion
		#region Fields
		private		Uri					_uri					= null;
		private		BinaryReader		_temporaryReader		= null;
		#endregion

		#region Static fields
		// Response codes on which data is accepted, including NoContent (204)
		//		2xx		: all OK
		//		3xx		: all redirect
		//		4xx		: client error (bad url, firewall, cannot resolve address, etc.)
		//		5xx		: server side issues (busy, bad, little timeout, etc.)
		protected	static	List<HttpStatusCode>	goodResponseCodes	= new List<HttpStatusCode> {
			HttpStatusCode.Created,				// 201
			HttpStatusCode.Accepted,			// 202
			HttpStatusCode.OK,					// 200
			HttpStatusCode.NoContent,			// 204
			HttpStatusCode.NonAuthoritativeInformation,	// 203
			HttpStatusCode.PartialContent,		// 206
			HttpStatusCode.ResetContent			// 205
		};
		#endregion
		#region Properties
		public HttpStatusCode LastStatusCode
		{
			get;
			private set;
		}

		protected virtual bool IsInterrupted
		{
			get;
			set;
		}
		
		protected ConnectionStatus ConnectionStatus
        {
            get;
            set;
        }
		#endregion

		#region Constructors
		public HTTPConnection(Uri uri)
		{
			_uri			= uri;
			this.CanSendData	= true;
			// Idle timeout of 60000 ms. CheckIdle publishes Idle once no data has arrived for this
			// long.
			_settings = new ConnectionSettings(60000);
			this.ConnectionStatus = new ConnectionStatus();
			this.LastStatusCode	= HttpStatusCode.OK;
		}

		public override bool Open()
		{
			if (!base.Open())
			{
				return false;
			}

			this.IsInterrupted = false;
			// Returns whether the work item was queued, not whether the request succeeded. Request
			// results come back only through events.
			return ThreadPool.QueueUserWorkItem(state =>
			{
				this.OnThreadEntry();
			});
		}
		#endregion

		#region Methods/Functions
		protected HTTPConnection()
		{}

		protected virtual HttpWebRequest CreateRequest(Uri uri)
		{
			HttpWebRequest request	= null;

			try
			{
				request = (HttpWebRequest)WebRequest.Create(uri);
				// Redirects are not followed. A 3xx reply is not in goodResponseCodes, so it ends
				// the connection after ResponseReceived fires.
				request.AllowAutoRedirect = false;
				this.SetProxy(request);
			}
			catch (Exception ex)
			{
				Log.Instance<HTTPConnection>(this).Error(ex.Message, ex);
			}

			return request;
		}
		
		protected void SetProxy(HttpWebRequest request)
		{
			// support android proxies
			var selector = ProxySelector.Default;
			// The device proxy is looked up for an http URI for this host, and the first entry is
			// applied only if its text contains "HTTP@". Any other proxy type leaves the request
			// unchanged.
			var url = new URI("http", "www.google.com", null, null);
			var proxies = selector.Select(url);
			if (proxies != null && proxies.Count > 0)
			{
				var proxy = proxies[0].ToString();
				if (proxy.Contains("HTTP@"))
				{
					request.Proxy = new WebProxy(proxy, true);
				}
			}
			request.UserAgent = "Brimeto Product";
		}

		/// <summary>
		/// Returns false while the connection can still send data, has no error and the body has
		/// not ended. Otherwise it marks the connection ended, stops the read loop, publishes the
		/// end (unexpected only after an error), and returns true.
		/// </summary>
		protected virtual bool HandleEOS()
		{
			if (this.CanSendData && (this.ConnectionStatus.ErrorStatus == ErrorStatus.None) && !this.IsEndOfConnection)
			{
				return false;
			}

			this.IsEndOfConnection = true;
			this.IsInterrupted = true;
			this.PublishEndOfConnection(this.ConnectionStatus.ErrorStatus != ErrorStatus.None);
			return true;
		}

		protected virtual void CheckIdle(ConnectionStatus status, Stopwatch timer)
		{
			// An IdleTimeout of 0 turns idle detection off. Idle is published only once per idle
			// period.
			if (
				this.Settings.IdleTimeout != 0 && 
				timer.ElapsedMilliseconds >= this.Settings.IdleTimeout && 
				status.IdleStatus != IdleStatus.Idle)
			{
				status.IdleStatus = IdleStatus.Idle;
				this.PublishStatus(status);
			}
		}
		#endregion

		#region Methods/Functions -- Protected
		protected override bool OnReadData(ref byte[] connectionData)
        {
			BinaryReader	reader			= _temporaryReader;
			if (reader == null)
			{
				return false;
			}

			int bytesRead					= 0;
			connectionData					= new byte[2048];
			try
			{
	            // A stream closed by a stop request makes this read throw. That case is reported
	            // as Aborted and is not logged.
	            bytesRead					= reader.Read(connectionData, 0, 2048);
			}
			catch (Exception)
			{
				// PDTS show a stop request coming in (transaction abort), which will 
				// close the Stream resource, thus causing a thread exit.
				//
				// At that point, this read raises an exception, but is actually expected.
				//
				// The problem is that it supplies other error-state data and this error
				// gets propagated to the receiver.  
				//
				// I've added more detailed status setting to the exception handler.
				connectionData				= null;
				this.ConnectionStatus.ErrorStatus	= ErrorStatus.Aborted;
				this.PublishStatus(this.ConnectionStatus);
				return false;
			}
			if (bytesRead == 0)
			{
				// The reader blocks until data arrives, so an empty read is the end of the body.
				connectionData				= null;
				this.IsEndOfConnection		= true;
				return false;
			}

			// Trims the array so listeners receive exactly the bytes read. For example, a 700-byte
			// read leaves a 700-element array.
			if (bytesRead != connectionData.Length)
			{
				Array.Resize<byte>(
					ref connectionData,
					bytesRead
				);
			}
            return true;
        }

		protected virtual void OnThreadEntry()
		{
			HttpWebRequest request			= this.CreateRequest(_uri);
			if (request == null)
			{
				this.PublishEndOfConnection(false);
				return;
			}
			
			try
			{
				using (var response	= (HttpWebResponse)request.GetResponse())
				{
					this.LastStatusCode	= response.StatusCode;
					ResponseReceived.Publish<HttpStatusCode, HttpStatusCode>(this.LastStatusCode);
					// Only 2xx codes carry a body to read. Any other status ends the connection
					// without reading.
					if (goodResponseCodes.Contains(this.LastStatusCode))
					{
						using (var reader = new BinaryReader(response.GetResponseStream()))
						{
							if (reader != null)
							{
								// OnReadData reads from this field, so it must be set before
								// ReadThreadData and cleared before the reader is disposed.
								_temporaryReader	= reader;
								this.ReadThreadData();
								_temporaryReader	= null;
							}
							else
							{
								this.PublishEndOfConnection(true);
							}
						}
					}
					else
					{
						this.PublishEndOfConnection(true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Instance<HTTPConnection>(this).Error(ex.Message, ex);
				// A 4xx or 5xx reply makes GetResponse throw; its status is still recorded and
				// published.
				using (var errorResponse = (ex as WebException)?.Response as HttpWebResponse)
				{
					if (errorResponse != null)
					{
						this.LastStatusCode	= errorResponse.StatusCode;
						ResponseReceived.Publish<HttpStatusCode, HttpStatusCode>(this.LastStatusCode);
					}
				}
				this.PublishEndOfConnection(true);
			}
		}

		protected void ReadThreadData()
		{
			if (_temporaryReader == null)
			{
				return;
			}

			byte[] 				receivedData	= null;
			bool				shouldRewind	= false;
			Stopwatch			timer			= new Stopwatch();
			timer.Start();
			EventWaitHandle		waitEvent		= new ManualResetEvent(false);
			while (!this.IsInterrupted)
			{
				try
				{
					if (this.IsSuspended)
					{
						waitEvent.WaitOne(500);
						continue;
					}

					if (this.IsInterrupted)
					{
						continue;
					}

					receivedData			= null;
					shouldRewind			= this.ReadData(
						ref receivedData
					);

					if (this.IsInterrupted)
					{
						continue;
					}

					if ((receivedData == null) || (receivedData.Length == 0))
					{
						if (!this.HandleEOS())
						{
							this.CheckIdle(this.ConnectionStatus, timer);
							waitEvent.WaitOne(250);
						}
						// Start resumes without resetting, so time with no data accumulates toward
						// the idle timeout. Reset runs only once data arrives.
						timer.Start();
						continue;
					}

					timer.Reset();

					if (this.IsInterrupted)
					{
						continue;
					}

					// Data is published only when ReadData returns true. Listeners can set
					// ShouldRewind to have the same chunk published again.
					if (shouldRewind)
					{
						do
						{
							this.ShouldRewind			= false;
							this.PublishDataBuffer(receivedData);
							this.PublishDataBytes(receivedData);
						}
						while (this.ShouldRewind);
					}

					if (this.ConnectionStatus.IdleStatus != IdleStatus.Active)
					{
						this.ConnectionStatus.IdleStatus	= IdleStatus.Active;
						this.PublishStatus(this.ConnectionStatus);
					}
				}
				catch (Exception ex)
				{
					Log.Instance<HTTPConnection>(this).Error(ex.Message, ex);
				}
			}

			// Runs once the loop has ended, at the end of the body or after an error.
			waitEvent				= Helpers.Dispose(waitEvent);
			this.Close();
		}

		protected void PublishDataBytes(byte[] data)
		{
			EventWaitHandle	waitEvent	= new ManualResetEvent(false);
			foreach (var database in data)
			{
				if (this.IsInterrupted)
				{
					break;
				}

				if (this.IsSuspended)
				{
					waitEvent.WaitOne(500);
					// While suspended, this byte is skipped rather than retried, so bytes are
					// dropped during suspension.
					continue;
				}

				this.PublishData(database);
			}
			waitEvent	= Helpers.Dispose(waitEvent);
		}
		#endregion

		#region SendData -- Virtual functions overriden from base class
		protected override void OnSendData(byte[] data, out int sentByteCount)
		{
			throw new NotImplementedException();
		}

		protected override void OnSendData(Transaction transaction)
		{
			throw new NotImplementedException();
		}

		protected override void OnSendData(EventWaitHandle waitEvent, byte[] data)
		{
			throw new NotImplementedException();
		}

		protected override void OnSendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
