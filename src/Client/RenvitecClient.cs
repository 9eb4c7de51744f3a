/*
 * Wraps a REST shop API behind typed methods. The first request lazily creates the RestClient from
 * the context's service URL and signs in with a password grant, and every later call carries the
 * bearer token as a default header. Read methods go through the generic Request, which builds the
 * request, runs CheckResponseForErrors and deserializes the body with Json.NET; write methods use
 * the overload that discards the body. List methods page through results by bumping a Pagination
 * object's page and re-requesting until the page count the server reports is reached. Failing
 * responses become HttpClientException with the numeric status, which UpdateProductOrVariant
 * inspects to tell not-found apart from other errors.
 */
using Renvitec.Client.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;

namespace Renvitec.Client
{
    public class RenvitecClient : IDisposable
    {
        /// <summary>
        /// Bearer token from the last successful sign-in; it is kept only to build the
        /// Authorization header.
        /// </summary>
        private string token;

        /// <summary>
        /// Backing field for client; it stays null until the first request, so constructing the
        /// class makes no network call.
        /// </summary>
        private RestClient _client;

        /// <summary>
        /// Read when client is first used, so changes to service_url or credentials before the
        /// first request take effect and later ones do not.
        /// </summary>
        public Context context { get; private set; }

        /// <summary>
        /// _client is assigned before Authorize runs, so the getter's own use of client inside
        /// Authorize finds it set and does not recurse. Sign-in happens once per instance, on first
        /// use.
        /// </summary>
        private RestClient client
        {
            get
            {
                if (_client == null)
                {
                    this._client = new RestClient(context.service_url);
                    Authorize();
                }

                return _client;
            }
        }

        public RenvitecClient(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Posts the context's credentials to the token endpoint and installs the returned token as
        /// a default Authorization header, so every later request on this RestClient is
        /// authenticated without adding headers itself. Any status other than 200 throws
        /// AuthenticationException.
        /// </summary>
        private void Authorize()
        {
            var request = new RestRequest(Endpoints.GetAccessToken, Method.POST);
            request.AddJsonBody(new GetAccessTokenRequest(context));

            IRestResponse<GetAccessTokenResult> response = client.Execute<GetAccessTokenResult>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new AuthenticationException(response);
            }

            token = response.Data.access_token;
            client.AddDefaultHeader("Authorization", string.Format("Bearer {0}", token));
        }

        /// <summary>
        /// Collects orders page by page, optionally filtered by state; a limit of zero or less
        /// means no cap. When limit is below the default page size it also becomes the page size,
        /// so the first page may already satisfy it.
        /// </summary>
        public IEnumerable<GetOrdersListResult.Item> GetOrdersList(IEnumerable<string> order_statuses, int limit)
        {
            var items = new List<GetOrdersListResult.Item>();

            var pagination = new Pagination();

            if (limit > 0 && limit < pagination.limit)
            {
                pagination.limit = limit;
            }

            if (order_statuses != null)
            {
                // All requested states go into one filter as a comma-joined list with the in
                // operator, so statuses "new" and "paid" become the value "new,paid".
                pagination.criteria.Add(new Pagination.Filter { filter_name = "state", filter_value = string.Join(",", order_statuses), type = Pagination.Filter.FilterType.@in });
            }

            GetOrdersListResult result = this.Request<GetOrdersListResult>(Endpoints.GetOrdersList + "?" + pagination);

            items.AddRange(result._embedded.items);

            if (result.pages > 1)
            {
                // result.pages is re-read from each new response. The cap is checked only before
                // each extra page, so whole pages are fetched and the overshoot is trimmed below:
                // with a page size of 25 and a limit of 30, pages one and two give 50 items and
                // Take returns the first 30.
                while (pagination.page < result.pages)
                {
                    if (limit > 0 && items.Count >= limit)
                    {
                        break;
                    }

                    pagination.page++;

                    result = this.Request<GetOrdersListResult>(Endpoints.GetOrdersList + "?" + pagination);

                    items.AddRange(result._embedded.items);
                }
            }

            if (limit > 0)
            {
                return items.Take(limit);
            }

            return items;
        }

        public GetOrdersListResult.Item GetOrder(long order_id)
        {
            return this.Request<GetOrdersListResult.Item>(string.Format(Endpoints.GetOrder, order_id));
        }

        /// <summary>
        /// Pages through all products with default pagination and no filter or cap; GetCategories,
        /// GetPaymentMethods and GetTaxRates repeat this same loop against their own endpoints.
        /// </summary>
        public IEnumerable<GetProductsListResult.Item> GetProductsList()
        {
            var items = new List<GetProductsListResult.Item>();

            var pagination = new Pagination();

            GetProductsListResult result = this.Request<GetProductsListResult>(Endpoints.GetProductsList + "?" + pagination);

            items.AddRange(result._embedded.items);

            if (result.pages > 1)
            {
                while (pagination.page < result.pages)
                {
                    pagination.page++;

                    result = this.Request<GetProductsListResult>(Endpoints.GetProductsList + "?" + pagination);

                    items.AddRange(result._embedded.items);
                }
            }
            return items;
        }

