/*
 * Dialog that lets the user pick a computer type and returns its Id in PcTypeId. The combo box is
 * bound to the types collection, which is filled from PersonalComputerTypes when the window loads.
 * If the table is empty, it offers to open ClientTypeForm and reloads the list after that dialog
 * closes. OK needs a selection and Enter acts as OK; a caller should read PcTypeId only after
 * ShowDialog returns true.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views.Options;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;

namespace SelraNor.Views.Clients.AddClient
{
    public partial class AddClientTypeForm : Window
    {
        /// <summary>
        /// Stays null unless OK closes the dialog with a type selected.
        /// </summary>
        public int? PcTypeId = null;
        /// <summary>
        /// Bound as the combo box source, so items added to it appear in the list.
        /// </summary>
        public ObservableCollection<PersonalComputerType> types = new ObservableCollection<PersonalComputerType>();

        public AddClientTypeForm()
        {
            InitializeComponent();
            // Each item shows its Name, while SelectedValue yields its Id, which btnOk_Click casts
            // to int.
            cbTypeList.ItemsSource = types;
            cbTypeList.DisplayMemberPath = "Name";
            cbTypeList.SelectedValuePath = "Id";
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (var db = new DBContext())
            {
                List<PersonalComputerType> typeList = await db.PersonalComputerTypes.ToListAsync();
                typeList.ForEach(types.Add);
            }
            // Checked after the context is disposed; by then types holds every stored type.
            if (types.Count == 0)
            {
                var result = MessageBoxCustom.Show("Hiện tại chưa có loại máy, bạn có muốn thêm loại máy mới không?",
                                  Enums.MessageType.Confirmation, Enums.MessageDialogButtonType.YesNo);

                if(result == true)
                {
                    var form = new ClientTypeForm();
                    form.ShowDialog();
                    using (var db = new DBContext())
                    {
                        // Emptied before refilling so the list matches the table after
                        // ClientTypeForm closes, whether or not a type was added.
                        types.Clear();
                        List<PersonalComputerType> typeList = await db.PersonalComputerTypes.ToListAsync();
                        typeList.ForEach(types.Add);
                    }
                }
                
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if(cbTypeList.SelectedIndex < 0)
            {
                MessageBoxCustom.Show("Hãy chọn loại máy!");
            }
            else
            {
                // Through SelectedValuePath the selected value is the type's Id.
                PcTypeId = (int)cbTypeList.SelectedValue;
                DialogResult = true;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled, then a Click is raised on OK so Enter goes through the same
                // selection check as a mouse click.
                e.Handled = true;
                btnOk.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }
    }
}
