using System;
using System.Reflection;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Data.XBO;
using Xunit;
using V1 = Brimeto.PacificBay.Authorization.v1;
using V2 = Brimeto.PacificBay.Authorization.v2;

namespace Brimeto.Tests
{
    /// <summary>
    /// The manager's state is process-wide: tests that change it share this collection.
    /// </summary>
    [Collection("AuthorizationManager")]
    public class AuthorizationTests
    {
        private static readonly string Key = Convert.ToBase64String(new byte[512]);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void V1ValidateRefusesKey(bool withAppID)
        {
            var config = new V1.ProductConfig { ProductName = "product", ProductID = Guid.NewGuid() };

            Assert.False(V1.ValidateAuthorization.Validate(config, withAppID ? Guid.NewGuid() : Guid.Empty, "app", Key, out var info));
            Assert.Null(info);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void V2ValidateRefusesKey(bool withAppID)
        {
            Assert.False(V2.ValidateAuthorization.Validate(new XBOSchema(), Guid.NewGuid(), withAppID ? Guid.NewGuid() : Guid.Empty, "app", Key, out var values));
            Assert.Null(values);
        }

        [Fact]
        public void SetAuthorizationInfoThrowsAndLeavesManagerUnauthorized()
        {
            // Setup: an earlier authorization, which a failed attempt must not leave in place.
            typeof(V2.AuthorizationManager).GetField("m_authorizationInfo", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new AuthorizationInfo(Guid.NewGuid(), "earlier", Key));
            Assert.True(V2.AuthorizationManager.IsAuthorized);

            Assert.ThrowsAny<Exception>(() => V2.AuthorizationManager.SetAuthorizationInfo(new AuthorizationInfo(Guid.NewGuid(), "app", Key)));
            Assert.False(V2.AuthorizationManager.IsAuthorized);
            Assert.Null(V2.AuthorizationManager.AuthorizedFeatures);
        }
    }
}