        public GetProductResult GetProduct(string code)
        {
            // Codes are escaped as URL data, so a code containing a slash or a space stays a
            // single path segment.
            return this.Request<GetProductResult>(string.Format(Endpoints.GetProduct, Uri.EscapeDataString(code)));
        }

        public GetProductVariantResult GetVariant(string product_code, string variant_code)
        {
            return this.Request<GetProductVariantResult>(string.Format(Endpoints.GetVariant, Uri.EscapeDataString(product_code), Uri.EscapeDataString(variant_code)));
        }

        /// <summary>
        /// Sends a PATCH for variant fields and one for product fields, each only when its object
        /// has entries, and tries both even if the first fails. Both arguments must be non-null
        /// because Any is called on each. Not-found is reported only when both calls were made and
        /// both returned 404; a code that exists only as a product or only as a variant updates
        /// without error.
        /// </summary>
        public void UpdateProductOrVariant(string code, ExpandoObject product_data, ExpandoObject variant_data)
        {
            if (!product_data.Any() && !variant_data.Any())
            {
                return;
            }

            HttpClientException exception_product = null;
            HttpClientException exception_variant = null;

            if (variant_data.Any())
            {
                try
                {
                    Request(string.Format(Endpoints.UpdateVariant, Uri.EscapeDataString(code)), Method.PATCH, variant_data);
                }
                catch (HttpClientException exception)
                {
                    exception_variant = exception;
                }
            }

            if (product_data.Any())
            {
                try
                {
                    Request(string.Format(Endpoints.UpdateProduct, Uri.EscapeDataString(code)), Method.PATCH, product_data);
                }
                catch (HttpClientException exception)
                {
                    exception_product = exception;
                }
            }

            // Null-conditional access makes this false when either call was skipped or succeeded,
            // since a null code never equals 404.
            if (exception_variant?.ResponseCode == (int)HttpStatusCode.NotFound && exception_product?.ResponseCode == (int)HttpStatusCode.NotFound)
            {
                throw new Exception("W sklepie nie istnieje produkt ani wariant o symbolu '" + code + "'");
            }

            // When both calls fail with codes other than 404, only the variant's exception
            // propagates.
            if (exception_variant != null && exception_variant.ResponseCode != (int)HttpStatusCode.NotFound)
            {
                throw exception_variant;
            }

            if (exception_product != null && exception_product.ResponseCode != (int)HttpStatusCode.NotFound)
            {
                throw exception_product;
            }
        }

        /// <summary>
        /// Creates the product, then posts the variant under the given code, and returns the id
        /// from the product response. Each Request throws on an error status, so a failed product
        /// call sends no variant, and a failed variant call does not undo the product and returns
        /// no id.
        /// </summary>
        public int CreateProduct(string code, ExpandoObject product_data, ExpandoObject variant_data)
        {
            GetProductResult productResult = this.Request<GetProductResult>(Endpoints.CreateProduct, Method.POST, product_data);
            Request(string.Format(Endpoints.CreateVariant, Uri.EscapeDataString(code)), Method.POST, variant_data);
            return productResult.id;
        }

        public IEnumerable<GetTaxonsResult.Item> GetCategories()
        {
            var items = new List<GetTaxonsResult.Item>();

            var pagination = new Pagination();

            GetTaxonsResult result = this.Request<GetTaxonsResult>(Endpoints.GetTaxons + "?" + pagination);

            items.AddRange(result._embedded.items);

            if (result.pages > 1)
            {
                while (pagination.page < result.pages)
                {
                    pagination.page++;

                    result = this.Request<GetTaxonsResult>(Endpoints.GetTaxons + "?" + pagination);

                    items.AddRange(result._embedded.items);
                }
            }
            return items;
        }

        public IEnumerable<GetPaymentMethodsResult.Item> GetPaymentMethods()
        {
            var items = new List<GetPaymentMethodsResult.Item>();

            var pagination = new Pagination();

            GetPaymentMethodsResult result = this.Request<GetPaymentMethodsResult>(Endpoints.GetPaymentMethods + "?" + pagination);

            items.AddRange(result._embedded.items);

            if (result.pages > 1)
            {
                while (pagination.page < result.pages)
                {
                    pagination.page++;

                    result = this.Request<GetPaymentMethodsResult>(Endpoints.GetPaymentMethods + "?" + pagination);

                    items.AddRange(result._embedded.items);
                }
            }
            return items;
        }

        public IEnumerable<GetTaxRatesResult.Item> GetTaxRates()
        {
            var items = new List<GetTaxRatesResult.Item>();

            var pagination = new Pagination();

            GetTaxRatesResult result = this.Request<GetTaxRatesResult>(Endpoints.GetTaxRates + "?" + pagination);

            items.AddRange(result._embedded.items);

            if (result.pages > 1)
            {
                while (pagination.page < result.pages)
                {
                    pagination.page++;

                    result = this.Request<GetTaxRatesResult>(Endpoints.GetTaxRates + "?" + pagination);

                    items.AddRange(result._embedded.items);
                }
            }
            return items;
        }

