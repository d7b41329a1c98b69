/*
 * Shapes sync results. Each ApiSyncItem splits records into success_items and fail_items, and each
 * item pairs a record Id with a list of error strings. The three Data classes group one
 * ApiSyncItem per record kind.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelraNor.Models.ApiModels
{
    public class ApiSyncVoucherData
    {
        public ApiSyncItem vouchers { get; set; }
    }

    public class ApiSyncTransactionData
    {
        public ApiSyncItem transactions { get; set; }
        public ApiSyncItem orders { get; set; }
    }

    public class ApiSyncProductData
    {
        public ApiSyncItem categories { get; set; }

        public ApiSyncItem products { get; set; }
    }

    public class ApiSyncItemModel
    {
        public int Id { get; set; }
        public List<string> error { get; set; }
    }
    public class ApiSyncItem
    {
        public List<ApiSyncItemModel> success_items { get; set; }
        public List<ApiSyncItemModel> fail_items { get; set; }
    }
}
