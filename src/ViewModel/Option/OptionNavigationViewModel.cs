/*
 * Drives the option screen's content area. Each of the five commands replaces CurrentView with a
 * newly built user control, and the CurrentView setter raises a change notification so the bound
 * view swaps its content. The constructor wires the commands and starts on the client type
 * control.
 */
using SelraNor.Views.Options.Views;
using System.Windows.Input;

namespace SelraNor.ViewModel.Option
{
    class OptionNavigationViewModel : BaseViewModel
    {
        private object _currentView;
        public object CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        public ICommand ClientTypeCommand { get; set; }
        public ICommand PromotionCommand { get; set; }
        public ICommand ReportCommand { get; set; }
        public ICommand ServiceCategoryCommand { get; set; }
        public ICommand ServiceComboCommand { get; set; }

        /// <summary>
        /// Each call builds a new control instance, so going back to a tab rebuilds it instead of
        /// reusing its earlier state. The command parameter is ignored.
        /// </summary>
        void ClientType(object obj) => CurrentView = new ClientTypeControl();
        void Promotion(object obj) => CurrentView = new PromotionControl();
        void Report(object obj) => CurrentView = new ReportControl();
        void ServiceCategory(object obj) => CurrentView = new ServiceCategoryControl();
        void ServiceCombo(object obj) => CurrentView = new ServiceComboControl();
        public OptionNavigationViewModel()
        {
            ClientTypeCommand = new RelayCommand(ClientType, null);
            PromotionCommand = new RelayCommand(Promotion, null);
            ReportCommand = new RelayCommand(Report, null);
            ServiceCategoryCommand = new RelayCommand(ServiceCategory, null);
            ServiceComboCommand = new RelayCommand(ServiceCombo, null);

            CurrentView = new ClientTypeControl();
        }
    }
}
