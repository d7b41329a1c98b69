using System.Collections.Generic;
using System.Threading.Tasks;
using SelraNor.Models.ApiModels.Request;
using SelraNor.Models.ApiModels.Response.CloudApi;
using SelraNor.Models.ApiCloudModels.Request;
using SelraNor.Models.ApiCloudModels.Response;

namespace SelraNor.Services
{
    /// <summary>
    /// Calls to the cloud service for block lists, registration and location data.
    /// </summary>
    public interface ICloudApiservice
    {
        Task<IList<ApiFetchAppBlockResponse>> GetAppBlocksAsync();
        Task<IList<ApiFetchWebBlockResponse>> GetWebBlocksAsync();
        Task<ApiUserResponseModel> RegisterAsync(ApiUserCloudRequestModel userRequest);
        /// <summary>
        /// Takes the bearer token as an argument rather than holding it inside the service.
        /// </summary>
        Task<bool> CreateCyber(ApiCyberRequestModel cyberRequest, string bearer);
        Task<IList<ApiProvinceResponseModel>> FetchProvince();
        /// <summary>
        /// Wards are fetched for the area whose code is given.
        /// </summary>
        Task<IList<ApiWardResponseModel>> FetchWard(int code);
    }
}
