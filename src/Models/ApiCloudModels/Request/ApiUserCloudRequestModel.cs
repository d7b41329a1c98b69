using Newtonsoft.Json;

namespace SelraNor.Models.ApiCloudModels.Request
{
    /// <summary>
    /// The owner's registration with the cloud. The cloud's fields are snake_case, as in its
    /// replies (identity_card, cyber_name). Password is the text as typed.
    /// </summary>
    public class ApiUserCloudRequestModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("identity_card")]
        public string IdentityCard { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
