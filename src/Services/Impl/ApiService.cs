/*
 * Sends the application's users, products, categories, transactions, storage transactions and
 * vouchers to a remote JSON API, and reads users and products back from it. Every call goes
 * through one HttpClient, built once in the constructor from configuration. Each method builds a
 * request body, posts it to a path relative to that client, and maps the reply onto one of the
 * response classes at the end of the file. Authenticate throws on failure. Every other method logs
 * the failure and returns null or false instead, so callers must check the result. When the Debug
 * setting is on, the raw reply body is also logged.
 */
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Models.ApiModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SelraNor.Services.Impl
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// One client serves every request, so the base address and default headers set in
        /// InitializeClient apply to all calls. The field is public and writable, so assigning a
        /// new client changes the target of every later call.
        /// </summary>
        public HttpClient ApiClient;

        public ApiService()
        {
            // Configuration is read only here. Changing the API Url or Token afterwards has no
            // effect until a new ApiService is constructed.
            InitializeClient();
        }

        private void InitializeClient()
        {            
            var apiUrl = Config.GetString("API", "Url");
            var token = Config.GetString("API", "Token");
            ApiClient = new HttpClient();
            // The Uri constructor throws when the configured Url is not an absolute URI, so
            // construction of the whole service fails rather than a later request.
            ApiClient.BaseAddress = new Uri(apiUrl);
            ApiClient.DefaultRequestHeaders.Accept.Clear();
            ApiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The AgencyToken header goes out on every request, including the Authenticate post,
            // because it is a default header rather than a per-request one.
            ApiClient.DefaultRequestHeaders.Add("AgencyToken", token);
        }

        /// <summary>
        /// Posts a form with grant_type=password plus the credentials, then reads the reply as a
        /// User through ReadAsAsync rather than JsonConvert. Unlike the other methods this one has
        /// no try/catch, so network errors propagate to the caller, and a non-success status
        /// becomes an Exception carrying only the reason phrase.
        /// </summary>
        public async Task<User> Authenticate(string userName, string password)
        {
            FormUrlEncodedContent data = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("user_name", userName),
                new KeyValuePair<string, string>("password", password),
            });

            // An empty relative URI resolves to the base address itself, so the credentials are
            // posted to the configured Url exactly, not to an /api/ path.
            using(var responseMessage = await ApiClient.PostAsync("", data))
            {
                if (responseMessage.IsSuccessStatusCode)
                {
                    return await responseMessage.Content.ReadAsAsync<User>();
                } else
                {
                    throw new System.Exception(responseMessage.ReasonPhrase);
                }
            }   
        }

        public async Task<IList<ApiUserRequestModel>> FetchUser()
        {
            try
            {                
                // The single empty key/value pair encodes as the body "=". The endpoint is called
                // with a form post that carries no real fields.
                FormUrlEncodedContent data = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("", ""),
                });

                // A leading slash resolves against the host root, so any path in the configured
                // Url is dropped. A base address ending in /v1/ still posts to /api/fetchUser at
                // the host root. The same holds for every other /api/ call below.
                using (var responseMessage = await ApiClient.PostAsync("/api/fetchUser", data))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.FetchUser - Debug Params: " + jsonString);

                        // If the body is the JSON literal null, the result is null and reading
                        // success throws. The catch below turns that into a logged error and a
                        // null return.
                        ApiFetchUserResponse dataUserResponse = JsonConvert.DeserializeObject<ApiFetchUserResponse>(jsonString);

                        // When the server answers with success false, nothing is logged and
                        // control falls through to return null. If success is true but data is
                        // absent, the Count call throws and the catch likewise yields null.
                        if (dataUserResponse.success)
                        {
                            LogHelper.API_WriteLine(String.Format("usercount:{0}", dataUserResponse.data.Count));

                            return dataUserResponse.data;                            
                        }                        
                    } else
                    {
                        LogHelper.API_Exception("ApiService.FetchUser: " + responseMessage.ReasonPhrase);
                    }
                }
            } catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.FetchUser: " + e.Message);
            }

            // Null here stands for a transport error, a non-success status, success false, or an
            // unreadable body alike. Only the log distinguishes them.
            return null;
        }

        /// <summary>
        /// Reports two lists of the same model type that FetchUser returns. It gets its result from
        /// the success flag of the reply, read through ApiSyncUserResponse.
        /// </summary>
        public async Task<Boolean> FetchUserResult(IList<ApiUserRequestModel> successItems, IList<ApiUserRequestModel> failItems)
        {
            try
            {
                // Json.NET uses the anonymous property names as written, so the body is
                // {"data":{"success_items":[...],"fail_items":[...]}}. A null list is sent as null
                // rather than as an empty array.
                var dataJson = new {
                    success_items = successItems,
                    fail_items = failItems, 
                };

                var myObject = new
                {
                    data = dataJson
                };

                StringContent content = new StringContent(
                    JsonConvert.SerializeObject(myObject),
                    Encoding.UTF8, "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/fetchUserResult", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.FetchUserResult - Debug Params: " + jsonString);

                        ApiSyncUserResponse dataUserResponse = JsonConvert.DeserializeObject<ApiSyncUserResponse>(jsonString);

                        // A reply that omits success deserializes to the default false, which is
                        // indistinguishable from the false returned on errors below.
                        return dataUserResponse.success;                        
                    } else
                    {
                        LogHelper.API_Exception("ApiService.FetchUserResult: " + responseMessage.ReasonPhrase);
                    }
                }
            } catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.FetchUserResult: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Converts each User into the request model and posts {"data":[...]} to syncUser. An empty
        /// list still makes the call with an empty array. A null list throws in the foreach, and
        /// the catch turns that into a logged error and a null return.
        /// </summary>
        public async Task<ApiSyncUserResponse> SyncUser(IList<User> users)
        {
            try
            {
                IList<ApiUserRequestModel> userLists = new List<ApiUserRequestModel>();

                foreach (var user in users)
                {
                    // Dates are sent as strings. BirthDate becomes yyyy-MM-dd, or "" when it has
                    // no value. The timestamps use a 24-hour yyyy-MM-dd HH:mm:ss pattern.
                    // String.Format and ToString use the current culture here, and ':' in a custom
                    // pattern is that culture's time separator, so the exact text depends on the
                    // machine's locale. DeletedAt is "" when null.
                    userLists.Add(new ApiUserRequestModel
                    {
                        Id = user.Id,
                        Active = user.Active,
                        Username = user.UserName,
                        Password = user.Password,
                        UserRoleId = user.UserRoleId,
                        Email = user.Email,
                        Phone = user.Phone,
                        Name = user.Name,
                        AccountBalance = user.AccountBalance,
                        PromotionBalance = user.PromotionBalance,
                        IdentityCard = user.IdentityCard,
                        BirthDate = (user.BirthDate == null) ? "" : user.BirthDate.Value.ToString("yyyy-MM-dd"),
                        Address = user.Address,
                        Note = user.Note,
                        Permissions = user.Permissions,
                        CreatedAt = String.Format("{0:yyyy-MM-dd HH:mm:ss}", user.CreateAt),
                        UpdateAt = String.Format("{0:yyyy-MM-dd HH:mm:ss}", user.UpdateAt),
                        DeletedAt = (user.DeletedAt == null) ? "" : String.Format("{0:yyyy-MM-dd HH:mm:ss}", user.DeletedAt),
                    });
                }

                var myObject = new
                {
                    data = userLists
                };

                var dataJson = JsonConvert.SerializeObject(myObject);

                // SerializeObject already returns a string, so ToString passes the same text
                // through unchanged.
                StringContent content = new StringContent(
                    dataJson.ToString(), 
                    Encoding.UTF8, 
                    "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/syncUser", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.SyncUser - Debug Params: " + jsonString);

                        ApiSyncUserResponse dataUserResponse = JsonConvert.DeserializeObject<ApiSyncUserResponse>(jsonString);

                        // The whole response is returned even when its success is false. Callers
                        // must inspect success, error and message themselves, and treat null as a
                        // failed call.
                        return dataUserResponse;
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.SyncUser: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.SyncUser: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends the same empty form as FetchUser. Unlike FetchUser it returns data without looking
        /// at the success flag, so a reply with success false but some data still yields that data.
        /// </summary>
        public async Task<ApiFetchProductData> FetchProduct()
        {
            try
            {
                FormUrlEncodedContent data = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("", ""),
                });

                using (var responseMessage = await ApiClient.PostAsync("/api/fetchProduct", data))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.FetchProduct - Debug Params: " + jsonString);

                        // ApiFetchProductResponse has no error or message properties, so those
                        // keys in the reply are dropped.
                        ApiFetchProductResponse dataResponse = JsonConvert.DeserializeObject<ApiFetchProductResponse>(jsonString);

                        // If the body parses to null, reading data throws, and the catch below
                        // turns it into a logged error and a null return.
                        return dataResponse.data;                        
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.FetchProduct: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.FetchProduct: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Uses the same {"data":{"success_items":...,"fail_items":...}} envelope as
        /// FetchUserResult, but with ApiChangedProductRequestModel items. The result is the
        /// server's success flag, read through ApiSyncProductResponse.
        /// </summary>
        public async Task<bool> FetchProductResult(IList<ApiChangedProductRequestModel> successItems, IList<ApiChangedProductRequestModel> failItems)
        {
            try
            {
                var dataJson = new
                {
                    success_items = successItems,
                    fail_items = failItems,
                };

                var myObject = new
                {
                    data = dataJson
                };

                StringContent content = new StringContent(
                    JsonConvert.SerializeObject(myObject),
                    Encoding.UTF8, "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/fetchProductResult", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.FetchProductResult - Debug Params: " + jsonString);

                        ApiSyncProductResponse dataProductResponse = JsonConvert.DeserializeObject<ApiSyncProductResponse>(jsonString);

                        return dataProductResponse.success;
                        
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.FetchProductResult: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.FetchProductResult: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Serializes the Product and Category objects directly with their own property names,
        /// unlike SyncUser, which maps users first. The body is
        /// {"data":{"categories":[...],"products":[...]}}.
        /// </summary>
        public async Task<ApiSyncProductResponse> SyncProduct(IList<Product> _products, IList<Category> _categories)
        {
            try
            {
                var dataJson = new
                {
                    categories = _categories,
                    products = _products,
                };

                var myObject = new
                {
                    data = dataJson
                };

                StringContent content = new StringContent(
                    JsonConvert.SerializeObject(myObject),
                    Encoding.UTF8, "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/syncProduct", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.SyncProduct - Debug Params: " + jsonString);

                        ApiSyncProductResponse dataUserResponse = JsonConvert.DeserializeObject<ApiSyncProductResponse>(jsonString);

                        // As with SyncUser, the caller receives the response even when success is
                        // false, and null on any failure.
                        return dataUserResponse;
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.SyncProduct: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.SyncProduct: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Transactions and orders arrive already in request-model form and are posted as
        /// {"data":{"transactions":[...],"orders":[...]}} in one request. The server's reply covers
        /// both lists together.
        /// </summary>
        public async Task<ApiSyncTransactionResponse> SyncTransaction(IList<ApiTransactionRequestModel> _transactions, IList<ApiOrderRequestModel> _orders)
        {
            try
            {
                var dataJson = new
                {
                    transactions = _transactions,
                    orders = _orders,
                };

                var myObject = new
                {
                    data = dataJson
                };

                StringContent content = new StringContent(
                    JsonConvert.SerializeObject(myObject),
                    Encoding.UTF8, "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/syncTransaction", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.SyncTransaction - Debug Params: " + jsonString);

                        ApiSyncTransactionResponse dataUserResponse = JsonConvert.DeserializeObject<ApiSyncTransactionResponse>(jsonString);

                        return dataUserResponse;
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.SyncTransaction: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.SyncTransaction: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// The list sits directly under data with no inner object, giving {"data":[...]}. That is
        /// the same shape SyncUser uses, not the nested shape of the other sync calls.
        /// </summary>
        public async Task<ApiSyncStorageTransactionResponse> SyncStorageTransaction(IList<ApiStorageTransactionRequestModel> storageTransactions)
        {
            try
            {
                var myObject = new
                {
                    data = storageTransactions
                };

                StringContent content = new StringContent(
                    JsonConvert.SerializeObject(myObject),
                    Encoding.UTF8, "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/syncStorageTransaction", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.SyncStorageTransaction - Debug Params: " + jsonString);

                        ApiSyncStorageTransactionResponse dataUserResponse = JsonConvert.DeserializeObject<ApiSyncStorageTransactionResponse>(jsonString);

                        return dataUserResponse;
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.SyncStorageTransaction: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.SyncStorageTransaction: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Voucher objects are serialized as they are, inside {"data":{"vouchers":[...]}}. Failure
        /// handling matches the other sync methods: a logged error and a null return.
        /// </summary>
        public async Task<ApiSyncVoucherResponse> SyncVoucher(IList<Voucher> _vouchers)
        {
            try
            {
                var dataJson = new
                {
                    vouchers = _vouchers
                };

                var myObject = new
                {
                    data = dataJson
                };

                StringContent content = new StringContent(
                    JsonConvert.SerializeObject(myObject),
                    Encoding.UTF8, "application/json");

                using (var responseMessage = await ApiClient.PostAsync("/api/syncVoucher", content))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string jsonString = await responseMessage.Content.ReadAsStringAsync();

                        if (Config.GetBool("Environment", "Debug")) LogHelper.API_WriteLine("ApiService.SyncVoucher - Debug Params: " + jsonString);

                        ApiSyncVoucherResponse dataUserResponse = JsonConvert.DeserializeObject<ApiSyncVoucherResponse>(jsonString);

                        return dataUserResponse;
                    }
                    else
                    {
                        LogHelper.API_Exception("ApiService.SyncVoucher: " + responseMessage.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("ApiService.SyncVoucher: " + e.Message);
            }

            return null;
        }
    }

    /// <summary>
    /// Json.NET matches JSON keys to these properties without regard to case. Keys missing from a
    /// reply leave the defaults false or null, so a reply without success reads as a failure.
    /// </summary>
    public class ApiFetchUserResponse
    {
        public Boolean success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        public IList<ApiUserRequestModel> data { get; set; }
    }

    /// <summary>
    /// Also used to read the reply of FetchUserResult, where only success is consulted.
    /// </summary>
    public class ApiSyncUserResponse
    {
        public Boolean success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        /// <summary>
        /// ApiSyncItem is shared with the storage-transaction reply, so changing it affects both
        /// SyncUser and SyncStorageTransaction callers.
        /// </summary>
        public ApiSyncItem data { get; set; }
    }

    public class ApiFetchProductResponse
    {
        public Boolean success { get; set; }
        public ApiFetchProductData data { get; set; }
    }

    /// <summary>
    /// Shared by SyncProduct and FetchProductResult. FetchProductResult reads only success from it,
    /// while SyncProduct hands the full object to its caller.
    /// </summary>
    public class ApiSyncProductResponse
    {
        public Boolean success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        public ApiSyncProductData data { get; set; }
    }

    public class ApiSyncTransactionResponse
    {
        public Boolean success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Carries the server's answer for the combined transactions-and-orders post of
        /// SyncTransaction.
        /// </summary>
        public ApiSyncTransactionData data { get; set; }
    }

    public class ApiSyncStorageTransactionResponse
    {
        public bool success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Same shape as ApiSyncUserResponse, but declared with bool rather than Boolean. Both are
        /// the same type.
        /// </summary>
        public ApiSyncItem data { get; set; }
    }

    public class ApiSyncVoucherResponse
    {
        public Boolean success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Returned whole by SyncVoucher, so callers read success, error, message and data from it
        /// directly.
        /// </summary>
        public ApiSyncVoucherData data { get; set; }
    }
}
