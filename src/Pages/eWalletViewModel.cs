/*
 * Fills a bindable wallet list from the shared dicWallet dictionary when LoadItemsCommand runs.
 * The command calls ExecuteLoadItemsCommand, which checks IsBusy, clears Items and refills it
 * through trLoadInfo. Any exception becomes an error alert, and IsBusy is always reset afterwards.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using mivanor.Class;

namespace mivanor.Pages
{
    public class eWalletViewModel : ViewModels.BaseViewModel
    {
        /// <summary>
        /// Assigning the same instance again raises no change notification.
        /// </summary>
        public ObservableCollection<clsG1Wallet> Items { get { return items; } set { if (Equals(items, value)) return; items = value; OnPropertyChanged(); } }
        public Command LoadItemsCommand { get { return loadItemsCommand; } set { if (Equals(loadItemsCommand, value)) return; loadItemsCommand = value; OnPropertyChanged(); } }

        ObservableCollection<clsG1Wallet> items;
        Command loadItemsCommand;

        public eWalletViewModel()
        {

            Items = new ObservableCollection<clsG1Wallet>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(""));
        }

        async Task ExecuteLoadItemsCommand(string strAction)
        {
            // This stops an overlapping command run from clearing Items while another run is still
            // filling it.
            if (IsBusy) return;

            IsBusy = true;


            try
            {
                // Because Items is cleared first, each run replaces the list rather than appending
                // to it. If dicWallet is empty, Items ends up empty.
                Items.Clear();

                trLoadInfo();

            }
            catch(Exception ex)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", ex.Message));
            }
            finally { IsBusy = false; }

        }

        void trLoadInfo()
        {


            foreach(var kvp in vellaNixCore.vellaNixCore.dicWallet)
            {
                // Each entry becomes a new clsG1Wallet with its fields assigned one by one. Items
                // follows the dictionary's enumeration order.
                Items.Add(new clsG1Wallet
                {
                    strCode=kvp.Value.strCode,
                    strName = kvp.Value.strName,
                    strDesc = kvp.Value.strDesc,
                    strCategory = kvp.Value.strCategory,
                    strKey = kvp.Value.strKey,
                    strPhoto=kvp.Value.strPhoto,
                    Image=kvp.Value.Image
                }) ;
            }
        }



    }
}
