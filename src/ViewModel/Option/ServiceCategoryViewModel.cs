/*
 * Backs the service category list. LoadData reads categories with no DeletedAt into flat TempModel
 * rows holding Id, Name and a shown/hidden label. The add, edit and delete commands check the
 * current user's SERVICE_CATEGORY permission, open a dialog or ask for confirmation, then reload.
 * Delete is refused while any product that is not soft-deleted still references the category;
 * otherwise the category is stamped with DeletedAt and flagged NeedSync before saving. As with
 * promotions, db is recreated on each load and then reused by edit and delete.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.ViewModel;
using SelraNor.Views.Options.ServiceCategories;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace SelraNor.ViewModel.Option
{
    /// <summary>
    /// Display row. Show holds label text rather than the underlying bool, so only Id is used to
    /// find the database record again.
    /// </summary>
    public class TempModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Show { get; set; }
    }
    internal class ServiceCategoryViewModel : BaseViewModel
    {
        DBContext db;

        public ObservableCollection<TempModel> data { get; set; }
        TempModel _selectedItem { get; set; }
        public TempModel SelectedItem { get => _selectedItem; set { _selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); } }

        public ICommand AddFoodCategoryCommand { get; set; }
        public ICommand EditFoodCategoryCommand { get; set; }
        public ICommand DeleteFoodCategoryCommand { get; set; }

        public ServiceCategoryViewModel()
        {
            AddFoodCategoryCommand = new RelayCommand(p => AddCategory(), null);
            EditFoodCategoryCommand = new RelayCommand(p => EditCategory(), null);
            DeleteFoodCategoryCommand = new RelayCommand(p => DeleteCategory(), null);

            LoadData();
        }

        void LoadData()
        {
            db = new DBContext();

            data = new ObservableCollection<TempModel>();
            var catList = db.Categories.Where(x => x.DeletedAt == null).Select(x => new TempModel
            {
                Id = x.Id,
                Name = x.Name,
                Show = x.Show ? "Hiện" : "Ẩn"
            }).ToList();
            data.Clear();
            catList.ForEach(data.Add);
            // Required because data now refers to a new collection instance, and the property has
            // no notifying setter.
            OnPropertyChanged(nameof(data));
        }

        void DeleteCategory()
        {
            if (SelectedItem == null)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.DELETE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedCategory = SelectedItem;

            var r = MessageBoxCustom.Show("Bạn có muốn xoá ?", selectedCategory.Name, MessageDialogButtonType.YesNo);
            if (r.HasValue && r.Value)
            {
                // ToList before Where loads every product row, including deleted ones, and filters
                // in memory. Only products without DeletedAt block the delete.
                var productList = db.Products.ToList().Where(x => x.DeletedAt == null && x.CategoryId == selectedCategory.Id).ToList();
                if (productList.Count() > 0)
                {
                    MessageBoxCustom.Show("Vẫn còn sản phẩm thuộc danh mục đã chọn, hãy xoá sản phẩm trước khi xoá danh mục!");
                    return;
                }
                else
                {
                    // The lookup does not filter on DeletedAt. A missing row shows an error and
                    // reloads the list.
                    var c = db.Categories.Where(x => x.Id == selectedCategory.Id).FirstOrDefault();
                    if (c == null)
                    {
                        MessageBoxCustom.Show("Không tìm thấy danh mục, hãy thử lại!");
                        LoadData();
                        return;
                    }
                    c.DeletedAt = DateTime2.Now;
                    // NeedSync is set together with DeletedAt so the change is flagged; the row
                    // itself stays in the table.
                    c.NeedSync = true;
                    db.SaveChanges();
                }
            }
            // Also runs after a cancelled confirmation and after a successful save. The path
            // blocked by existing products returns earlier, without reloading.
            LoadData();
        }

        void EditCategory()
        {
            if (SelectedItem == null)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedItem = SelectedItem;

            var c = db.Categories.Where(x => x.Id == selectedItem.Id).FirstOrDefault();
            if (c == null)
            {
                MessageBoxCustom.Show("Không tìm thấy danh mục, hãy thử lại!");
                LoadData();
                return;
            }
            // The form receives the entity object read through db, not just its Id.
            var f = new EditServiceCategoryForm(c);
            f.ShowDialog();

            LoadData();
        }

        void AddCategory()
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.CREATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var f = new AddServiceCategoryForm();
            f.ShowDialog();

            LoadData();
        }
    }
}
