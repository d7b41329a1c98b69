using Newtonsoft.Json;

namespace SelraNor.Models.ApiCloudModels.Response
{
    /// <summary>
    /// The cloud's reply to a registration: the bearer token for the next calls and the new user.
    /// User is the cloud's user shape (lower-case id), written in full because SelraNor.Models has
    /// another UserResponse that would win over a using.
    /// </summary>
    public class ApiUserResponseModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("user")]
        public SelraNor.Models.ApiModels.Response.UserResponse User { get; set; }
    }
}
