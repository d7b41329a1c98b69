/*
 * Describes one product change with nullable ids, price, unit, ingredient JSON and a
 * customer-display flag, plus identity_id, agency_id and an error text, mixing PascalCase and
 * snake_case names.
 */
using Newtonsoft.Json;

namespace SelraNor.Models.ApiModels
{
    public class ApiChangedProductRequestModel
    {
        public int? Id { get; set; }

        public int? CategoryId { get; set; }

        public string Name { get; set; }

        public decimal Price { get; set; }

        public string Unit { get; set; }

        public string Ingredients { get; set; }

        public string Description { get; set; }

        public bool DisplayOnCustomerComputer { set; get; }

        public int? identity_id { get; set; }

        public int? agency_id { get; set; }

        public string error { get; set; }
    }
}
