/*
 * Builds a bindable list of home categories from the shared SplashCategory dictionary, once in the
 * constructor and again each time RefreshCommand runs. The refresh clears the list before
 * refilling it. Each entry copies Category and CatImage and adds an Image made from the Base64
 * CatImage, or from strImageNotFound when trBase64Check rejects it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using mivanor.Class;
using static vellaNixCore.vellaNixCore;
using static mivanor.braviNexClass;

namespace mivanor.ViewModels
{
    public class CategoryViewModel
    {
        public ObservableCollection<HomeCategoryCol> Categories { get; set; }


        public ICommand RefreshCommand
        {
            get
            {
                // The getter builds a fresh Command on every read, and each one runs
                // RefreshItemsAsync.
                return new Command(async () => await RefreshItemsAsync());
            }
        }

        public CategoryViewModel()
        {
            this.Categories = new ObservableCollection<HomeCategoryCol>();

            foreach (KeyValuePair<string, HomeCategoryCol> InfoRow in vellaNixCore.vellaNixCore.SplashCategory)
            {
                string strImg = InfoRow.Value.CatImage;
                ImageSource src;
                if (trBase64Check(strImg))
                {
                    // The lambda decodes the Base64 text each time the image source opens its
                    // stream, not when the source is created.
                    src = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strImg)));
                }
                else
                {
                    src = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strImageNotFound)));
                }

                Categories.Add(new HomeCategoryCol { Category = InfoRow.Value.Category, CatImage = InfoRow.Value.CatImage, Image = src });
            }
        }

        async Task RefreshItemsAsync()
        {
            // Clearing first keeps the entries from being duplicated when the same dictionary is
            // read again.
            Categories.Clear();

            foreach (KeyValuePair<string, HomeCategoryCol> InfoRow in vellaNixCore.vellaNixCore.SplashCategory)
            {
                string strImg = InfoRow.Value.CatImage;
                ImageSource src;
                if (vellaNixCore.vellaNixCore.trBase64Check(strImg))
                {
                    src = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strImg)));
                }
                else
                {
                    src = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strImageNotFound)));
                }

                Categories.Add(new HomeCategoryCol { Category = InfoRow.Value.Category, CatImage = InfoRow.Value.CatImage, Image = src });
            }
        }

    }
}
