/*
 * Lets the user pick one pending computer from a shared list, choose its type in a nested dialog,
 * save it to the database and move it into the client list. Window_Loaded and
 * dgClientList_SelectedCellsChanged keep btnAdd enabled only while a row is selected. btnAdd_Click
 * does the save and then rebinds the grid from StaticData.PendingClientList.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Clients
{
    /// <summary>
    /// Interaction logic for AddClientForm.xaml
    /// </summary>
    public partial class AddClientForm : Window
    {
        public AddClientForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dgClientList.SelectedIndex = -1;
            // The grid is bound to a ToList copy, so changes to PendingClientList show only after
            // ItemsSource is set again, as btnAdd_Click does.
            dgClientList.ItemsSource = StaticData.PendingClientList.ToList();
            btnAdd.IsEnabled = dgClientList.SelectedIndex >= 0;
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (dgClientList.SelectedIndex < 0) return;
            var addClientTypeForm = new AddClient.AddClientTypeForm();
            if (addClientTypeForm.ShowDialog() == true)
            {
                // PcTypeId is cast to int below, so a null type saves nothing.
                if (addClientTypeForm.PcTypeId != null)
                {
                    var pc = dgClientList.SelectedItem as PersonalComputer;
                    pc.PersonalComputerTypeId = (int)addClientTypeForm.PcTypeId;
                    

                    using (DBContext db = new DBContext())
                    {
                        // Loads the type entity from this context so the saved computer carries
                        // its navigation property as well as the id; FirstOrDefaultAsync yields
                        // null if no row has that id.
                        pc.PersonalComputerType = await db.PersonalComputerTypes.Where(x => x.Id == pc.PersonalComputerTypeId).FirstOrDefaultAsync();
                        db.PersonalComputers.Add(pc);
                        await db.SaveChangesAsync();
                    }


                    StaticData.PendingClientList.Remove(dgClientList.SelectedItem as PersonalComputer);

                    // Setting null first makes the grid drop the old copy before the fresh list is
                    // bound.
                    dgClientList.ItemsSource = null;
                    dgClientList.ItemsSource = StaticData.PendingClientList.ToList();
                    StaticData.ClientList.Add(new ClientModel() { Pc = pc });
                    MessageBoxCustom.Show("Thêm thành công!");
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void dgClientList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

            btnAdd.IsEnabled = dgClientList.SelectedIndex >= 0;
        }
    }
}
