namespace SelraNor.Models.ApiModels
{
    /// <summary>
    /// A stock import or export sent to the agency API. UserId is the approving staff member, Price
    /// the line total. Dates are "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public class ApiStorageTransactionRequestModel
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public int UserId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public string CreateAt { get; set; }
        public string UpdateAt { get; set; }
    }
}