        private void CheckResponseForErrors(IRestResponse response)
        {
            // Statuses below 200 or from 400 up are errors; 3xx responses pass as success, and a
            // status of 0 from a request that got no response fails here.
            if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 400)
            {
                List<string> all_errors = new List<string>();

                JToken jObject = null;
                // A body that is not JSON is ignored here, leaving jObject null so the raw-content
                // message below is used.
                try
                {
                    jObject = JToken.Parse(response.Content);
                }
                catch (JsonException)
                {
                }

                if (jObject != null)
                {
                    WalkNode(jObject, (JObject node) =>
                    {
                        JToken errors = node["errors"];
                        // Only errors arrays with exactly one entry are collected, each tagged
                        // with its JSON path; a body like {"children":{"code":{"errors":["x"]}}}
                        // yields "x (children.code.errors)". Arrays with several entries are
                        // skipped.
                        if (errors != null && errors.Type == JTokenType.Array && errors.Children().Count() == 1)
                        {
                            all_errors.Add(errors[0].ToString() + " (" + errors.Path + ")");
                        }
                    });
                }

                // Found messages are listed one per line; otherwise the whole raw body goes into
                // the message. Both forms carry the numeric status for callers.
                if (all_errors.Any())
                {
                    throw new HttpClientException(
                        $"Błąd sklepu ({response.StatusCode} ({(int)response.StatusCode})):\r\n - " + string.Join($"\r\n - ", all_errors)
                        , (int)response.StatusCode);
                }
                else
                {
                    throw new HttpClientException($"Błąd warstwy HTTP ({response.StatusCode} ({(int)response.StatusCode})): {response.Content}", (int)response.StatusCode);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that calls action on every JSON object, each parent before its
        /// descendants, and descends through arrays; values that are neither objects nor arrays are
        /// not visited.
        /// </summary>
        private static void WalkNode(JToken node, Action<JObject> action)
        {
            if (node.Type == JTokenType.Object)
            {
                action((JObject)node);

                foreach (JProperty child in node.Children<JProperty>())
                {
                    WalkNode(child.Value, action);
                }
            }
            else if (node.Type == JTokenType.Array)
            {
                foreach (JToken child in node.Children())
                {
                    WalkNode(child, action);
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Sends one request, with data as a JSON body when given, raises HttpClientException for
        /// error statuses, then deserializes the body into T. A deserialization failure is wrapped
        /// in a plain Exception with the original as its inner exception, so callers catching
        /// HttpClientException do not see it.
        /// </summary>
        private T Request<T>(string endpoint, Method method = Method.GET, object data = null)
        {
            var request = new RestRequest(endpoint, method);

            if (data != null)
            {
                request.AddJsonBody(data);
            }

            IRestResponse reply = client.Execute(request);

            CheckResponseForErrors(reply);

            try
            {
                return JsonConvert.DeserializeObject<T>(reply.Content);
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd deserializacji odpowiedzi serwera: {ex.Message}", ex);
            }
        }

        private void Request(string endpoint, Method method = Method.GET, object data = null)
        {
            var request = new RestRequest(endpoint, method);

            if (data != null)
            {
                request.AddJsonBody(data);
            }

            IRestResponse reply = client.Execute(request);

            CheckResponseForErrors(reply);
        }

        /// <summary>
        /// Keeps the HTTP status as a number beside the message so callers can branch on it, as
        /// UpdateProductOrVariant does for 404.
        /// </summary>
        public class HttpClientException : Exception
        {
            public int ResponseCode { get; private set; }

            public HttpClientException(string error, int response_code) : base(error)
            {
                this.ResponseCode = response_code;
            }

            public HttpClientException(string error, int response_code, Exception inner) : base(error, inner)
            {
                this.ResponseCode = response_code;
            }
        }

        /// <summary>
        /// Paths relative to service_url, which Context ends with a slash when set; the {0} and {1}
        /// placeholders take URL-escaped codes. UpdateVariant uses the top-level variants path with
        /// the code alone, while GetVariant nests the variant under its product.
        /// </summary>
        private static class Endpoints
        {
            internal const string CreateProduct = "v1/products/";
            internal const string CreateVariant = "v1/products/{0}/variants/";
            internal const string GetAccessToken = "oauth/v2/token";
            internal const string GetOrdersList = "v1/orders/";
            internal const string GetOrder = "v1/orders/{0}";
            internal const string GetProductsList = "v1/products/";
            internal const string GetProduct = "v1/products/{0}";
            internal const string GetTaxons = "v1/taxons/";
            internal const string GetTaxRates = "v1/tax-rates/";
            internal const string GetVariant = "v1/products/{0}/variants/{1}";
            internal const string GetPaymentMethods = "v1/payment-methods/";
            internal const string UpdateProduct = "v1/products/{0}";
            internal const string UpdateVariant = "v1/variants/{0}";
        }
    }
}
