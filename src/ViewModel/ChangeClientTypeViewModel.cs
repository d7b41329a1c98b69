using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using SelraNor.Enums;

namespace SelraNor.ViewModel
{
    /// <summary>
    /// Moves machines between two machine types in memory and writes only the changed ones on Save.
    /// </summary>
    public class ChangeClientTypeViewModel : BaseViewModel
    {
        #region === Cache nội bộ ===
        /// <summary>
        /// Every machine is loaded once; moves only change PcTypeId here until SaveToDatabase runs.
        /// </summary>
        private List<ClientTempModel> _allPcsCache;
        private List<PersonalComputerType> _allPcTypesCache;
        #endregion

        #region === Danh sách hiển thị trên GridView ===
        public ObservableCollection<ClientTempModel> PcFromLst { get; set; }
        public ObservableCollection<ClientTempModel> PcToLst { get; set; }

        // Đảm bảo có setter để ComboBox có thể cập nhật dữ liệu
        public ObservableCollection<PersonalComputerType> PcTypeFromLst { get; set; }
        public ObservableCollection<PersonalComputerType> PcTypeToLst { get; set; }
        #endregion

        #region === Logic lọc (Code-Behind style) ===
        private PersonalComputerType _selectedPcTypeFrom;
        public PersonalComputerType SelectedPcTypeFrom
        {
            get => _selectedPcTypeFrom;
            set
            {
                // The equality check stops repeated reassignment from rebuilding the target combo
                // list and grids.
                if (_selectedPcTypeFrom == value) return;
                _selectedPcTypeFrom = value;
                OnPropertyChanged(nameof(SelectedPcTypeFrom));

                if (value != null)
                {
                    // The target list drops the source type, so the same type can never be chosen
                    // on both sides.
                    UpdatePcTypeToSource(value.Id);
                }

                RefreshLists();
            }
        }

        private PersonalComputerType _selectedPcTypeTo;
        public PersonalComputerType SelectedPcTypeTo
        {
            get => _selectedPcTypeTo;
            set
            {
                _selectedPcTypeTo = value;
                OnPropertyChanged(nameof(SelectedPcTypeTo));
                RefreshLists();
            }
        }
        #endregion

        #region === Commands ===
        public ICommand MoveRightCommand { get; set; }
        public ICommand MoveLeftCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        #endregion

        public ChangeClientTypeViewModel(int defaultPcTypeId)
        {
            // Khởi tạo các ObservableCollection
            PcFromLst = new ObservableCollection<ClientTempModel>();
            PcToLst = new ObservableCollection<ClientTempModel>();
            PcTypeFromLst = new ObservableCollection<PersonalComputerType>();
            PcTypeToLst = new ObservableCollection<PersonalComputerType>();

            // Khởi tạo Commands
            MoveRightCommand = new RelayCommand(p => MoveItems(p, true), p => SelectedPcTypeFrom != null && SelectedPcTypeTo != null);
            MoveLeftCommand = new RelayCommand(p => MoveItems(p, false), p => SelectedPcTypeFrom != null && SelectedPcTypeTo != null);
            SaveCommand = new RelayCommand(p => SaveToDatabase(), p => true);
            CancelCommand = new RelayCommand(p => { if (p is Window w) w.Close(); }, null);

            // Nạp dữ liệu ban đầu
            LoadInitialData();

            // Falls back to the first type when the given id is missing; an empty type table
            // leaves both selections null and the move commands disabled.
            var defaultType = PcTypeFromLst.FirstOrDefault(x => x.Id == defaultPcTypeId);
            if (defaultType != null)
            {
                SelectedPcTypeFrom = defaultType;
            }
            // Logic an toàn: Nếu không tìm thấy ID cũ, mới chọn dòng đầu tiên
            else if (PcTypeFromLst.Count > 0)
            {
                SelectedPcTypeFrom = PcTypeFromLst[0];
            }
        }

        #region === CÁC HÀM XỬ LÝ (METHODS) ===

        private void LoadInitialData()
        {
            using (var db = new DBContext())
            {
                // Nạp vào cache để đối chiếu sau này
                _allPcTypesCache = db.PersonalComputerTypes.ToList();
                _allPcsCache = db.PersonalComputers.Select(x => new ClientTempModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    IpAddress = x.IpAddress,
                    MacAddress = x.MacAddress,
                    PcTypeId = x.PersonalComputerTypeId,
                    OriginalPcTypeId = x.PersonalComputerTypeId
                }).ToList();
            }

            // Nạp danh sách loại máy vào ComboBox
            PcTypeFromLst.Clear();
            PcTypeToLst.Clear();
            foreach (var item in _allPcTypesCache)
            {
                PcTypeFromLst.Add(item);
                PcTypeToLst.Add(item);
            }
        }

