/*
 * Tax-rates list page; amount is a decimal rate, for example 0.23 in the tests.
 */
namespace Renvitec.Client.Types
{
    public class GetTaxRatesResult : ListResult<GetTaxRatesResult.Item>
    {
        public class Item
        {
            public int id { get; set; }

            public string code { get; set; }

            public string name { get; set; }

            public decimal amount { get; set; }
        }
    }
}
