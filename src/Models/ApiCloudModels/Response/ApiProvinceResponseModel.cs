using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelraNor.Models.ApiCloudModels.Response
{
    /// <summary>
    /// A province from provinces.open-api.vn. Code selects its wards; Wards is filled only when
    /// the province is fetched with depth=2.
    /// </summary>
    public class ApiProvinceResponseModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("wards")]
        public IList<ApiWardResponseModel> Wards { get; set; }
    }
}
