/*
 * Reads a user from JSON, where JsonProperty maps keys onto properties with other names, such as
 * identity_card onto IdentityNumber.
 */
using Newtonsoft.Json;

namespace SelraNor.Models.ApiModels.Response
{
    public class UserResponse
    {
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("name")]
        public string Name { set; get; }

        [JsonProperty("email")]
        public string Email { set; get; }

        [JsonProperty("phone")]
        public string Phone { set; get; }

        [JsonProperty("identity_card")]
        public string IdentityNumber { set; get; }
    }
}
