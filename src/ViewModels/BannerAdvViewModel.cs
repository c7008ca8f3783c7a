using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using mivanor.Class;

namespace mivanor.ViewModels
{
    /// <summary>
    /// The adverts of one carousel. LoadItemsCommand takes "shop", "promo" or "banner" and refills
    /// BannerItems from the matching dictionary that DataPollingPage.trGetAdv filled.
    /// CurrentIndex and CurrentSel follow the carousel (two-way); PropertyChanged.Fody raises them.
    /// </summary>
    public class BannerAdvViewModel : BaseViewModel
    {
        public ObservableCollection<clsG1AdvItem> BannerItems { get; set; }
        public Command LoadItemsCommand { get; set; }
        public int CurrentIndex { get; set; }
        public clsG1AdvItem CurrentSel { get; set; }

        public BannerAdvViewModel()
        {
            BannerItems = new ObservableCollection<clsG1AdvItem>();
            LoadItemsCommand = new Command<string>(ExecuteLoadItemsCommand);
        }

        void ExecuteLoadItemsCommand(string strType)
        {
            // Cleared first, so loading the same carousel again replaces its adverts rather than
            // adding them twice. An unknown type leaves the carousel empty.
            BannerItems.Clear();

            Dictionary<string, clsG1AdvItem> dic;
            switch (strType)
            {
                case "shop":
                    dic = global::vellaNixCore.vellaNixCore.dicShop;
                    break;
                case "promo":
                    dic = global::vellaNixCore.vellaNixCore.dicPromo;
                    break;
                case "banner":
                    dic = global::vellaNixCore.vellaNixCore.dicBanner;
                    break;
                default:
                    return;
            }

            foreach (var item in dic.Values)
            {
                BannerItems.Add(item);
            }
        }
    }
}
