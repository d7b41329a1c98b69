namespace SelraNor.Models.ApiModels
{
    /// <summary>
    /// A user as exchanged with the agency API, both ways. Dates travel as text
    /// ("yyyy-MM-dd HH:mm:ss", BirthDate "yyyy-MM-dd", "" for none). Id is null for a user the
    /// server made that has no local row yet; error is filled when the user is reported back as
    /// failed.
    /// </summary>
    public class ApiUserRequestModel
    {
        public int? Id { get; set; }
        public bool Active { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int UserRoleId { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Name { get; set; }
        public decimal? AccountBalance { get; set; }
        public decimal? PromotionBalance { get; set; }
        public string IdentityCard { get; set; }
        public string BirthDate { get; set; }
        public string Address { get; set; }
        public string Note { get; set; }
        public string Permissions { get; set; }
        public string CreatedAt { get; set; }
        public string UpdateAt { get; set; }
        public string DeletedAt { get; set; }
        public string error { get; set; }
    }
}
