/*
 * Maps the JSON "success" flag onto the bool Message property, and "data" onto a list of
 * AppBlockModel entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using static SelraNor.Services.Impl.CloudApiService;

namespace SelraNor.Models.ApiModels.Response.CloudApi
{
    public class ApiFetchAppBlockResponse
    {
        [JsonProperty("success")]
        public bool Message { set; get; }
        [JsonProperty("data")]
        public IList<AppBlockModel> Data { set; get; }
    }
}
