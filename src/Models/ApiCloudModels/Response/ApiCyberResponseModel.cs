using System.Net;
using Newtonsoft.Json;

namespace SelraNor.Models.ApiCloudModels.Response
{
    /// <summary>
    /// The cloud's reply to a shop registration. StatusCode is not in the body; CloudApiService
    /// copies it from the HTTP response, and it stays 0 when the call failed.
    /// </summary>
    public class ApiCyberResponseModel
    {
        [JsonIgnore]
        public HttpStatusCode StatusCode { get; set; }
        [JsonProperty("cyber")]
        public ApiCyberModel Cyber { get; set; }
    }

    /// <summary>
    /// The shop as the cloud stored it.
    /// </summary>
    public class ApiCyberModel
    {
        [JsonProperty("client_count")]
        public int ClientCount { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("ward")]
        public string Ward { get; set; }
        [JsonProperty("province")]
        public string Province { get; set; }
    }
}
