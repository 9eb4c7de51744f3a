/*
 * Main creates one RenvitecClient from the host settings, lets Run map the command word to a
 * single client call, and disposes the client before returning. Any exception, from a missing
 * argument to a client error, is caught in Main and reported as its message with exit code 1.
 */
using Newtonsoft.Json;
using Renvitec;
using Renvitec.Client;
using RTNET_Broker;
using System;
using System.Dynamic;

namespace Example
{
    /// <summary>
    /// Does the host's part: builds the Context from the host's settings, runs the job that the
    /// first argument names and prints its result as indented JSON.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                using (var client = new RenvitecClient(new Context(StorePlatform.Renvitec, true)))
                {
                    object result = Run(client, args);
                    // Run returns null for update, so that command prints nothing but still exits
                    // with 0.
                    if (result != null)
                    {
                        Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                    }
                }

                return 0;
            }
            catch (Exception e)
            {
                // A missing argument (IndexOutOfRangeException), an unparsable number
                // (FormatException) and the usage text all end here.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        private static object Run(RenvitecClient client, string[] args)
        {
            switch (args.Length > 0 ? args[0] : null)
            {
                case "orders":
                    // A state list of "-" or none passes null, and a missing limit passes 0; the
                    // tests expect both to mean no restriction. For example, "orders new,fulfilled
                    // 60" passes {"new", "fulfilled"} and 60.
                    string states = args.Length > 1 ? args[1] : "-";
                    return client.GetOrdersList(states == "-" ? null : states.Split(','), args.Length > 2 ? int.Parse(args[2]) : 0);
                case "order":
                    return client.GetOrder(long.Parse(args[1]));
                case "products":
                    return client.GetProductsList();
                case "product":
                    return client.GetProduct(args[1]);
                case "variant":
                    return client.GetVariant(args[1], args[2]);
                case "update":
                    client.UpdateProductOrVariant(args[1], Body(args[2]), Body(args[3]));
                    return null;
                case "create":
                    return client.CreateProduct(args[1], Body(args[2]), Body(args[3]));
                case "categories":
                    return client.GetCategories();
                case "payment-methods":
                    return client.GetPaymentMethods();
                case "tax-rates":
                    return client.GetTaxRates();
            }

            // Reached when there is no command or an unknown one.
            throw new ArgumentException("Usage: orders [STATES|-] [LIMIT] | order ID | products | product CODE | variant PRODUCT VARIANT | update CODE PRODUCT_JSON VARIANT_JSON | create CODE PRODUCT_JSON VARIANT_JSON | categories | payment-methods | tax-rates");
        }

        /// <summary>
        /// Parses a JSON argument such as {"onHand": 5} into an ExpandoObject whose members are its
        /// fields.
        /// </summary>
        private static ExpandoObject Body(string json)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(json);
        }
    }
}
