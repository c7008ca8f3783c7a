/*
 * Holds a bindable list of company navigation entries and the commands that fill it, raising
 * change notifications so bound views update.
 */
using mivanor.Class;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using mivanor.ViewModels;

namespace mivanor.Pages
{
    public partial class NavigationViewModel : BaseViewModel
    {
        ObservableCollection<CompanyNavigation> items;
        Command loadItemsCommand;
        Command refreshItemsCommand;

        public NavigationViewModel()
        {
            // The collection exists before any load runs, so loading code always has a list to
            // fill.
            Items = new ObservableCollection<CompanyNavigation>();
            // The command parameter is passed on only when it is a string; any other value arrives
            // as null.
            LoadItemsCommand = new Command(async (x) => await ExecuteLoadItemsCommand(x as string));
            // Starts a first load during construction with no parameter, without awaiting it.
            ExecuteLoadItemsCommand(null);
        }

        public ObservableCollection<CompanyNavigation> Items
        {
            get { return items; }
            // Assigning the same instance returns early without notifying; a different instance
            // replaces the list and notifies bindings.
            set { if (Equals(items, value)) return; items = value; OnPropertyChanged(); }
        }

        public Command LoadItemsCommand { get => loadItemsCommand;
            set { if (Equals(loadItemsCommand, value)) return; loadItemsCommand = value; OnPropertyChanged(); }
        }
        public Command RefreshItemsCommand { get => refreshItemsCommand;
            set { if (Equals(refreshItemsCommand, value)) return; refreshItemsCommand = value; OnPropertyChanged(); }
        }
    }
}
