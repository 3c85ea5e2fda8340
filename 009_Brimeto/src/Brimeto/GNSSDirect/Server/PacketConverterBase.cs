using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Brimeto.Logging;

namespace Brimeto.GNSSDirect.Server
{
  /// <summary>
  /// Packet converter base
  /// </summary>
  public abstract class PacketConverterBase
  {
    #region Member Variables
    /// <summary>
    /// API version
    /// </summary>
    protected readonly byte _apiVersion;
    #endregion

    #region Constructor & Dispose
    /// <summary>
    /// Constructor - assign API version
    /// </summary>
    /// <param name="apiVersion">API version</param>
    public PacketConverterBase(byte apiVersion)
    {
      _apiVersion = apiVersion;
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// Create a packet for a data id, and data buffer
    /// </summary>
    /// <param name="id">ID of the packet</param>
    /// <param name="data">Data buffer payload</param>
    /// <returns>Successfully complete frame built</returns>
    protected virtual byte[] ToPacket(ushort id, byte[] data)
    {
      try
      {
     
         // Every frame carries the API version fixed at construction, so one converter instance
         // always produces frames for a single version.
         return PacketFramer.CreatePacket(id, _apiVersion, data);
      }
      catch (Exception e)
      {
        // The failure is logged under the base type and then rethrown unchanged, so callers still
        // see the original exception and stack trace.
        Log.Instance(typeof(PacketConverterBase)).Error(e.Message, e);
        throw;
      }
    }

    /// <summary>
    /// Check either data is null or length is zero
    /// </summary>
    /// <param name="data">data</param>
    protected void CheckArgument(byte[] data)
    {
      // An empty array is rejected just like null, so frames are never built around a zero-length
      // payload.
      if(null == data)
        throw new ArgumentNullException("data");
      else if(0 == data.Length)
        throw new ArgumentException("data length should be greater than zero.");
    }

    /// <summary>
    /// Check either data object is null
    /// </summary>
    /// <param name="dataObject">data object</param>
    protected void CheckArgument(object dataObject)
    {
      if (null == dataObject)
        throw new ArgumentNullException("dataObject");
    }

    /// <summary>
    /// Check either stream is null and either data is null or length is zero
    /// </summary>
    /// <param name="stream">stream</param>
    /// <param name="data">data</param>
    protected void CheckArguments(Stream stream, byte[] data)
    {
      // The stream is checked before the data, so when both are bad the caller gets the exception
      // for the stream.
      if(null == stream)
        throw new ArgumentNullException("stream");
      else
      {
        if (null == data)
          throw new ArgumentNullException("data");
        else if (0 == data.Length)
          throw new ArgumentException("data length should be greater than zero.");
      }
    }

    /// <summary>
    /// Check either stream is null and either data object is null or length is zero
    /// </summary>
    /// <param name="stream">stream</param>
    /// <param name="dataObject">data object</param>
    protected void CheckArguments(Stream stream, object dataObject)
    {
      if (null == stream)
        throw new ArgumentNullException("stream");
      else if (null == dataObject)
        throw new ArgumentNullException("dataObject");          
    }

    /// <summary>
    /// Assert for warning
    /// </summary>
    /// <param name="condition">asserting ture or false</param>
    /// <param name="title">title about where the assert was checked and warn, don't use file name or method name</param>
    /// <param name="messageFormat">an composite format of an message</param>
    /// <param name="arguments">One or more items to format</param>
    [Conditional("TRACE")]
    protected void Assert(bool condition, string title, string messageFormat, params object[] arguments)
    {
      // The Conditional attribute removes calls to this method entirely in builds without TRACE,
      // so argument expressions passed to it are not evaluated there. It only logs a warning and
      // never throws.
      if (!condition)
      {
        // The format uses the invariant culture so warnings read the same on every machine locale.
        string message = string.Format(CultureInfo.InvariantCulture, messageFormat, arguments);
        Log.Instance(this).Warn(title + " >> " + message);
      }
    }

    /// <summary>
    /// Assert for warning, condition == false
    /// </summary>
    /// <param name="title">title about where the assert was checked and warn, don't use file name or method name</param>
    /// <param name="messageFormat">an composite format of an message</param>
    /// <param name="arguments">One or more items to format</param>
    [Conditional("TRACE")]
    protected void AssertFail(string title, string messageFormat, params object[] arguments)
    {
      Assert(false, title, messageFormat, arguments);
    }
    #endregion
  }
}
