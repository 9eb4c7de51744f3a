// Replaces the shop's REST API, which can't be had here: a small server that keeps the shop's data
// in memory as JSON objects and computes each answer from that data and the request.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Shop
{
    public class ShopServer : IDisposable
    {
        private readonly JObject data;

        private readonly string basePath;

        private readonly HttpListener listener = new HttpListener();

        private readonly HashSet<string> tokens = new HashSet<string>();

        /// <summary>
        /// Listens on prefix (such as http://127.0.0.1:5080/api/) and answers one request at a time.
        /// </summary>
        public ShopServer(JObject data, string prefix)
        {
            this.data = data;
            basePath = new Uri(prefix).AbsolutePath;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status = 200;
                JToken answer;
                try
                {
                    answer = Answer(context.Request, ref status);
                }
                catch (Refusal refusal)
                {
                    status = refusal.status;
                    answer = refusal.body;
                }
                catch (Exception e)
                {
                    status = 400;
                    answer = Message(400, e.Message);
                }

                context.Response.StatusCode = status;
                if (answer != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        private JToken Answer(HttpListenerRequest request, ref int status)
        {
            string route = request.RawUrl.Split('?')[0].Substring(basePath.Length).TrimEnd('/');
            // Each segment is percent-decoded as a path is: "+" stays a plus sign.
            string[] path = route.Split('/').Select(Uri.UnescapeDataString).ToArray();
            string text = new StreamReader(request.InputStream).ReadToEnd();
            JObject body = text.Length > 0 ? JObject.Parse(text) : new JObject();

            if (request.HttpMethod == "POST" && route == "oauth/v2/token")
            {
                if ((string)body["grant_type"] != "password" || new[] { "client_id", "client_secret", "username", "password" }.Any(key => (string)body[key] != (string)data[key]))
                {
                    throw new Refusal(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Invalid client or user credentials." });
                }

                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return new JObject { ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "bearer", ["scope"] = JValue.CreateNull(), ["refresh_token"] = Guid.NewGuid().ToString("N") };
            }

            if (path[0] != "v1")
            {
                throw NotFound();
            }

            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
            {
                throw new Refusal(401, new JObject { ["error"] = "access_denied", ["error_description"] = "OAuth2 authentication required" });
            }

            JArray products = (JArray)data["products"];
            IEnumerable<JToken> variants = products.SelectMany(product => product["variants"]);

            // Codes and ids stand at the odd places of the path after v1, e.g. "products/*/variants".
            switch (request.HttpMethod + " " + string.Join("/", path.Skip(1).Select((segment, i) => i % 2 == 1 ? "*" : segment)))
            {
                case "GET orders":
                case "GET products":
                case "GET taxons":
                case "GET payment-methods":
                case "GET tax-rates":
                    return List((JArray)data[path[1]], request.QueryString);
                case "GET orders/*":
                    return Find(data["orders"], "id", path[2]);
                case "GET products/*":
                    return Find(products, "code", path[2]);
                case "GET products/*/variants/*":
                    return Find(Find(products, "code", path[2])["variants"], "code", path[4]);
                case "POST products":
                    CheckCode(body, products, true);
                    body["id"] = NextId(products);
                    body["variants"] = new JArray();
                    products.Add(body);
                    status = 201;
                    return body;
                case "POST products/*/variants":
                    JObject parent = Find(products, "code", path[2]);
                    CheckCode(body, variants, true);
                    body["id"] = NextId(variants);
                    ((JArray)parent["variants"]).Add(body);
                    status = 201;
                    return body;
                case "PATCH products/*":
                    Update(Find(products, "code", path[2]), body, products);
                    status = 204;
                    return null;
                case "PATCH variants/*":
                    Update(Find(variants, "code", path[2]), body, variants);
                    status = 204;
                    return null;
            }

            throw NotFound();
        }

        /// <summary>
        /// criteria[FIELD][type]=in with criteria[FIELD][value]=a,b keeps the items whose FIELD is
        /// one of the values. A page past the last is answered with the last page.
        /// </summary>
        private static JObject List(JArray items, NameValueCollection query)
        {
            int page = int.Parse(query["page"] ?? "1");
            int limit = int.Parse(query["limit"] ?? "10");
            if (limit < 1)
            {
                throw new Refusal(400, Message(400, "The limit must be at least 1."));
            }

            IEnumerable<JToken> kept = items;
            foreach (string key in query.AllKeys)
            {
                Match criterion = Regex.Match(key ?? "", @"^criteria\[(.+)\]\[type\]$");
                if (criterion.Success && query[key] == "in")
                {
                    string field = criterion.Groups[1].Value;
                    string[] values = (query["criteria[" + field + "][value]"] ?? "").Split(',');
                    kept = kept.Where(item => values.Contains((string)item[field]));
                }
            }

            List<JToken> found = kept.ToList();
            int pages = Math.Max(1, (found.Count + limit - 1) / limit);
            page = Math.Min(page, pages);
            return new JObject { ["page"] = page, ["limit"] = limit, ["pages"] = pages, ["total"] = found.Count, ["_embedded"] = new JObject { ["items"] = new JArray(found.Skip((page - 1) * limit).Take(limit)) } };
        }

        private static JObject Find(IEnumerable<JToken> items, string field, string value)
        {
            return items.Cast<JObject>().FirstOrDefault(item => (string)item[field] == value) ?? throw NotFound();
        }

        private static int NextId(IEnumerable<JToken> items)
        {
            return items.Select(item => (int)item["id"]).DefaultIfEmpty().Max() + 1;
        }

        private static void Update(JObject item, JObject body, IEnumerable<JToken> items)
        {
            CheckCode(body, items.Where(other => other != item), false);
            foreach (JProperty field in body.Properties())
            {
                item[field.Name] = field.Value;
            }
        }

        /// <summary>
        /// A code must be given on creation, be non-empty and not be used by another item. An error
        /// is answered in the shop's form-error shape, under the field.
        /// </summary>
        private static void CheckCode(JObject body, IEnumerable<JToken> others, bool required)
        {
            string code = (string)body["code"];
            if (code == null && !required)
            {
                return;
            }

            string error = string.IsNullOrEmpty(code) ? "This value should not be blank." : others.Any(other => (string)other["code"] == code) ? "This code is already used." : null;
            if (error != null)
            {
                throw new Refusal(400, JObject.FromObject(new { code = 400, message = "Validation Failed", errors = new { children = new { code = new { errors = new[] { error } } } } }));
            }
        }

        private static JObject Message(int code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = message };
        }

        private static Refusal NotFound()
        {
            return new Refusal(404, Message(404, "Not Found"));
        }

        public void Dispose()
        {
            listener.Close();
        }

        private class Refusal : Exception
        {
            public readonly int status;

            public readonly JToken body;

            public Refusal(int status, JToken body)
            {
                this.status = status;
                this.body = body;
            }
        }
    }
}
