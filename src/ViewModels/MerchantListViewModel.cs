/*
 * Holds a merchant list for binding, with Items, LoadItemsCommand and RefreshItemsCommand raising
 * a change notification when a different value is assigned. Both commands run the same loader. The
 * loader uses the base view model's IsBusy flag to drop overlapping runs, clears the list and adds
 * one hard-coded merchant entry. Any exception is shown as an error alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using mivanor.Class;

namespace mivanor.ViewModels
{
    public class MerchantListViewModel : BaseViewModel
    {
        private ObservableCollection<MerchantListItems> _Items;
        public ObservableCollection<MerchantListItems> Items
        {
            get { return _Items; }
            set
            {
                // Skips the notification when the same instance is assigned again, so bound views
                // are not refreshed for nothing.
                if (object.Equals(_Items, value))
                    return;

                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        private Command _LoadItemsCommand;
        public Command LoadItemsCommand
        {
            get { return _LoadItemsCommand; }
            set
            {
                if (object.Equals(_LoadItemsCommand, value))
                    return;

                _LoadItemsCommand = value;
                OnPropertyChanged("LoadItemsCommand");
            }
        }

        private Command _RefreshItemsCommand;
        public Command RefreshItemsCommand
        {
            get { return _RefreshItemsCommand; }
            set
            {
                if (object.Equals(_RefreshItemsCommand, value))
                {
                    return;
                }

                _RefreshItemsCommand = value;
                OnPropertyChanged("RefreshItemsCommand");
            }
        }

        public MerchantListViewModel()
        {
            Items = new ObservableCollection<MerchantListItems>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand("load"));
            RefreshItemsCommand = new Command(async () => await ExecuteLoadItemsCommand("refresh"));
        }

        private async Task ExecuteLoadItemsCommand(string strAction)
        {
            // Returning here while IsBusy is set keeps two runs from clearing and filling the list
            // at once.
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                Items.Clear();
                trLoadFakeInfo();
            }
            catch (Exception ex)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", ex.Message));
            }
            finally
            {
                // Reset in finally so a failed load does not leave the commands stuck in the busy
                // state.
                IsBusy = false;
            }
        }

        private void trLoadFakeInfo()
        {
            // Adds a single fixed entry with placeholder text and a bundled image file name.
            Items.Add(new MerchantListItems
            {
                ImageSource = "cyletor_appicon.png",
                Name = "Your Company Name",
                RegistrationNo = "(Reg No)",
                Address = "Your Company street, 10150 Georgetown, Pulau Pinang, Malaysia",
                Phone = "+604 - 1111 0000"
            });
        }

    }
}
