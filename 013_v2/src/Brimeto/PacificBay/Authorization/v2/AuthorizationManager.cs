/*
 * Keeps process-wide authorization state in two static fields that every caller shares.
 * SetAuthorizationInfo first clears both fields. It then parses a product configuration compiled
 * into the method and hands that configuration's schema and ID, together with the caller's app ID,
 * app name and key, to ValidateAuthorization.Validate. Only when validation succeeds are the
 * returned feature values and the info object stored. IsAuthorized and IsCatalystEnabled read that
 * stored state, so they give meaningful answers only after a successful SetAuthorizationInfo call.
 */
using System;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Data.XBO;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Authorization.v2
{
    public static class AuthorizationManager
    {
        /// <summary>
        /// Feature values from the last successful validation. This can still be null after success
        /// when the key carried no encoded values.
        /// </summary>
        private static XBODataSet m_authorizedFeatures;
        private static IAuthorizationInfo m_authorizationInfo;

        /// <summary>
        /// True only after a SetAuthorizationInfo call that passed validation, because the info
        /// field is assigned as the final step of that path.
        /// </summary>
        public static bool IsAuthorized => m_authorizationInfo != null;

        /// <summary>
        /// Tests only whether a value named "CatalystEnabled" exists in the feature set, not what
        /// it holds.
        /// </summary>
        public static bool IsCatalystEnabled => Value(AuthorizedFeatures, "CatalystEnabled") != null;

        public static XBODataSet AuthorizedFeatures
        {
            get => m_authorizedFeatures;
            private set => m_authorizedFeatures = value;
        }

        public static void SetAuthorizationInfo(IAuthorizationInfo authorizationInfo)
        {
            // Clearing state before validating means a null argument, a false result or a thrown
            // exception all leave the manager unauthorized rather than keeping an earlier grant.
            m_authorizationInfo = (IAuthorizationInfo)null;
            AuthorizedFeatures = (XBODataSet)null;
            // Passing null is how a caller drops authorization; nothing is logged or thrown.
            if (authorizationInfo == null)
                return;
            try
            {
                ProductConfig productConfig;
                // The Base64 text is parsed by ProductConfigReader. Malformed Base64 throws there,
                // and truncated content returns false, which becomes an InvalidOperationException
                // here.
                if (!ProductConfigReader.Read("AAOAAQDwHAAAAAIAEAAAADAAMAAAAAAAAAAAAAAAAABABAABAgAAAQkAAAAAQPh8jb7Q3xFNIABgCBBeqiBzAAMAAgAABAACAAAAAQIUAAAAAAABAOgDAAABAgIAAQAAAAEGEAAAAAAAAQBAAAAA+uUY8ej0ga625kvg6L8UF7HwDpRYE7lZdvMJf489E7mSrqfP/k3dX1uu8Kb24o1+g59jeJfE7mZuMH4F3TMlWQPIO7Hfk/6OxkSOy7BKYLzmvLybpaw8qJSse/ZjnAR8doTLbyctXuJSfrfihEZRNiDGwinJ6dcRruzlLB+Pyh6X4hcSnJaGNc+PF3mzeKBECRCCFTWydcKf923Si2Aco4Yj5wFCobbN8MBjqjrSRi7v8An7ju0hxjd3bKSo0sfzWxOkfnkH3tiy6Ygbh6LUJUVSA3VDX/jr2QXvQZ1luPLMKUx/bRPXQn3s9EX8Ie9uBT01DODwZ6zeVh7lHVqFkVr48aqn9n1XJ2TVDdxSo1aCpOA2/9qok9R3DA+MtIfYiLXr2zmJuZGZaxBAdyMKfrXp6gsoVbddxNk7uMbIj0jlHYF4P5dazUeWq9IaLxM8xTfPmazCvQeyVDFkN9bjQub9k0h6mDi4OGXT8ZFlbEwRlu48TWCdgDPFvZkhZn2TsyHv5TBR5ZTAtl9RTSMp1b3Vc5OqRgb6+sQv6QldIZpMgPrA9G91LXSprBUeqRmf/hEB/S/LTSahc1hSAS4RFYhtSKswAHRdclr6b43fUeLkVjZkgnvDEZBBG3qbUAqhP5CnFrkCMI4tJjZ8L3gAni7PDR+08G7I5Jw68cG3YZY6JP2GRG8hdjqOY4PjFgX66kFelpV6hb6Nx6HS8XVSfIdcSUKu91xlm7e52f+mAAMZtWlG84ymf9HDECw/ffbJSOPXX/x8fq6AQ/ZkxFBiFJDSuLuFEv3YNSDHh0LYVIH1HdAEyzoOP5+J1VUOkyTUOaLnFcV6HtRaX5y6Grvz1YtlfGbOmiNq1H42EYYLScyNcJAkGgaC4MoGOV/kOqCNZIVLxogDIZsag/HVaDctJe+M3N6KYnYLcb0sscNOV5aoku2bLeNt1oKOjxs9bIsVOvi1jZjE6DdvE+LEwH+Rz4lEdEBGpV2p+V4yS5MjS33xnmMyY1Zyp5rJzWvJshMwg5VrriHaJmsydFaI726QF2sxfD9vadJoO0QQkV3ELnVGSLGl/Caa/8viI7alezdlZfZtVHbhWn6p4ZRH3vVc4Iq0p3Tz/gGFI1jcOxsL0JxXOZ/kSWEd1wFDZRUy7ULR39S4fjCpj01vGCEr1sVLM1Bs4O8lFc6+uYOwmAOametzI0xndodPRm451n2UlJyraa6oz5NaXqqb9709YPMSyx+N8VQdBk9kNOwb5w3j6rZrMK8eLX3PJJmDdrAFN8kUOaoO7u86Z3HJPAPcS09hohDySc60wKb/VcevtKoMeLRNsyIbN/dX/VlOXG6kkDQOdQWyIrpp1uriYPfSb0XizHwGEd1l+W6YydqUxWr+peQkC8LNGX3SPG2RF7588mIb/p7aQUiBleTGZT0AEs2enaC93/P9wheaza4fNSN/v5mLPbgeumzU48hupslvGhjuKnBUNLEfhJ+tFZXuVdxAIuUHaQw7mDcfC13g8y7NmFEuE7qQl5Kba3Ymi+FYaOVeGOeGvWpb9Joi25SW5ABsgxgQorImjRecvYRW6Qr8Uix0E2qaxfQHg7Dr7IJxhCB3nUogNXSw+TbyUqyl+kuZDKW+N6LsrB/mkUinFbm8i3NY/KvLzqVHvCv1KDtmocHQzRyFFRe0dTGO6yNLP3T9CPksCAADi2Ho+inxz0qyD1Y/g6/raKS2smHHZhN3uatX3DBZNcENLLUkxKA9khtGsaRmDhkT9GvVk6nekZWn11VZbl5ULslBX9UOXl+tSQPMYEmwgFps/MUE1M6IYzzM4gG9Ae8if+QKSmoDGo3qjm/BQChCMPOZ2uCSMVD6KNcJGYAML3az9abvBShst7mwwyJ/hTpY+cVHgbKrkPy/ayjpaXPZ7nuepjpDeS4QJI40RGSqkZPq1c5VLRBMz9Cjb0AYodOajdYdqV3WdxMBySFwAGbPlq251A3yBsiAOWxlyHj21rx2sCexuVs9PLTDIi/8ye/0P6keTsRiq3bgefdrGOvMRvShfNhBt44FRrJRXpRMfnTzGQ9sCbmoG2I7R9OHy+Rbq06fXLDCXPZ/imgJo0oGNqSl7RtE5cGvtRRbX/stRSnR6RQOHYSbdBTTgK6OQ3a4GXzyns8GcZqyPfWK9z2fOc9VQSQp+jUikOK+Dn0206kRfJWuV99HciauZtBu/VkbBf+CmQgpuQNm0nnme+BzOZQ9ggJkud8QzmRLPq0YXZkBzprt41ULbDajuSGSHSy2gH1MtgzXvCEqzxFgBumTcirPJdDQsVxRFBOXJgXflVYNq+TEAAA==", out productConfig))
                    throw new InvalidOperationException(StringTable.mv(33236));
                XBODataSet values;
                // Validate reports every failure as false, including a bad signature, malformed
                // key data or a disabled app ID, and each of these becomes an
                // AuthorizationException here.
                if (!ValidateAuthorization.Validate(productConfig.Schema, productConfig.ID, authorizationInfo.AppID, authorizationInfo.AppName, authorizationInfo.AuthorizationKey, out values))
                    throw new AuthorizationException();
                // Features are stored before the info object, and both assignments happen only
                // after validation succeeded.
                AuthorizedFeatures = values;
                m_authorizationInfo = authorizationInfo;
            }
            catch (Exception ex)
            {
                // m_authorizationInfo is still null at this point because it is assigned only as
                // the last statement of the try block, so the logger is looked up with null.
                Log.Instance<IAuthorizationInfo>(m_authorizationInfo).Error((object)ex.Message, ex);
                // Rethrowing lets the caller see the failure while the cleared state stays in
                // place.
                throw;
            }
        }

        private static IXBODataValue Value(XBODataSet ds, string name) => ds.ValueByName(name);
    }
}
