/*
 * Holds one category record whose lowercase property names are its JSON keys; both id and
 * global_id may be null.
 */
using Newtonsoft.Json;

namespace SelraNor.Models.ApiModels
{
    public class ApiCategoryRequestModel
    {
        public int? id { get; set; }

        public int? global_id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

    }
}
