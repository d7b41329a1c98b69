using Newtonsoft.Json;

namespace SelraNor.Models.ApiCloudModels.Request
{
    /// <summary>
    /// The shop ("cyber") registered with the cloud after its owner.
    /// </summary>
    public class ApiCyberRequestModel
    {
        [JsonProperty("cyber_name")]
        public string CyberName { get; set; }
        [JsonProperty("client_count")]
        public int ClientCount { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("province")]
        public string Province { get; set; }
        [JsonProperty("ward")]
        public string Ward { get; set; }
    }
}
