/*
 * Decides whether a client's authorization info is accepted, and answers feature questions against
 * the XBODataSet that validation produces. ValidateAuthorizationInfoV1 and
 * ValidateAuthorizationInfoV2 first reject listed app IDs, then lazily load and cache a product
 * config, then run the matching library validator. V1 builds its own feature set from feature
 * names, while V2 hands back the validator's set after checking its demo entries. The feature
 * checks look up names either at the top level through GetValue or under a top-level
 * "authorized_features" entry through SubValue. Demo-epoch expiry depends on the static
 * GlobalDateTime, which callers set with Update and clear with Reset.
 */
using System;
using System.IO;
using System.Text;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Data.XBO;
using V1 = Brimeto.PacificBay.Authorization.v1;
using V2 = Brimeto.PacificBay.Authorization.v2;

namespace Brimeto.GNSSDirect.Server.Authorization
{
    /// <summary>
    /// Static class that validates authorization info and reports the authorized features.
    /// </summary>
    public static class AuthorizationManager
    {
        /// <summary>
        /// The ids that identify GNSS Direct Server for authorization
        /// </summary>
        private static readonly Guid[] AppIDs = {Guid.Parse("00000000-0000-0000-0000-000000000000")};

        /// <summary>The V1 product config data that will be loaded the first time the API class is used</summary>
        private static V1.ProductConfig v1ProductConfig;

        /// <summary>The subscription/service keys for this product</summary>
        private static V2.ProductConfig v2ProductConfig;

        /// <summary>The current time in UTC, used to check demo epochs</summary>
        private static DateTime? GlobalDateTime;

