/*
 * Products list page whose items have a single product's fields.
 */
namespace Renvitec.Client.Types
{
    public class GetProductsListResult : ListResult<GetProductsListResult.Item>
    {
        public class Item : GetProductResult
        {
        }
    }
}
