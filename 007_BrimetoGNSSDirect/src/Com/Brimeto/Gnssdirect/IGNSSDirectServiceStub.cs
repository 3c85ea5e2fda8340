using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Brimeto.Gnssdirect {
	/// <summary>
	/// Server-side Binder stub: a service subclasses it and implements the abstract methods, and
	/// OnTransact unpacks each incoming parcel into one of those calls.
	/// </summary>
	public abstract class IGNSSDirectServiceStub : Android.OS.Binder, Android.OS.IInterface, IJavaObject, IDisposable, IGNSSDirectService {
		/// <summary>
		/// Both sides must use this exact token. EnforceInterface on the server rejects any parcel
		/// whose interface token differs, so a rename breaks every existing client.
		/// </summary>
		private const string descriptor = "com.brimeto.gnssdirect.IGNSSDirectService";
		/// <summary>
		/// Binder's standard interface-query code, packed from four characters into one int; it is
		/// answered with the descriptor before any other case is tried.
		/// </summary>
		internal const int InterfaceTransaction = ('_' << 24) | ('N' << 16) | ('T' << 8) | 'F';
		/// <summary>
		/// Transaction codes are part of the wire contract shared with the Java side. Renumbering
		/// or reusing one routes calls to the wrong method.
		/// </summary>
		internal const int TransactionGetServiceUri = 1;
		internal const int TransactionGetServiceUriV6 = 2;
		internal const int TransactionGetFileCount = 3;
		internal const int TransactionGetFiles = 4;
		internal const int TransactionOpenFile = 5;
		internal const int TransactionReadFile = 6;
		internal const int TransactionCloseFile = 7;
		internal const int TransactionDeleteFile = 8;

		// aidl: method public java.lang.String getServiceUri() throws android.os.RemoteException;
		public abstract string GetServiceUri ();

		// aidl: method public java.lang.String getServiceUriV6() throws android.os.RemoteException;
		public abstract string GetServiceUriV6 ();

		// aidl: method public int getFileCount(java.lang.String folder) throws android.os.RemoteException;
		public abstract int GetFileCount (string folder);

		// aidl: method public java.util.List getFiles(java.lang.String folder) throws android.os.RemoteException;
		public abstract JavaList GetFiles (string folder);

		// aidl: method public int openFile(java.lang.String folder, inout java.lang.String name) throws android.os.RemoteException;
		public abstract int OpenFile (string folder, string name);

		// aidl: method public byte[] readFile(int handle, int count) throws android.os.RemoteException;
		public abstract byte[] ReadFile (int handle, int count);

		// aidl: method public void closeFile(int handle) throws android.os.RemoteException;
		public abstract void CloseFile (int handle);

		// aidl: method public boolean deleteFile(java.lang.String folder, java.lang.String name) throws android.os.RemoteException;
		public abstract bool DeleteFile (string folder, string name);

		/// <summary>
		///   <para>Construct the stub at attach it to the interface. </para>
		/// </summary>
		/// <remarks>
		///   <para>Construct the stub at attach it to the interface. </para>
		/// </remarks>
		public IGNSSDirectServiceStub () {
			// Registering the descriptor lets QueryLocalInterface in AsInterface find this object
			// when the caller is in the same process.
			AttachInterface (this, descriptor);
		}
  
		/// <summary>
		///   <para>Cast an IBinder object into an com.brimeto.gnssdirect.IGNSSDirectService interface, generating a proxy if needed.</para>
		/// </summary>
		/// <returns>
		///   <para>Returns a com.brimeto.gnssdirect.IGNSSDirectService interface that wraps the given IBinder handle.</para>
		/// </returns>
		/// <param name="obj">The IBinder object. This parameter can be null.</param>
		/// <remarks>
		///   <para>Cast an IBinder object into an com.brimeto.gnssdirect.IGNSSDirectService interface, generating a proxy if needed.</para>
		/// </remarks>
		public static IGNSSDirectService AsInterface (Android.OS.IBinder obj)
		{
			// A null binder gives a null interface rather than a proxy with nothing behind it.
			if ((obj == null)) {
				return null;
			}
			// In-process callers get the stub itself and skip parceling. Only a remote or foreign
			// binder falls through to a Proxy.
			Android.OS.IInterface iin = (Android.OS.IInterface)obj.QueryLocalInterface (descriptor);
			if (((iin != null) && (iin is IGNSSDirectService))) {
				return ((IGNSSDirectService)iin);
			}
			return new IGNSSDirectServiceStub.Proxy (obj);
		}

		/// <summary>
		///   <para>Retrieve the binder for this interface. </para>
		/// </summary>
		/// <returns>
		///   <para>Returns a IBinder offering the com.brimeto.gnssdirect.IGNSSDirectService interface.</para>
		/// </returns>
		public Android.OS.IBinder AsBinder ()
		{
			return this;
		}


		/// <summary>
		/// For each code the read order must match the Proxy's write order field for field, since
		/// parcels carry no names.
		/// </summary>
		protected override bool OnTransact (int code, Android.OS.Parcel data, Android.OS.Parcel reply, int flags) {
			switch ((int)code) {
				case InterfaceTransaction: {
					reply.WriteString (descriptor);
					return true;
				}
				case TransactionGetServiceUri: {
					// Throws when the caller's interface token does not match, so a parcel meant
					// for another interface never reaches the implementation.
					data.EnforceInterface (descriptor);
					string _result = this.GetServiceUri ();
					// The reply header comes before the result because the Proxy calls
					// ReadException before reading the value.
					reply.WriteNoException ();
					reply.WriteString (_result);
					return true;
				}
				case TransactionGetServiceUriV6: {
					data.EnforceInterface (descriptor);
					string _result = this.GetServiceUriV6 ();
					reply.WriteNoException ();
					reply.WriteString (_result);
					return true;
				}
				case TransactionGetFileCount: {
					data.EnforceInterface (descriptor);
					string _arg0;
					_arg0 = data.ReadString ();
					int _result = this.GetFileCount (_arg0);
					reply.WriteNoException ();
					reply.WriteInt (_result);
					return true;
				}
				case TransactionGetFiles: {
					data.EnforceInterface (descriptor);
					string _arg0;
					_arg0 = data.ReadString ();
					JavaList _result = this.GetFiles (_arg0);
					reply.WriteNoException ();
					// The list is written as a generic Java list; the Proxy reads it back with
					// ReadArrayList.
					reply.WriteList ((System.Collections.IList)_result);
					return true;
				}
				case TransactionOpenFile: {
					data.EnforceInterface (descriptor);
					string _arg0;
					_arg0 = data.ReadString ();
					string _arg1;
					_arg1 = data.ReadString ();
					int _result = this.OpenFile (_arg0, _arg1);
					reply.WriteNoException ();
					reply.WriteInt (_result);
					// This echoes the inout name argument into the request parcel, not the reply,
					// and the Proxy never reads it back.
					data.WriteString (_arg1);
					return true;
				}
				case TransactionReadFile: {
					data.EnforceInterface (descriptor);
					int _arg0;
					_arg0 = data.ReadInt ();
					int _arg1;
					_arg1 = data.ReadInt ();
					byte[] _result = this.ReadFile (_arg0, _arg1);
					reply.WriteNoException ();
					reply.WriteByteArray (_result);
					return true;
				}
				case TransactionCloseFile: {
					data.EnforceInterface (descriptor);
					int _arg0;
					_arg0 = data.ReadInt ();
					this.CloseFile (_arg0);
					reply.WriteNoException ();
					return true;
				}
				case TransactionDeleteFile: {
					data.EnforceInterface (descriptor);
					string _arg0;
					_arg0 = data.ReadString ();
					string _arg1;
					_arg1 = data.ReadString ();
					bool _result = this.DeleteFile (_arg0, _arg1);
					reply.WriteNoException ();
					// A bool travels as an int, 1 for true and 0 for false; the Proxy treats any
					// nonzero value as true.
					reply.WriteInt (((bool)(_result) ? (1) : (0)));
					return true;
				}
			}
			// Unknown codes go to Binder's default handling, which covers the platform's own
			// system transactions.
			return base.OnTransact (code, data, reply, flags);
		}

		/// <summary>
		/// Client-side proxy: each call writes the token and arguments, sends a synchronous
		/// transaction, then reads an exception header followed by the result.
		/// </summary>
		public class Proxy : Java.Lang.Object, Com.Brimeto.Gnssdirect.IGNSSDirectService {
			private Android.OS.IBinder remote;

			public Proxy (Android.OS.IBinder remote)
			{
				this.remote = remote;
			}
			/// <summary>
			///   <para>Returns the remote Binder object for this proxy. </para>
			/// </summary>
			/// <returns>
			///   <para>Returns the remote Binder this proxy forwards calls to. </para>
			/// </returns>
			public Android.OS.IBinder AsBinder ()
			{
				return remote;
			}

			public string GetInterfaceDescriptor ()
			{
				return IGNSSDirectServiceStub.descriptor;
			}
  
			/// <summary>
			///   <para>Retrieve the value for the GNSSDirect UDP service listening on the IPv4 network interface.</para>
			/// </summary>
			/// <returns>
			///   <para>The GNSSDirect protocol URI string e.g., UDP://10.0.0.1:6060</para>
			/// </returns>
			/// <java-name>getServiceUri</java-name>
			public string GetServiceUri ()
			{
				// Parcels come from a shared pool and are always recycled in the finally block,
				// even when Transact or ReadException throws.
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				string __rm = default (string);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					// Flag 0 makes the call synchronous, so the reply is filled before Transact
					// returns.
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionGetServiceUri, __data, __reply, 0);
					// Rethrows an exception the service wrote into the reply. It must come before
					// reading the result, or the result would be read from the wrong place.
					__reply.ReadException ();
					__rm = __reply.ReadString ();
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}

			/// <summary>
			///   <para>Retrieve the value for the GNSSDirect UDP service listening on the IPv6 network interface.</para>
			/// </summary>
			/// <returns>
			///   <para>The GNSSDirect protocol URI string e.g., UDP://[fe80::20d:ebff:fec2:9ccf]:6060</para>
			/// </returns>
			/// <java-name>getServiceUriV6</java-name>
			public string GetServiceUriV6 ()
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				string __rm = default (string);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionGetServiceUriV6, __data, __reply, 0);
					__reply.ReadException ();
					__rm = __reply.ReadString ();
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}

			/// <summary>
			///   <para>Get the number of accessible files in the public GNSSdirect folder 'folder'.</para>
			/// </summary>
			/// <returns>
			///   <para>The number of files</para>
			/// </returns>
			/// <java-name>getFileCount</java-name>
			public int GetFileCount (string folder)
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				int __rm = default (int);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					__data.WriteString (folder);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionGetFileCount, __data, __reply, 0);
					__reply.ReadException ();
					__rm = __reply.ReadInt ();
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}

			/// <summary>
			///   <para>Get a java list of accessible files in the public GNSSdirect folder 'folder'.</para>
			/// </summary>
			/// <returns>
			///   <para>A list of file objects in the folder 'folder'</para>
			/// </returns>
			/// <java-name>getFiles</java-name>
			public JavaList GetFiles (string folder)
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				Android.Runtime.JavaList __rm = default (Android.Runtime.JavaList);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					__data.WriteString (folder);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionGetFiles, __data, __reply, 0);
					__reply.ReadException ();
					// A null class loader means elements are unparceled with the default loader.
					// The cast assumes the returned list is a JavaList.
					__rm = (JavaList) __reply.ReadArrayList (null);
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}

			/// <summary>
			///   <para>Open a file in the public GNSSdirect folder 'folder'.</para>
			/// </summary>
			/// <returns>
			///   <para>A file handle for IO operations (read, close)</para>
			/// </returns>
			/// <java-name>openFile</java-name>
			public int OpenFile (string folder, string name)
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				int __rm = default (int);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					__data.WriteString (folder);
					// Only the name is sent here. The service's echoed inout value is not read
					// back, so the name is effectively passed by value.
					__data.WriteString (name);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionOpenFile, __data, __reply, 0);
					__reply.ReadException ();
					__rm = __reply.ReadInt ();
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}

			/// <summary>
			///   <para>Read a buffer of the file 'handle' that must be a valid file handle allocated by the openFile method.</para>
			/// </summary>
			/// <returns>
			///   <para>The file content as a byte array</para>
			/// </returns>
			/// <java-name>readFile</java-name>
			public byte[] ReadFile (int handle, int count)
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				byte[] __rm = default (byte[]);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					__data.WriteInt (handle);
					__data.WriteInt (count);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionReadFile, __data, __reply, 0);
					__reply.ReadException ();
					// The reply carries a length-prefixed array, and a written null comes back as
					// null.
					__rm = __reply.CreateByteArray ();
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}

			/// <summary>
			///   <para>Close the file 'handle'</para>
			/// </summary>
			/// <java-name>closeFile</java-name>
			public void CloseFile (int handle)
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					__data.WriteInt (handle);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionCloseFile, __data, __reply, 0);
					__reply.ReadException ();
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
			}

			/// <summary>
			///   <para>Delete the file 'name' in the public folder 'folder'.</para>
			/// </summary>
			/// <returns>
			///   <para>True if successful</para>
			/// </returns>
			/// <java-name>deleteFile</java-name>
			public bool DeleteFile (string folder, string name)
			{
				Android.OS.Parcel __data = Android.OS.Parcel.Obtain ();
				Android.OS.Parcel __reply = Android.OS.Parcel.Obtain ();
				bool __rm = default (bool);
				try {
					__data.WriteInterfaceToken (IGNSSDirectServiceStub.descriptor);
					__data.WriteString (folder);
					__data.WriteString (name);
					remote.Transact (Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.TransactionDeleteFile, __data, __reply, 0);
					__reply.ReadException ();
					// Any nonzero int counts as true, matching the server's 1/0 encoding.
					__rm = __reply.ReadInt () != 0;
				} finally {
					__reply.Recycle ();
					__data.Recycle ();
				}
				return __rm;
			}
		}
	}
}
