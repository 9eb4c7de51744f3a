/*
 * Taxons list page; the tests read it through the client's GetCategories.
 */
namespace Renvitec.Client.Types
{
    public class GetTaxonsResult : ListResult<GetTaxonsResult.Item>
    {
        public class Item
        {
            public int id { get; set; }

            public string code { get; set; }

            public string name { get; set; }
        }
    }
}
