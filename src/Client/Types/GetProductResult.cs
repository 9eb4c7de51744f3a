namespace Renvitec.Client.Types
{
    /// <summary>
    /// Names mirror the product's JSON fields.
    /// </summary>
    public class GetProductResult
    {
        public int id { get; set; }

        public string code { get; set; }

        public string name { get; set; }
    }
}