        /// <summary>
        /// Checks only the top-level "receiver" entry, which V1 validation adds for the
        /// "gnss.receiver" feature; entries nested under "authorized_features" are not consulted.
        /// </summary>
        public static bool RestrictedAPIEnabled(XBODataSet authorizedFeatures)
        {
            if (GetValue(authorizedFeatures, "receiver") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires a three-step chain: a top-level "authorized_features" entry, a nested value set
        /// on it, and an "internal_gnss" entry in that set; a missing link at any step returns
        /// false.
        /// </summary>
        public static bool InternalGNSSEnabled(XBODataSet authorizedFeatures)
        {
            IXBODataValue featuresValue = GetValue(authorizedFeatures, "authorized_features");
            if (featuresValue == null)
            {
                return false;
            }
            if (featuresValue.Values == null)
            {
                return false;
            }
            if (featuresValue.Values.ValueByName("internal_gnss") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same lookup chain as InternalGNSSEnabled but for the "catalyst" entry; the entry's own
        /// value is never read, so its presence alone enables the feature.
        /// </summary>
        public static bool CatalystEnabled(XBODataSet authorizedFeatures)
        {
            IXBODataValue featuresValue = GetValue(authorizedFeatures, "authorized_features");
            if (featuresValue == null)
            {
                return false;
            }
            if (featuresValue.Values == null)
            {
                return false;
            }
            if (featuresValue.Values.ValueByName("catalyst") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True whenever a top-level "authorized_features" entry exists, whatever it holds; V1
        /// validation adds that entry on every success.
        /// </summary>
        public static bool ReceiverEnabled(XBODataSet authorizedFeatures)
        {
            if (GetValue(authorizedFeatures, "authorized_features") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A duration-based demo is checked first; otherwise the result equals IsDemoEpoch, so a
        /// set holding either demo entry counts as a demo.
        /// </summary>
        public static bool DemoEnabled(XBODataSet authorizedFeatures)
        {
            if (IsDemoDuration(authorizedFeatures))
            {
                return true;
            }
            if (!IsDemoEpoch(authorizedFeatures))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks for "demo_absolute" inside the "server" entry under "authorized_features"; only
        /// presence is tested, not the epochs it holds.
        /// </summary>
        public static bool IsDemoEpoch(XBODataSet authorizedFeatures)
        {
            IXBODataValue serverValue = SubValue(authorizedFeatures, "server");
            if (serverValue == null)
            {
                return false;
            }
            if (serverValue.Values == null)
            {
                return false;
            }
            if (serverValue.Values.ValueByName("demo_absolute") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Presence test for "demo_duration" in the same "server" entry that IsDemoEpoch reads.
        /// </summary>
        public static bool IsDemoDuration(XBODataSet authorizedFeatures)
        {
            IXBODataValue serverValue = SubValue(authorizedFeatures, "server");
            if (serverValue == null)
            {
                return false;
            }
            if (serverValue.Values == null)
            {
                return false;
            }
            if (serverValue.Values.ValueByName("demo_duration") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns -1 when the "server" entry or its value set is missing; otherwise
        /// "demo_duration" is converted to a byte, so the result lies between 0 and 255.
        /// </summary>
        public static int DemoDurationMinutes(XBODataSet authorizedFeatures)
        {
            IXBODataValue serverValue = SubValue(authorizedFeatures, "server");
            if (serverValue == null)
            {
                return -1;
            }
            if (serverValue.Values == null)
            {
                return -1;
            }
            return serverValue.Values.ValueByName("demo_duration").ToSpecifcValue<byte>();
        }

        /// <summary>
        /// Treats a missing "server" entry as not expired, but a server entry with no values, no
        /// "demo_absolute", or no "current_epoch" as expired.
        /// </summary>
        public static bool DemoEpochHasExpired(XBODataSet authorizedFeatures)
        {
            IXBODataValue serverValue = SubValue(authorizedFeatures, "server");
            if (serverValue == null)
            {
                return false;
            }
            if (serverValue.Values == null)
            {
                return true;
            }

            IXBODataValue dValue = serverValue.Values.ValueByName("demo_absolute");
            if (dValue == null)
            {
                return true;
            }
            if (dValue.Values == null)
            {
                return true;
            }

            IXBODataValue checkeValue = dValue.Values.ValueByName("expired_epoch");
            IXBODataValue checkdValue = dValue.Values.ValueByName("current_epoch");
            if (checkeValue == null && checkdValue == null)
            {
                return true;
            }
            if (checkeValue != null && checkdValue == null)
            {
                return true;
            }

            // Until Update has supplied a time, no demo epoch is reported as expired, even when
            // both epochs are present.
            if (!GlobalDateTime.HasValue)
            {
                return false;
            }

            // When "expired_epoch" is absent the window starts at the current clock time, so the
            // demo only stays live if GlobalDateTime is not earlier than that moment.
            DateTime expiredEpoch = DateTime.Now.ToUniversalTime();
            if (checkeValue != null)
            {
                expiredEpoch = checkeValue.ToSpecifcValue<DateTime>().ToUniversalTime();
            }
            DateTime currentEpoch = checkdValue.ToSpecifcValue<DateTime>().ToUniversalTime();

            // The demo is live only inside the half-open window from expired_epoch up to but not
            // including current_epoch: with expired 09:00 UTC, current 11:00 UTC and
            // GlobalDateTime 10:00, false is returned; at 11:00 or 08:59 the epoch counts as
            // expired.
            if (GlobalDateTime.Value >= expiredEpoch && GlobalDateTime.Value < currentEpoch)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores its argument and always reports the feature as enabled.
        /// </summary>
        public static bool HighAccuracyEnabled(XBODataSet authorizedFeatures)
        {
            return true;
        }

        /// <summary>
        /// Looks under "authorized_features" for "multiple_hz_positions", which V1 validation adds
        /// for the "gnss.apps.corrections" feature.
        /// </summary>
        public static bool MultiHzPositionsEnabled(XBODataSet authorizedFeatures)
        {
            if (SubValue(authorizedFeatures, "multiple_hz_positions") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates v1 authorization info and returns the authorized features
        /// </summary>
        /// <param name="authInfo">The authorization info provided by the client.</param>
        /// <param name="authorizedFeatures">The authorized features.</param>
        /// <returns>True if authorization information is valid, false otherwise.</returns>
        public static bool ValidateAuthorizationInfoV1(IAuthorizationInfo authInfo,out XBODataSet authorizedFeatures)
        {
            // Set before any check, so every false return, including one after a caught exception,
            // leaves the out value null.
            authorizedFeatures = null;

            try
            {
                // An AppID that matches any entry of AppIDs is rejected before the product config
                // is touched.
                if(IsInvalidAppID(authInfo.AppID))
                {
                    return false;
                }

                // Throws if the config cannot be read; the catch below logs the error and the
                // method returns false.
                LoadDefaultProductConfig();
                
                V1.ValidateAuthorization.ValidatedInfo vInfo = null;

                // FeaturesByID supplies the names matched below; only a true result produces a
                // feature set.
                if (V1.ValidateAuthorization.Validate(v1ProductConfig,authInfo.AppID,authInfo.AppName,authInfo.AuthorizationKey,out vInfo))
                {
                    // the information provided was correct
                    authorizedFeatures = new XBODataSet();

                    XBODataSet v1Features = new XBODataSet();

                    foreach (var id in vInfo.FeaturesByID)
                    {
                        var featureName = id.Value;

                        // Names are matched case-insensitively and unrecognized names are skipped;
                        // "gnss.receiver" goes to the top level, the other two into the nested
                        // set.
                        switch(featureName.ToLowerInvariant())
                        {
                            case "restrictedapi":
                            {
                                
                                v1Features.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "restricted_api", true));
                                
                                
                                break;
                            }
                            case "gnss.apps.corrections":
                            {
                                v1Features.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "multiple_hz_positions", true));
                                break;
                            }
                                
                            case "gnss.receiver":
                            {
                                authorizedFeatures.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "receiver", true));
                                
                                break;
                            }
                        }

                    }
                    // The nested set is added even when it is empty, so ReceiverEnabled is true
                    // after any successful V1 validation.
                    authorizedFeatures.Add(new XBODataValue("authorized_features", v1Features)); 

                    return true;
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from a null authInfo or a failed config load, is
                // logged and turned into a false result.
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Validates v2 authorization info and returns the authorized features
        /// </summary>
        /// <param name="authInfo">The authorization info provided by the client.</param>
        /// <param name="authorizedFeatures">The authorized features.</param>
        /// <returns>True if authorization information is valid, false otherwise.</returns>
        public static bool ValidateAuthorizationInfoV2(IAuthorizationInfo authInfo, out XBODataSet authorizedFeatures)
        {
            authorizedFeatures = null;

            try
            {
                if (IsInvalidAppID(authInfo.AppID))
                {
                    return false;
                }

                LoadProductConfigV2();

                XBODataSet serverAuthorizedFeatures = null;
                // The library validator produces the full feature set; the schema and ID it needs
                // come from the cached V2 config.
                if (!V2.ValidateAuthorization.Validate(v2ProductConfig.Schema, v2ProductConfig.ID, authInfo.AppID, authInfo.AppName, authInfo.AuthorizationKey, out serverAuthorizedFeatures))
                {
                    return false;
                }

                // Demo checks apply only when "authorized_features" holds a "server" entry that
                // has values.
                IXBODataValue serverAuthorizedFeaturesValue = SubValue(serverAuthorizedFeatures, "server");
                if (serverAuthorizedFeaturesValue != null && serverAuthorizedFeaturesValue.Values != null)
                {
                    IXBODataValue xValue = GetValue(serverAuthorizedFeaturesValue.Values, "demo_duration");
                    IXBODataValue dValue = GetValue(serverAuthorizedFeaturesValue.Values, "demo_absolute");
                    // With neither demo entry, or with both, the set is accepted at once and the
                    // "restricted_api" check below is skipped.
                    if (xValue == null && dValue == null)
                    {
                        return true;
                    }
                    else if (xValue != null && dValue != null)
                    {
                        return true;
                    }
                    else if (dValue != null && dValue.Values != null)
                    {
                        // Only a lone absolute demo reaches here; it is refused when
                        // "current_epoch" is missing, whether or not "expired_epoch" is present. A
                        // lone "demo_duration" falls through without a check.
                        IXBODataValue checkeValue = dValue.Values.ValueByName("expired_epoch");
                        IXBODataValue checkdValue = dValue.Values.ValueByName("current_epoch");
                        if (checkeValue == null && checkdValue == null)
                        {
                            return false;
                        }
                        else if (checkeValue != null && checkdValue == null)
                        {
                            return false;
                        }
                    }
                }

                // An absolute demo under "restricted_api" is refused only when it holds neither
                // epoch; a single epoch is enough to pass.
                IXBODataValue authorizedFeaturesValue = SubValue(serverAuthorizedFeatures, "restricted_api");
                if (authorizedFeaturesValue != null && authorizedFeaturesValue.Values != null)
                {
                    IXBODataValue dValue = GetValue(authorizedFeaturesValue.Values, "demo_absolute");
                    if (dValue != null)
                    {
                        if (dValue.Values != null)
                        {
                            IXBODataValue checkeValue = dValue.Values.ValueByName("expired_epoch");
                            IXBODataValue checkdValue = dValue.Values.ValueByName("current_epoch");
                            if (checkeValue == null && checkdValue == null)
                            {
                                return false;
                            }
                        }
                    }
                }

                // Reached only after all demo checks pass; the validator's set is returned
                // unchanged.
                authorizedFeatures = serverAuthorizedFeatures;

                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Sets the current time used to check demo epochs
        /// </summary>
        /// <param name="now">The current time</param>
        public static void Update(DateTime now)
        {
            // Stored in UTC so DemoEpochHasExpired compares it with epochs that are also converted
            // to UTC.
            GlobalDateTime = now.ToUniversalTime();
        }

        /// <summary>
        /// Clears the current time used to check demo epochs
        /// </summary>
        public static void Reset()
        {
            // Afterwards DemoEpochHasExpired reports false for any epoch until Update is called
            // again.
            GlobalDateTime = null;
        }

        /// <summary>
        /// Reads the V1 config once from an embedded UTF-8 string and caches it; a failed read
        /// leaves the cache null so the next validation retries, and the error is logged and
        /// rethrown to the caller.
        /// </summary>
        private static void LoadDefaultProductConfig()
        {
            if (v1ProductConfig != null)
            {
                return;
            }

            try
            {
                V1.ProductConfig config = null;
                if (new V1.ProductConfigReader(new MemoryStream(Encoding.UTF8.GetBytes("V1_PRODUCT_CONFIG_PLACEHOLDER"))).Read(out config))
                {
                    v1ProductConfig = config;
                }
                else
                {
                    throw new InvalidOperationException("Unable to read the product configuration.");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Counterpart of LoadDefaultProductConfig for V2, with the same caching, retry and rethrow
        /// behavior.
        /// </summary>
        private static void LoadProductConfigV2()
        {
            if (v2ProductConfig != null)
            {
                return;
            }

            try
            {
                V2.ProductConfig config = null;
                if (V2.ProductConfigReader.Read("V2_PRODUCT_CONFIG_PLACEHOLDER", out config))
                {
                    v2ProductConfig = config;
                }
                else
                {
                    throw new InvalidOperationException("Unable to read the product configuration.");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Top-level lookup only, unlike SubValue.
        /// </summary>
        private static IXBODataValue GetValue(XBODataSet features, string name)
        {
            return features.ValueByName(name);
        }

        /// <summary>
        /// Two-level lookup: finds "authorized_features", then the named entry in its value set;
        /// null at either level yields null.
        /// </summary>
        private static IXBODataValue SubValue(XBODataSet features, string name)
        {
            IXBODataValue featuresValue = features.ValueByName("authorized_features");
            if (featuresValue == null)
            {
                return null;
            }

            XBODataSet values = featuresValue.Values;
            if (values == null)
            {
                return null;
            }

            return values.ValueByName(name);
        }

        /// <summary>
        /// Linear scan over AppIDs; a match returns true, which makes both validators return false.
        /// </summary>
        private static bool IsInvalidAppID(Guid appID)
        {
            foreach (Guid id in AppIDs)
            {
                if (appID.Equals(id))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
