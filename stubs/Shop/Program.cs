// Replaces the shop's REST API, which can't be had here: starts ShopServer on the data of shop.json.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading;

namespace Shop
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shop.json")));
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api/";

            using (new ShopServer(data, prefix))
            {
                Console.WriteLine("Shop API listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
