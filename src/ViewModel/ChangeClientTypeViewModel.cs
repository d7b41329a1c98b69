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
        #region === Internal cache ===
        /// <summary>
        /// Every machine is loaded once; moves only change PcTypeId here until SaveToDatabase runs.
        /// </summary>
        private List<ClientTempModel> _allPcsCache;
        private List<PersonalComputerType> _allPcTypesCache;
        #endregion

        #region === Lists shown in the grids ===
        public ObservableCollection<ClientTempModel> PcFromLst { get; set; }
        public ObservableCollection<ClientTempModel> PcToLst { get; set; }

        // Setters are kept so the ComboBoxes can update the data
        public ObservableCollection<PersonalComputerType> PcTypeFromLst { get; set; }
        public ObservableCollection<PersonalComputerType> PcTypeToLst { get; set; }
        #endregion

        #region === Filter logic (code-behind style) ===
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
            // Create the ObservableCollections
            PcFromLst = new ObservableCollection<ClientTempModel>();
            PcToLst = new ObservableCollection<ClientTempModel>();
            PcTypeFromLst = new ObservableCollection<PersonalComputerType>();
            PcTypeToLst = new ObservableCollection<PersonalComputerType>();

            // Create the commands
            MoveRightCommand = new RelayCommand(p => MoveItems(p, true), p => SelectedPcTypeFrom != null && SelectedPcTypeTo != null);
            MoveLeftCommand = new RelayCommand(p => MoveItems(p, false), p => SelectedPcTypeFrom != null && SelectedPcTypeTo != null);
            SaveCommand = new RelayCommand(p => SaveToDatabase(), p => true);
            CancelCommand = new RelayCommand(p => { if (p is Window w) w.Close(); }, null);

            // Load the initial data
            LoadInitialData();

            // Falls back to the first type when the given id is missing; an empty type table
            // leaves both selections null and the move commands disabled.
            var defaultType = PcTypeFromLst.FirstOrDefault(x => x.Id == defaultPcTypeId);
            if (defaultType != null)
            {
                SelectedPcTypeFrom = defaultType;
            }
            // Safe fallback: only when the old ID is not found, pick the first row
            else if (PcTypeFromLst.Count > 0)
            {
                SelectedPcTypeFrom = PcTypeFromLst[0];
            }
        }

        #region === Methods ===

        private void LoadInitialData()
        {
            using (var db = new DBContext())
            {
                // Load into the cache for later comparison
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

            // Fill the ComboBoxes with the machine types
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
                // Filter the PCs of the source type into its grid
                var filtered = _allPcsCache.Where(x => x.PcTypeId == SelectedPcTypeFrom.Id).ToList();
                filtered.ForEach(x => PcFromLst.Add(x));
            }

            if (SelectedPcTypeTo != null)
            {
                PcToLst.Clear();
                // Filter the PCs of the other type into its grid
                var filtered = _allPcsCache.Where(x => x.PcTypeId == SelectedPcTypeTo.Id).ToList();
                filtered.ForEach(x => PcToLst.Add(x));
            }
        }

        private void MoveItems(object parameter, bool toRight)
        {
            // Check and convert the parameter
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

                // Refresh the view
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
                //Take only the machines whose PcTypeId differs from the original
                var updatedPcs = _allPcsCache
                    .Where(x => x.PcTypeId != x.OriginalPcTypeId)
                    .ToList();

                foreach (var item in updatedPcs)
                {
                    try
                    {
                        // 1. Update the database
                        var pcInDb = db.PersonalComputers.FirstOrDefault(x => x.Id == item.Id);
                        if (pcInDb != null)
                        {
                            pcInDb.PersonalComputerTypeId = item.PcTypeId;
                        }

                        // 2. Update StaticData.ClientList (the app's in-memory list)
                        var clientInStatic = StaticData.ClientList.FirstOrDefault(x => x.Pc?.MacAddress == pcInDb.MacAddress);
                        if (clientInStatic != null) clientInStatic.Pc = pcInDb;

                        LogHelper.WriteLine($"{pcInDb.Id} + {pcInDb.PersonalComputerTypeId}");
                    }
                    catch (Exception ex)
                    {
                        MessageBoxCustom.Show(ex.Message);
                    }
                }

                // Write to disk once, after the whole batch is processed
                db.SaveChanges();

                // Update StaticData (if other parts of the app need it)
                UpdateDataHelper.UpdatePcType();

                // Resync OriginalPcTypeId in the cache
                foreach (var item in updatedPcs) item.OriginalPcTypeId = item.PcTypeId;

                MessageBoxCustom.Show("Đổi loại máy thành công!", "Thông báo", MessageDialogButtonType.Ok);
            }
        }

        private void UpdatePcTypeToSource(int excludeId)
        {
            // Remember the selected item before clearing the list
            var currentSelectedTo = SelectedPcTypeTo;

            PcTypeToLst.Clear();
            foreach (var item in _allPcTypesCache)
            {
                if (item.Id != excludeId)
                {
                    PcTypeToLst.Add(item);
                }
            }

            // Make sure SelectedPcTypeTo always holds a valid item of the new list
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

        // Current machine type (matches the PersonalComputerTypeId column in the DB)
        public int PcTypeId { get; set; }

        // Keeps the original machine type to detect changes on Save
        public int OriginalPcTypeId { get; set; }
    }
    #endregion
}
