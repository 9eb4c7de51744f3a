/*
 * A Pagination subtype that adds no members of its own.
 */
namespace Renvitec.Client.Types
{
    public class GetOrdersListRequest : Pagination
    {
        public GetOrdersListRequest()
        {
        }
    }
}
