/*
 * Async contract for the cloud service: fetching app and web block lists, registering a user,
 * creating a cyber entry with a caller-supplied bearer token, and looking up provinces and wards
 * by an int code. The block model types are nested in CloudApiService and brought in through using
 * static.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelraNor.Models.ApiCloudModels.Request;
using SelraNor.Models.ApiCloudModels.Response;
using static SelraNor.Services.Impl.CloudApiService;

namespace SelraNor.Services
{
    public interface ICloudApiservice
    {
        Task<IList<AppBlockModel>> GetAppBlocksAsync();
        Task<IList<WebBlockModel>> GetWebBlocksAsync();
        Task<ApiUserResponseModel> RegisterAsync(ApiUserCloudRequestModel userRequest);
        Task<ApiCyberResponseModel> CreateCyberAsync(ApiCyberRequestModel cyberRequest, string bearer);
        Task<IList<ApiProvinceResponseModel>> FetchProvinceAsync();
        Task<IList<ApiWardResponseModel>> FetchWardAsync(int code);
    }
}
