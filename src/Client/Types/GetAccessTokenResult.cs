/*
 * Deserialized token endpoint reply; Authorize reads only access_token from it.
 */
namespace Renvitec.Client.Types
{
    public class GetAccessTokenResult
    {
        public string access_token { get; set; }

        public int expires_in { get; set; }

        public string token_type { get; set; }

        public string scope { get; set; }

        public string refresh_token { get; set; }
    }
}
