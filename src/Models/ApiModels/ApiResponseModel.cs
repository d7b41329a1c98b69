/*
 * Defines JSON-bound models for orders, product catalogue fetches and products.
 * ApiFetchProductData bundles products, categories and product changes in one payload, and an
 * order nests its detail lines in order_details. ApiProductRequestModel stores ingredients as a
 * JSON string of integer key/value pairs, and HasIngredient tests that string the same way
 * Product.HasIngredient does.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelraNor.Models.ApiModels
{
    public class ApiOrderRequestModel
    {
        public int Id { get; set; }

        public int ApprovedUserId { get; set; }

        public decimal Price { get; set; }
        public int CustomerId { get; set; }

        public int OrderTypeId { get; set; }

        /// <summary>
        /// 1 Done 3 Cancelled
        /// </summary>
        public int OrderStatus { get; set; }

        public string PcName { get; set; }

        public string Username { get; set; }

        public string CustomerName { get; set; }
        public string ComboName { get; set; }

        public string Note { get; set; }
        public string Reason { get; set; }
        public int ComboId { get; set; }

        public int ComboProductId { get; set; }
        /// <summary>
        /// Timestamps stay as strings here; this model does not parse them.
        /// </summary>
        public string CreateAt { get; set; }
        public string UpdateAt { get; set; }

        public List<ApiOrderDetailRequestModel> order_details { get; set; }
    }
    public class ApiFetchProductData
    {
        public List<ApiProductRequestModel> products { get; set; }
        public List<ApiCategoryRequestModel> categories { get; set; }
        public List<ApiChangedProductRequestModel> productChanges { get; set; }
    }

    public class ApiProductRequestModel
    {
        public int? id { get; set; }
        public int? category_id { get; set; }
        public int? global_id { get; set; }
        public int? global_category_id { get; set; }
        public string name { get; set; }

        public decimal price { get; set; }

        public string unit { get; set; }

        public string ingredients { get; set; }

        public string description { get; set; }

        public bool HasIngredient()
        {
            try
            {
                // Null or empty text means no ingredients, and no parse is attempted.
                if (string.IsNullOrEmpty(ingredients))
                    return false;

                // Unparsable JSON falls through to the catch and returns false, and "[]" parses to
                // zero pairs, which also returns false.
                var data = JsonConvert.DeserializeObject<List<KeyValuePair<int, int>>>(ingredients);
                return data.Count > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
