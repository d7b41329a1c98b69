namespace SelraNor.Models.ApiModels
{
    /// <summary>
    /// One line of an order sent to the agency API, inside ApiOrderRequestModel.order_details.
    /// </summary>
    public class ApiOrderDetailRequestModel
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        public decimal ProductPrice { get; set; }
    }
}
