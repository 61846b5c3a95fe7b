/*
 * Maps the token response's snake_case JSON fields onto properties, reading ExpiresIn as an
 * integer.
 */
using Newtonsoft.Json;

namespace Evvovik.Security
{
    public class AuthTokenData
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
