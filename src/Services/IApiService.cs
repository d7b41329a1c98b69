/*
 * Async contract for the remote API the app synchronises with. It covers authentication, fetching
 * user and product items, and pushing local users, products with categories, storage transactions,
 * transactions with orders, and vouchers. Each fetch has a matching Result method that takes the
 * same request model split into success and fail lists and returns a bool.
 */
using SelraNor.Models;
using SelraNor.Models.ApiModels;
using SelraNor.Services.Impl;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelraNor.Services
{
    public interface IApiService
    {
        Task<User> Authenticate(string userName, string password);

        #region FETCH USER SERVICE

        Task<IList<ApiUserRequestModel>> FetchUser();

        Task<bool> FetchUserResult(IList<ApiUserRequestModel> success_items,
            IList<ApiUserRequestModel> fail_items);

        #endregion

        #region SYNC USER SERVICE

        Task<ApiSyncUserResponse> SyncUser(IList<User> users);

        #endregion

        #region FETCH PRODUCT

        Task<ApiFetchProductData> FetchProduct();
        Task<bool> FetchProductResult(
            IList<ApiChangedProductRequestModel> success_items,
            IList<ApiChangedProductRequestModel> fail_items);

        #endregion

        #region SYNC PRODUCT
        Task<ApiSyncProductResponse> SyncProduct(IList<Product> products, IList<Category> categories);

        #endregion

        #region SYNC_STORAGE_TRANSACTION

        Task<ApiSyncStorageTransactionResponse> SyncStorageTransaction(IList<ApiStorageTransactionRequestModel> storageTransactions);

        Task<ApiSyncTransactionResponse> SyncTransaction(IList<ApiTransactionRequestModel> transactions,
            IList<ApiOrderRequestModel> orders);

        Task<ApiSyncVoucherResponse> SyncVoucher(IList<Voucher> vouchers);
        #endregion
    }
}
