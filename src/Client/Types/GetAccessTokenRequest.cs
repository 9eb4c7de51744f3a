/*
 * Request body for the token endpoint: the constructor copies the four credentials from a Context
 * and fixes the grant type to the OAuth 2.0 password grant; property names become the JSON field
 * names.
 */
namespace Renvitec.Client.Types
{
    public class GetAccessTokenRequest
    {
        public string client_id { get; set; }

        public string client_secret { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        public string grant_type { get; set; }

        public GetAccessTokenRequest(Context context)
        {
            client_id = context.client_id;
            client_secret = context.client_secret;
            username = context.username;
            password = context.password;
            grant_type = "password";
        }
    }
}
