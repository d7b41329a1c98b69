using Newtonsoft.Json;

namespace SelraNor.Models.ApiCloudModels.Response
{
    /// <summary>
    /// A ward of a province; the registration form shows and stores its Name.
    /// </summary>
    public class ApiWardResponseModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
