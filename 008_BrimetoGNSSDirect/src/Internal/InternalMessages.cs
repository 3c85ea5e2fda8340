/*
 * Defines message objects for requesting NMEA output settings, a connection to a URI and
 * authorization, plus the responses for a connection and for authorization. Constructors that take
 * a request argument throw ArgumentNullException on null, so requests built through them start
 * with a non-null value.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
  internal class ApplyNMEAOutputSettingsRequest
  {
    public NMEAOutputSettings Settings { get; internal set; }

    /// <summary>
    /// Leaves Settings null until assembly code assigns it through the internal setter.
    /// </summary>
    public ApplyNMEAOutputSettingsRequest() { }

    public ApplyNMEAOutputSettingsRequest(NMEAOutputSettings nmeaOutputSettings)
    {
      if (nmeaOutputSettings == null)
      {
        throw new ArgumentNullException();
      }

      Settings = nmeaOutputSettings;
    }
  }

  class ConnectRequest
  {
    public Uri ConnectionUri { get; internal set; }

    public ConnectRequest(Uri connectionInfo)
    {
      if (connectionInfo == null)
      {
        throw new ArgumentNullException();
      }

      ConnectionUri = connectionInfo;
    }
  }

  internal class ConnectedResponse
  {
    public ReceiverDetails Details { get; set; }

    public ConnectedResponse()
    {
      // A response built this way carries no receiver details.
      Details = null;
    }

    public ConnectedResponse(ReceiverDetails details)
    {
      Details = details;
    }
  }

  internal class AuthorizationRequest
  {
    public AuthorizationInfo AuthorizationInfo { get; private set; }

    public AuthorizationRequest(AuthorizationInfo authorizationInfo)
    {
      if (authorizationInfo == null)
      {
        throw new ArgumentNullException();
      }
      // Builds a fresh AuthorizationInfo from the caller's AppID, AppName and AuthorizationKey
      // instead of keeping the caller's reference.
      this.AuthorizationInfo = new AuthorizationInfo(
                                    authorizationInfo.AppID,
                                    authorizationInfo.AppName,
                                    authorizationInfo.AuthorizationKey
                                    );
    }
  }

  internal class AuthorizationResponse
  {
    public enum ResponseType
    {
      NotAuthorised = 0,
      Authorised = 1,   // To indicate this app has sufficient authorisation for the receiver.
      ClientTooOld = 2, // To indicate this app client is too old for the receiver.
    }

    public ResponseType Response { get; private set; }

    public AuthorizationResponse()
    {
      // Defaults to NotAuthorised, the zero value, so a response created without a result denies
      // authorization.
      Response = ResponseType.NotAuthorised;
    }

    public AuthorizationResponse(ResponseType response)
    {
      Response = response;
    }
  }
}