        private void RefreshLists()
        {
            if (SelectedPcTypeFrom != null)
            {
                PcFromLst.Clear();
                // Lọc PC thuộc loại máy nguồn và nạp vào GridView
                var filtered = _allPcsCache.Where(x => x.PcTypeId == SelectedPcTypeFrom.Id).ToList();
                filtered.ForEach(x => PcFromLst.Add(x));
            }

            if (SelectedPcTypeTo != null)
            {
                PcToLst.Clear();
                // Lọc PC thuộc loại máy kia và nạp vào GridView
                var filtered = _allPcsCache.Where(x => x.PcTypeId == SelectedPcTypeTo.Id).ToList();
                filtered.ForEach(x => PcToLst.Add(x));
            }
        }

        private void MoveItems(object parameter, bool toRight)
        {
            // Kiểm tra và chuyển đổi parameter
            if (parameter == null) return;
            // The parameter is expected to be the grid's selected items; Cast throws if any
            // element is not a ClientTempModel.
            if (!(parameter is IList items) || items.Count == 0) return;

            // Copied first, because removing from the grid below changes the live selection list
            // during the loop.
            var selectedItems = items.Cast<ClientTempModel>().ToList();

            if (SelectedPcTypeFrom == null || SelectedPcTypeTo == null) return;

            // Moving right assigns the target type, moving left assigns the source type back.
            int newTypeId = toRight ? SelectedPcTypeTo.Id : SelectedPcTypeFrom.Id;

        
            foreach (var item in selectedItems)
            {
                item.PcTypeId = newTypeId;

                // Cập nhật giao diện làm mới
                if (toRight)
                {
                    PcFromLst.Remove(item);
                    PcToLst.Add(item);
                }
                else
                {
                    PcToLst.Remove(item);
                    PcFromLst.Add(item);
                }
            }
        }

        private void SaveToDatabase()
        {
            using (var db = new DBContext())
            {
                //Chỉ lấy những máy mà PcTypeId đã thay đổi so với Original
                var updatedPcs = _allPcsCache
                    .Where(x => x.PcTypeId != x.OriginalPcTypeId)
                    .ToList();

                foreach (var item in updatedPcs)
                {
                    try
                    {
                        // 1. Cập nhật Database
                        var pcInDb = db.PersonalComputers.FirstOrDefault(x => x.Id == item.Id);
                        if (pcInDb != null)
                        {
                            pcInDb.PersonalComputerTypeId = item.PcTypeId;
                        }

                        // 2. Cập nhật StaticData.ClientList (Bộ nhớ RAM của App)
                        var clientInStatic = StaticData.ClientList.FirstOrDefault(x => x.Pc?.MacAddress == pcInDb.MacAddress);
                        if (clientInStatic != null) clientInStatic.Pc = pcInDb;

                        LogHelper.WriteLine($"{pcInDb.Id} + {pcInDb.PersonalComputerTypeId}");
                    }
                    catch (Exception ex)
                    {
                        MessageBoxCustom.Show(ex.Message);
                    }
                }

                // Ghi xuống đĩa 1 lần duy nhất sau khi xử lý xong hàng loạt
                db.SaveChanges();

                // Cập nhật StaticData (Nếu cần cho các phần khác của app)
                UpdateDataHelper.UpdatePcType();

                // Đồng bộ lại OriginalPcTypeId trong cache
                foreach (var item in updatedPcs) item.OriginalPcTypeId = item.PcTypeId;

                MessageBoxCustom.Show("Đổi loại máy thành công!", "Thông báo", MessageDialogButtonType.Ok);
            }
        }

        private void UpdatePcTypeToSource(int excludeId)
        {
            // Lưu lại item đang chọn trước khi clear danh sách
            var currentSelectedTo = SelectedPcTypeTo;

            PcTypeToLst.Clear();
            foreach (var item in _allPcTypesCache)
            {
                if (item.Id != excludeId)
                {
                    PcTypeToLst.Add(item);
                }
            }

            // Đảm bảo SelectedPcTypeTo luôn có giá trị hợp lệ trong danh sách mới
            if (currentSelectedTo != null && currentSelectedTo.Id != excludeId)
            {
                SelectedPcTypeTo = PcTypeToLst.FirstOrDefault(x => x.Id == currentSelectedTo.Id);
            }
            else
            {
                SelectedPcTypeTo = PcTypeToLst.FirstOrDefault();
            }
        }

        #endregion
    }

    #region === Models ===
    public class ClientTempModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string IpAddress { get; set; }
        public string MacAddress { get; set; }

        // Loại máy hiện tại (Tương ứng với cột PersonalComputerTypeId trong DB)
        public int PcTypeId { get; set; }

        // Lưu loại máy gốc để kiểm tra thay đổi lúc Save
        public int OriginalPcTypeId { get; set; }
    }
    #endregion
}
