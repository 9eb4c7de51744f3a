/*
 * Expects a Context built from host settings to take its credentials from the Renvitec_* values,
 * which the settings stub reads from environment variables, to cut the doubled trailing slash of
 * the service URL to one, and to reject another platform value. The variables set here stay set
 * for the rest of the process.
 */
using RTNET_Broker;
using System;
using Xunit;

namespace Renvitec.Tests
{
    public class ContextTests
    {
        [Fact]
        public void FromSettingsReadsTheHostSettingsAndRefusesOtherPlatforms()
        {
            Environment.SetEnvironmentVariable("Renvitec_ServiceUrl", "http://shop.test/api//");
            Environment.SetEnvironmentVariable("Renvitec_Username", "user");
            Environment.SetEnvironmentVariable("Renvitec_Password", "secret");
            Environment.SetEnvironmentVariable("Renvitec_ClientID", "id");
            Environment.SetEnvironmentVariable("Renvitec_ClientSecret", "client-secret");

            var context = new Context(StorePlatform.Renvitec, true);

            Assert.Equal("http://shop.test/api/", context.service_url);
            Assert.Equal(new[] { "user", "secret", "id", "client-secret" }, new[] { context.username, context.password, context.client_id, context.client_secret });
            Assert.Throws<ArgumentException>(() => new Context((StorePlatform)1, true));
        }
    }
}
