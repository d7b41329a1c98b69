/*
 * Client for the billing cloud REST API and a public province and ward lookup, all sent through
 * one HttpClient built in the constructor. Every call writes or reads JSON with Newtonsoft.
 * Registration and cyber creation throw when the connection fails. The block-list and province
 * fetches absorb every error and return empty lists, so their callers cannot tell a failure from
 * no data. The nested classes are the JSON envelopes and items for the block lists.
 */
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models.ApiCloudModels.Request;
using SelraNor.Models.ApiCloudModels.Response;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace SelraNor.Services.Impl
{
    /// <summary>
    /// Wraps one shared HttpClient whose base address points at the billing cloud (config.ini
    /// [Cloud] Url); relative paths like "register" resolve against it.
    /// </summary>
    public class CloudApiService : ICloudApiservice
    {
        /// <summary>
        /// Public and reassignable; every method below sends through this one instance, so a change
        /// to its default headers carries over to all later calls.
        /// </summary>
        public HttpClient ApiClient;
        public CloudApiService()
        {
            InitializeClient();
        }
        private void InitializeClient()
        {
            // The trailing slash of config.ini [Cloud] Url matters: without it, relative paths
            // would replace the last segment "api" instead of appending to it.
            string apiEndpoint = Config.GetString("Cloud", "Url");
            ApiClient = new HttpClient();
            // A missing or relative Url makes the Uri constructor throw, and then the service
            // cannot be constructed.
            ApiClient.BaseAddress = new Uri(apiEndpoint);
        }
        /// <summary>
        /// Builds a fresh request object from the argument before serializing, so only these five
        /// fields are set on what is sent.
        /// </summary>
        public async Task<ApiUserResponseModel> RegisterAsync(ApiUserCloudRequestModel userCloud)
        {
            // Tạo request object và convert sang JSON
            var registerRequest = new ApiUserCloudRequestModel
            {
                Name = userCloud.Name,
                Email = userCloud.Email,
                IdentityCard = userCloud.IdentityCard,
                Phone = userCloud.Phone,
                Password = userCloud.Password
            };

            string jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(registerRequest);
            
            var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

            try
            {
                // "register" is relative and resolves against the cloud base address.
                var response = await ApiClient.PostAsync("register", httpContent);
                string jsonResponse = await response.Content.ReadAsStringAsync();
                // Only a 2xx reply is deserialized; any other status throws with the status code
                // and the raw body.
                if (response.IsSuccessStatusCode)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ApiUserResponseModel>(jsonResponse);
                }
                else
                {
                    throw new Exception($"Lỗi API: {response.StatusCode} - {jsonResponse}");
                }
            }
            catch (Exception ex)
            {
                // This catch also receives the API-error exception thrown above, so a non-success
                // reply reaches the caller wrapped in the connection-failure prefix.
                throw new Exception("Không thể kết nối tới server: " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the bearer token on this request only, so later requests on this instance (the
        /// block lists, the province service) do not carry it.
        /// </summary>
        public async Task<ApiCyberResponseModel> CreateCyberAsync(ApiCyberRequestModel cyberRequest, string bearer)
        {
            string jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(cyberRequest);
            var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
            // This clears the Accept headers on the shared client itself, not just on this
            // request, so the change persists for all later calls.
            ApiClient.DefaultRequestHeaders.Accept.Clear();
            var request = new HttpRequestMessage(HttpMethod.Post, "cybers") { Content = httpContent };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
            try
            {
                var response = await ApiClient.SendAsync(request);
                string jsonResponse = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    var cyberModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCyberResponseModel>(jsonResponse);
                    // StatusCode is taken from the HTTP response after deserializing and overrides
                    // any value read from the body.
                    cyberModel.StatusCode = response.StatusCode;
                    return cyberModel;
                }
                else
                {
                    // A non-success status returns an empty model instead of throwing, so callers
                    // must inspect its fields to detect failure.
                    return new ApiCyberResponseModel();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Không thể kết nối tới server: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the data only when the HTTP status is a success and the envelope's success flag
        /// is true; a missing data array becomes an empty list. Exceptions, including those from an
        /// empty or unparsable body, are logged. Any other outcome falls through to an empty list
        /// without logging.
        /// </summary>
        public async Task<IList<AppBlockModel>> GetAppBlocksAsync()
        {
            try
            {
                // The using block disposes the response once it has been read.
                using (HttpResponseMessage response = await ApiClient.GetAsync("app-blocks"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync();
                        var dataAppblockResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiFetchAppBlockResponse>(jsonString);

                        // Message carries the JSON "success" flag, not a text message.
                        if (dataAppblockResponse.Message)
                        {
                            return dataAppblockResponse.Data ?? new List<AppBlockModel>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.API_Exception("ApiService.FetchAppBlock: " + ex.Message);
            }

            return new List<AppBlockModel>();
        }
        /// <summary>
        /// Same flow as GetAppBlocksAsync, against "web-blocks" and with the web envelope.
        /// </summary>
        public async Task<IList<WebBlockModel>> GetWebBlocksAsync()
        {
            try
            {
                using (HttpResponseMessage response = await ApiClient.GetAsync("web-blocks"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync();
                        var dataAppblockResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiFetchWebBlockResponse>(jsonString);

                        if (dataAppblockResponse.Message)
                        {
                            return dataAppblockResponse.Data ?? new List<WebBlockModel>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.API_Exception("ApiService.FetchAppBlock: " + ex.Message);
            }

            return new List<WebBlockModel>();
        }
        public async Task<IList<ApiProvinceResponseModel>> FetchProvinceAsync()
        {
            // An absolute URL, so HttpClient sends it as written and ignores the cloud base
            // address; the "p" path lists the provinces.
            string apiProvinceUrl = "https://provinces.open-api.vn/api/v2/";

            try
            {
                using (HttpResponseMessage response = await ApiClient.GetAsync(apiProvinceUrl + "p"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonstring = await response.Content.ReadAsStringAsync();
                        var provinceResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<ApiProvinceResponseModel>>(jsonstring);
                        // An empty array, a failure status or any exception all give an empty
                        // list.
                        if (provinceResponse.Count > 0)
                        {
                            return provinceResponse;
                        }
                    }
                    return new List<ApiProvinceResponseModel>();
                }
            }
            catch
            {
                return new List<ApiProvinceResponseModel>();
            }
        }

        /// <summary>
        /// Requests one province by its code with depth=2 and returns only that province's Wards
        /// list; for example, code 79 requests "p/79?depth=2".
        /// </summary>
        public async Task<IList<ApiWardResponseModel>> FetchWardAsync(int code)
        {
            string apiProvinceUrl = "https://provinces.open-api.vn/api/v2/";

            try
            {
                using (HttpResponseMessage response = await ApiClient.GetAsync(apiProvinceUrl + $"p/{code}?depth=2"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonstring = await response.Content.ReadAsStringAsync();
                        var wardResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiProvinceResponseModel>(jsonstring);
                        // A reply with no wards array throws here and lands in the catch, which
                        // also returns an empty list.
                        if (wardResponse.Wards.Count > 0)
                        {
                            return wardResponse.Wards;
                        }
                    }
                    return new List<ApiWardResponseModel>();
                }
            }
            catch
            {
                return new List<ApiWardResponseModel>();
            }
        }
        /// <summary>
        /// Envelope of the app-blocks reply; Data stays null when the "data" key is absent, and
        /// GetAppBlocksAsync replaces that with an empty list.
        /// </summary>
        public class ApiFetchAppBlockResponse
        {
            [Newtonsoft.Json.JsonProperty("success")]
            public bool Message { get; set; }

            [Newtonsoft.Json.JsonProperty("data")]
            public IList<AppBlockModel> Data { get; set; }
        }

        /// <summary>
        /// One blocked application entry; its JSON keys are PascalCase, matching the property
        /// names.
        /// </summary>
        public class AppBlockModel
        {
            [Newtonsoft.Json.JsonProperty("Name")]
            public string Name { get; set; }
            [Newtonsoft.Json.JsonProperty("FileName")]
            public string FileName { get; set; }
            [Newtonsoft.Json.JsonProperty("Description")]
            public string Description { get; set; }
        }
        /// <summary>
        /// Envelope of the web-blocks reply, with the same success-and-data shape as the app-block
        /// envelope.
        /// </summary>
        public class ApiFetchWebBlockResponse
        {
            [Newtonsoft.Json.JsonProperty("success")]
            public bool Message { get; set; }

            [Newtonsoft.Json.JsonProperty("data")]
            public IList<WebBlockModel> Data { get; set; }
        }

        /// <summary>
        /// One blocked website entry; Link holds the site address, with PascalCase JSON keys.
        /// </summary>
        public class WebBlockModel
        {
            [Newtonsoft.Json.JsonProperty("Name")]
            public string Name { get; set; }
            [Newtonsoft.Json.JsonProperty("Link")]
            public string Link { get; set; }
            [Newtonsoft.Json.JsonProperty("Description")]
            public string Description { get; set; }
        }
    }
}
