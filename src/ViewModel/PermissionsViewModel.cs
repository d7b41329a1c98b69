/*
 * Loads staff accounts for the permissions screen into EmployeeLst and writes their edited
 * permission strings back to the Users table. The constructor runs UpdateEmpData, which reloads
 * the rows with their roles. UpdatePermissions matches each row to its Users record by Id and
 * saves everything with one SaveChanges call. Each method opens and disposes its own DBContext, so
 * the EmployeeLst rows are plain copies, not tracked entities.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Views;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;

namespace SelraNor.ViewModel
{
    public class PermissionsViewModel : BaseViewModel
    {
        #region =========== Properties =============

        private UserTempModel _selectedEmpItem;
        public UserTempModel SelectedEmpItem
        {
            get => _selectedEmpItem;
            set
            {
                _selectedEmpItem = value;
                OnPropertyChanged(nameof(SelectedEmpItem));
            }
        }

        /// <summary>
        /// UpdatePermissions reads Permissions from these row objects, so edits must be made on
        /// them to be saved.
        /// </summary>
        public ObservableCollection<UserTempModel> EmployeeLst { get; set; }
        public ObservableCollection<PermissionsTempModel> PermissionsLst { get; set; }
        #endregion =========== Properties =============

        #region =========== Constructor =============
        public PermissionsViewModel()
        {
            EmployeeLst = new ObservableCollection<UserTempModel>();
            PermissionsLst = new ObservableCollection<PermissionsTempModel>();
            UpdateEmpData();

        }
        #endregion =========== Constructor =============


        #region ============ Methods =============

        /// <summary>
        /// Lấy về Employee lst
        /// </summary>
        public void UpdateEmpData()
        {
            // Cleared before querying, so a reload replaces the rows instead of adding to them.
            EmployeeLst.Clear();
            using (var _db = new DBContext())
            {
                // Include loads each UserRole with its user, so UserRole can still be read after
                // the context is disposed. The filter keeps roles with an Id above Admin and up to
                // Staff, which leaves Admin accounts out.
                var lstuser = _db.Users.Include(u => u.UserRole).Where(u => u.UserRole.Id <= UserRoleType.Staff && u.UserRole.Id > UserRoleType.Admin).ToList();
                foreach (var item in lstuser)
                {
                    var userTemp = new UserTempModel()
                    {
                        Id = item.Id,
                        UserName = item.UserName,
                        UserRole = item.UserRole,
                        Permissions = item.Permissions
                    };
                    EmployeeLst.Add(userTemp);
                }
            };
        }

        /// <summary>
        /// Writes each staff member's permission code string back to its Users row.
        /// </summary>
        public void UpdatePermissions()
        {
            using (var _db = new DBContext())
            {
                foreach (var item in EmployeeLst)
                {
                    // Find looks up the row by primary key; an Id with no row is skipped without
                    // error.
                    var user = _db.Users.Find(item.Id);
                    if (user != null) user.Permissions = item.Permissions;
                }
                // One save covers every row, so all the permission changes are written in a single
                // call.
                _db.SaveChanges();
            }
        }
        #endregion

    }

    #region ============ TempModel =============
    /// <summary>
    /// Staff row for the permissions screen; Permissions is the stored code string, edited in the
    /// grid and written back by UpdatePermissions.
    /// </summary>
    public class UserTempModel
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public UserRole UserRole { get; set; }
        public string Permissions { get; set; }
    }

    /// <summary>
    /// Pairs a permission code with its display name; PermissionsLst holds these and starts empty.
    /// </summary>
    public class PermissionsTempModel
    {
        public string PermissionsCode { get; set; }
        public string PermissionsName { get; set; }
    }

    #endregion
}
