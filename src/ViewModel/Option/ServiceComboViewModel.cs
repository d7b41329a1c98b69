/*
 * Has no members of its own; everything it exposes comes from BaseViewModel.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.ViewModel;
using SelraNor.Models;
using System.Windows;

namespace SelraNor.ViewModel.Option
{
    internal class ServiceComboViewModel : BaseViewModel
    {
        public ServiceComboViewModel() {
        }
    }
}
