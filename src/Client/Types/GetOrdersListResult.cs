/*
 * Typed page of the orders list over ListResult: each Item is an order with its lines, and each
 * line carries its quantity, prices and a Variant reduced to its code. The tests read an order
 * total of 17900 and line codes such as TSHIRT-M through this shape.
 */
using System.Collections.Generic;

namespace Renvitec.Client.Types
{
    /// <summary>
    /// Names mirror the order's JSON fields. Amounts are in the currency's smallest unit.
    /// </summary>
    public class GetOrdersListResult : ListResult<GetOrdersListResult.Item>
    {
        public class Item
        {
            public long id { get; set; }

            public string number { get; set; }

            public string state { get; set; }

            public string currencyCode { get; set; }

            public int total { get; set; }

            public List<OrderItem> items { get; set; }
        }

        public class OrderItem
        {
            public int quantity { get; set; }

            public int unitPrice { get; set; }

            public int total { get; set; }

            public Variant variant { get; set; }
        }

        public class Variant
        {
            public string code { get; set; }
        }
    }
}
