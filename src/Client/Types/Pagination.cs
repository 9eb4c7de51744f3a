/*
 * Renders a Pagination as the query string of a list request: page and limit come first, then a
 * type and a value parameter for each filter. With the defaults and one filter on state holding
 * "new,fulfilled", it gives
 * page=1&limit=50&criteria[state][type]=in&criteria[state][value]=new%2cfulfilled.
 */
using System.Collections.Generic;
using System.Web;

namespace Renvitec.Client.Types
{
    /// <summary>
    /// Rendered by ToString into the query string of a list request. Names mirror the shop's query
    /// fields.
    /// </summary>
    public class Pagination
    {
        public int page { get; set; } = 1;

        public int limit { get; set; } = 50;

        public List<Filter> criteria { get; set; } = new List<Filter>();

        public override string ToString()
        {
            string query = $"page={page}&limit={limit}";

            foreach (Filter filter in criteria)
            {
                // Only the value is URL-encoded; the field name goes in as it is, and the type
                // prints as its enum name, in.
                query += $"&criteria[{filter.filter_name}][type]={filter.type}&criteria[{filter.filter_name}][value]={HttpUtility.UrlEncode(filter.filter_value)}";
            }

            return query;
        }

        public class Filter
        {
            public string filter_name { get; set; }

            public string filter_value { get; set; }

            public FilterType type { get; set; }

            public enum FilterType
            {
                @in
            }
        }
    }
}
