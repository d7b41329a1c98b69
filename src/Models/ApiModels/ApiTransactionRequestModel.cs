namespace SelraNor.Models.ApiModels
{
    /// <summary>
    /// A money transaction sent to the agency API. Dates are "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public class ApiTransactionRequestModel
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public int UserId { get; set; }
        public int CustomerId { get; set; }
        public int? OrderId { get; set; }
        public decimal Value { get; set; }
        public string CreateAt { get; set; }
        public string UpdateAt { get; set; }
    }
}
