using System;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
  /// <summary>
  /// Encapsulates the capabilities the receiver supports.
  /// </summary>
  internal sealed class UBXReceiverCapabilities : ReceiverCapabilities
  {
    #region Properties

    /// <summary>
    /// Defaults to false; copied by Clone.
    /// </summary>
    public bool DGPSCapable
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets whether the RTK engine supports the use of PPP messages
    /// automatically.
    /// </summary>
    public bool PPPCapable
    {
      // Defaults to false; copied by Clone.
      get;
      set;
    }
    #endregion

    #region Constructors

    public UBXReceiverCapabilities()
    {
			DGPSCapable = false;
      PPPCapable = false;
    }

    #endregion

    #region ICloneable implementation

    /// <summary>
    /// Returns an independent copy including the base capabilities and both flags.
    /// </summary>
    public override object Clone()
    {
      return new UBXReceiverCapabilities(this);
    }

    #endregion

    #region Helpers

    private UBXReceiverCapabilities(UBXReceiverCapabilities other) : base(other)
    {
      // The base constructor receives other before this check runs.
      if (other == null)
      {
        throw new ArgumentNullException($"{nameof(UBXReceiverCapabilities)} parameter is null");
      }

      this.DGPSCapable = other.DGPSCapable;
      this.PPPCapable = other.PPPCapable;
    }

    #endregion
	}
}
