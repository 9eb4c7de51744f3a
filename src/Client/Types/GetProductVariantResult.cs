namespace Renvitec.Client.Types
{
    /// <summary>
    /// Names mirror the variant's JSON fields.
    /// </summary>
    public class GetProductVariantResult
    {
        public int id { get; set; }

        public string code { get; set; }

        public string name { get; set; }

        public int onHand { get; set; }
    }
}
