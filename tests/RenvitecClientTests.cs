/*
 * Runs RenvitecClient over HTTP against in-process ShopServer instances. xUnit makes a new
 * instance for each test, so data is parsed afresh; Open starts a server on that same JObject, so
 * whatever a test puts into data before Open is what gets served. The opened servers are closed in
 * Dispose after each test.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renvitec.Client;
using RTNET_Broker;
using Shop;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Renvitec.Tests
{
    /// <summary>
    /// Each test runs the client against its own ShopServer, started on a free port with the data
    /// of shop.json or with data the test makes.
    /// </summary>
    public class RenvitecClientTests : IDisposable
    {
        private readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shop.json")));

        private readonly List<ShopServer> shops = new List<ShopServer>();

        private RenvitecClient Open(string password = null)
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped again so that
            // ShopServer can listen on that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            shops.Add(new ShopServer(data, $"http://127.0.0.1:{port}/api/"));

            // Only the password can be overridden, so a test can fail sign-in with otherwise valid
            // credentials.
            return new RenvitecClient(new Context(StorePlatform.Renvitec)
            {
                service_url = $"http://127.0.0.1:{port}/api",
                username = (string)data["username"],
                password = password ?? (string)data["password"],
                client_id = (string)data["client_id"],
                client_secret = (string)data["client_secret"],
            });
        }

        private static ExpandoObject Body(string json)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(json);
        }

        public void Dispose()
        {
            shops.ForEach(shop => shop.Dispose());
        }

        [Fact]
        public void SignInWithAWrongPasswordIsRefused()
        {
            // The server answers a wrong password with 400 invalid_grant; the test expects
            // AuthenticationException from the first call that needs a token.
            Assert.Throws<Client.Types.AuthenticationException>(() => Open("wrong").GetCategories());
        }

        [Fact]
        public void GetOrdersListFiltersByStatesAndLimitsOverSeveralPages()
        {
            string[] states = { "new", "fulfilled", "cancelled" };
            // States follow id % 3: id 1 is fulfilled, 2 is cancelled and 3 is new, so each state
            // has 40 of the 120 orders.
            data["orders"] = new JArray(Enumerable.Range(1, 120).Select(id => new JObject { ["id"] = id, ["number"] = id.ToString("D6"), ["state"] = states[id % 3], ["items"] = new JArray() }));
            RenvitecClient client = Open();

            // A limit of 0 is expected to return all 120 orders in id order, which spans several
            // pages at any page size under 120.
            var all = client.GetOrdersList(null, 0).ToList();
            var open = client.GetOrdersList(new[] { "new", "fulfilled" }, 0).ToList();
            var limited = client.GetOrdersList(new[] { "new", "fulfilled" }, 60).ToList();

            Assert.Equal(Enumerable.Range(1, 120), all.Select(order => (int)order.id));
            Assert.Equal(80, open.Select(order => order.id).Distinct().Count());
            Assert.All(open, order => Assert.NotEqual("cancelled", order.state));
            // A limit of 60 must yield exactly the first 60 orders of the unlimited filtered list,
            // in the same order.
            Assert.Equal(open.Take(60).Select(order => order.id), limited.Select(order => order.id));
        }

        [Fact]
        public void GetOrderReadsOneOrderAndReportsAnUnknownOne()
        {
            RenvitecClient client = Open();

            var order = client.GetOrder(2);

            Assert.Equal(new object[] { "000002", "fulfilled", "PLN", 17900 }, new object[] { order.number, order.state, order.currencyCode, order.total });
            Assert.Equal(new[] { "TSHIRT-M", "MUG BLACK" }, order.items.Select(line => line.variant.code));
            // An unknown id gets the server's 404 Not Found, which the client is expected to raise
            // as an HttpClientException with ResponseCode 404.
            Assert.Equal(404, Assert.Throws<RenvitecClient.HttpClientException>(() => client.GetOrder(99)).ResponseCode);
        }

        [Fact]
        public void GetProductsListReadsEveryPage()
        {
            data["products"] = new JArray(Enumerable.Range(1, 75).Select(id => new JObject { ["id"] = id, ["code"] = "P" + id, ["variants"] = new JArray() }));

            Assert.Equal(Enumerable.Range(1, 75), Open().GetProductsList().Select(product => product.id));
        }

        [Fact]
        public void GetProductAndGetVariantFindCodesWithASpace()
        {
            RenvitecClient client = Open();

            // The server decodes path segments without turning + into a space, so these codes are
            // found only if the client escapes the space as %20.
            Assert.Equal("Kubek klasyczny", client.GetProduct("MUG CLASSIC").name);
            Assert.Equal(12, client.GetVariant("MUG CLASSIC", "MUG WHITE").onHand);
        }

        [Fact]
        public void UpdateProductOrVariantChangesWhicheverExists()
        {
            RenvitecClient client = Open();

            // MUG WHITE is read back as a variant and TSHIRT as a product; each call is expected
            // to patch whichever exists, the first one with an empty product body.
            client.UpdateProductOrVariant("MUG WHITE", Body("{}"), Body("{\"onHand\": 5}"));
            client.UpdateProductOrVariant("TSHIRT", Body("{\"name\": \"Koszulka nowa\"}"), Body("{\"onHand\": 1}"));

            Assert.Equal(5, client.GetVariant("MUG CLASSIC", "MUG WHITE").onHand);
            Assert.Equal("Koszulka nowa", client.GetProduct("TSHIRT").name);
        }

        [Fact]
        public void UpdateProductOrVariantReportsAMissingCodeAndTheShopsErrors()
        {
            RenvitecClient client = Open();

            // Assert.Throws<Exception> accepts only that exact type, not a subclass such as
            // HttpClientException.
            Exception missing = Assert.Throws<Exception>(() => client.UpdateProductOrVariant("NONE", Body("{\"name\": \"x\"}"), Body("{\"onHand\": 1}")));
            // The empty code is not null, so the server's CheckCode tests it even on PATCH and
            // answers 400 with the blank error.
            var invalid = Assert.Throws<RenvitecClient.HttpClientException>(() => client.UpdateProductOrVariant("TSHIRT", Body("{\"code\": \"\"}"), Body("{}")));

            Assert.Contains("nie istnieje", missing.Message);
            Assert.Equal(400, invalid.ResponseCode);
            Assert.Contains("This value should not be blank. (errors.children.code.errors)", invalid.Message);
        }

        [Fact]
        public void UpdateProductOrVariantWithNothingToChangeSendsNoRequest()
        {
            // No ShopServer is opened and no credentials are set, so this test, which has no
            // assertion, passes only if two empty bodies make the call return without any request.
            var client = new RenvitecClient(new Context(StorePlatform.Renvitec) { service_url = "http://127.0.0.1:9/api" });

            client.UpdateProductOrVariant("TSHIRT", Body("{}"), Body("{}"));
        }

        [Fact]
        public void CreateProductAddsTheProductWithItsVariant()
        {
            RenvitecClient client = Open();

            int id = client.CreateProduct("CAP", Body("{\"code\": \"CAP\", \"name\": \"Czapka\"}"), Body("{\"code\": \"CAP RED\", \"name\": \"Czapka czerwona\", \"onHand\": 4}"));
            // The product body has no code and the server requires one on POST, so it answers the
            // blank error with 400.
            var invalid = Assert.Throws<RenvitecClient.HttpClientException>(() => client.CreateProduct("CAP", Body("{\"name\": \"Czapka\"}"), Body("{}")));

            Assert.Equal(id, client.GetProduct("CAP").id);
            Assert.Equal(4, client.GetVariant("CAP", "CAP RED").onHand);
            Assert.Contains("This value should not be blank. (errors.children.code.errors)", invalid.Message);
        }

        [Fact]
        public void DictionariesAreListed()
        {
            RenvitecClient client = Open();

            Assert.Equal(new[] { "MUGS", "CLOTHES" }, client.GetCategories().Select(taxon => taxon.code));
            Assert.Equal(new[] { "BANK_TRANSFER", "CASH_ON_DELIVERY" }, client.GetPaymentMethods().Select(method => method.code));
            Assert.Equal(new[] { 0.23m, 0.08m }, client.GetTaxRates().Select(rate => rate.amount));

            foreach (string list in new[] { "taxons", "payment-methods", "tax-rates" })
            {
                // Sixty entries per list need more than one page unless the client asks for 60 or
                // more per page; each list must return ids 1 to 60 in order.
                data[list] = new JArray(Enumerable.Range(1, 60).Select(id => new JObject { ["id"] = id, ["code"] = "C" + id }));
            }
            client = Open();

            Assert.Equal(Enumerable.Range(1, 60), client.GetCategories().Select(taxon => taxon.id));
            Assert.Equal(Enumerable.Range(1, 60), client.GetPaymentMethods().Select(method => method.id));
            Assert.Equal(Enumerable.Range(1, 60), client.GetTaxRates().Select(rate => rate.id));
        }
    }
}
