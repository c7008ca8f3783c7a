/*
 * Builds the navigation list as a single company entry. ExecuteLoadItemsCommand skips the call if
 * a load is already running, clears Items, and then calls trLoadFakeInfo; any exception is shown
 * as an error alert. The entry's picture is decoded from strImage, or from a shared not-found
 * image when that string fails the base64 check.
 */
using System;
using mivanor.Class;
using vellaNixCore;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using mivanor.ViewModels;
using System.IO;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.Web;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    public partial class NavigationViewModel : BaseViewModel
    {
        private string Longitude; private string Latitude;
        private string strImage;
        private async Task ExecuteLoadItemsCommand(string strAction)
        {
            // Overlapping calls return here, so two loads never clear and refill Items together.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Clearing first leaves Items holding only the entry added below.
                Items.Clear();
                trLoadFakeInfo();
            }
            catch (Exception e)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", e.Message));
            }
            finally
            {
                // Reset in finally so an exception cannot leave IsBusy stuck true.
                IsBusy = false;
            }
        }
        private void trLoadFakeInfo()
        {
            string strImg = strImage;
            ImageSource imgSource;
            if (vellaNixCore.trBase64Check(strImg))
            {
                // The factory decodes strImg into a new stream whenever the image source asks for
                // one.
                imgSource = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strImg)));
            }
            else
            {
                imgSource = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(braviNexClass.strImageNotFound)));
            }
            // CompanyImage keeps the raw string even when the fallback picture is shown.
            Items.Add(new CompanyNavigation { Image=imgSource, CompanyImage= strImg, CompanyName = "Your Company Name", CompanyRegNo = "(Reg No)", CompanyAddress = "You Company street, 10150 Georgetown, Pulau Pinnang, Malaysia", CompanyContactNumber = "+604-1111 0000", CompanyLongitude = Longitude, CompanyLatitude = Latitude });
        }
    }
}
