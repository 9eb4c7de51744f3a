using System.Collections.Generic;

namespace Renvitec.Client.Types
{
    /// <summary>
    /// Names mirror the JSON fields of the shop's list page. The client reads pages and
    /// _embedded.items.
    /// </summary>
    public class ListResult<TItem>
    {
        public int page { get; set; }

        public int limit { get; set; }

        public int pages { get; set; }

        public int total { get; set; }

        public Embedded _embedded { get; set; }

        public class Embedded
        {
            public List<TItem> items { get; set; }
        }
    }
}
