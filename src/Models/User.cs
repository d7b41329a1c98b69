/*
 * Maps a user row and answers permission checks. UserName passes through EncryptionHelper on every
 * read and write. HavePermission starts from the role's answer and then applies the user's own
 * Permissions entries, with later and more specific entries overriding earlier ones.
 */
using SelraNor.Enums;
using SelraNor.Helpers;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace SelraNor.Models
{
    public class User
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { set; get; }
        /// <summary>
        /// Holds the output of EncryptionHelper.Encrypt; every read of UserName runs Decrypt on it.
        /// </summary>
        private string _username;
        [Required]
        public string UserName
        {
            get { return EncryptionHelper.Decrypt(_username); }
            set { _username = EncryptionHelper.Encrypt(value); }
        }
        [Required]
        public string Password { set; get; }
        [Required]
        public string Name { set; get; }
        public string Email { set; get; }
        public string Phone { set; get; }
        public string Address { set; get; }
        public DateTime? BirthDate { set; get; }
        public string IdentityCard { set; get; }
        [Required]
        public int UserRoleId { set; get; }
        public UserRole UserRole { set; get; }
        /// <summary>
        /// location-action, 31-add , 11-auth-permission 11|1 Allow, 12|2 Deny
        /// </summary>
        public string Permissions { set; get; }
        /// <summary>
        /// Trong trường hợp tài khoản User bị Admin khóa, được hay mở tài khoản User
        /// </summary>
        [Required]
        public bool Active { set; get; }
        [Required]
        public decimal AccountBalance { set; get; }
        [Required]
        public decimal PromotionBalance { set; get; }
        public string Note { set; get; }

        public DateTime CreateAt { set; get; }
        public DateTime UpdateAt { set; get; }
        public DateTime? DeletedAt { set; get; }
        public bool NeedSync { get; set; }

        public bool NeedChangePassword { get; set; }

        /// <summary>
        /// Applies user entries from broad to specific: global all-actions, then this name with all
        /// actions, then this exact name and action. Within each level a DENY entry is checked
        /// after ALLOW, so deny wins there, and any level that matches overrides the levels before
        /// it.
        /// </summary>
        public bool HavePermission(PermissionName name, PermissionAction action)
        {
            var isPermit = false;

            #region Checkspecified role in User
            // A null UserRole leaves the starting value false.
            if (this.UserRole != null)
            {
                if (this.UserRole.HavePermission(name, action))
                    isPermit = true;
            }
            #endregion
            #region Check specified authType
            // Null or empty Permissions yields no entries, so only the role decides. Empty items
            // between commas are dropped, and entries are compared exactly, without trimming.
            string[] permissionDetailList = string.IsNullOrEmpty(Permissions) ? new string[0] : Permissions.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // Entries are plain digit strings: the location or name value, then the action value,
            // then the type value, all concatenated.
            string globalPermission = $"{(int)PermissionLocation.Global}{(int)PermissionAction.ALL}";
            if (permissionDetailList.FirstOrDefault(x => x == $"{globalPermission}{(int)PermissionType.ALLOW}") != null)
                isPermit = true;
            if (permissionDetailList.FirstOrDefault(x => x == $"{globalPermission}{(int)PermissionType.DENY}") != null)
                isPermit = false;

            // For example, if name casts to 3 and PermissionAction.ALL to 0, the base is "30", and
            // the code looks for "30" followed by ALLOW's or DENY's value.
            string globalPermissionName = $"{(int)name}{(int)PermissionAction.ALL}";
            if (permissionDetailList.FirstOrDefault(x => x == $"{globalPermissionName}{(int)PermissionType.ALLOW}") != null)
                isPermit = true;
            if (permissionDetailList.FirstOrDefault(x => x == $"{globalPermissionName}{(int)PermissionType.DENY}") != null)
                isPermit = false;

            // Find permission
            string permissionToFind = $"{(int)name}{(int)action}";

            // Check allow
            if (permissionDetailList.FirstOrDefault(x => x == $"{permissionToFind}{(int)PermissionType.ALLOW}") != null)
                isPermit = true;

            // Check deny
            if (permissionDetailList.FirstOrDefault(x => x == $"{permissionToFind}{(int)PermissionType.DENY}") != null)
                isPermit = false;
            #endregion

            // Returns the last value set; with no role and no matching entries it stays false.
            return isPermit;
        }
    }
}
