/*
 * Runs the login screen. The constructor styles the form and wires focus and tap handlers, and if
 * IsLoggedIn finds saved credentials it fills the fields and logs in straight away.
 * trLoginBut_Execution checks the input, writes request parameters into static fields of
 * vellaNixCore and sends a verify request. On an "OK" reply it saves credentials for auto login,
 * prepares the local database, loads photos and categories, and opens MainPage. Requests share
 * those static fields, so each call sets its own action and references before trSendToG1Server
 * runs. Saved credentials are split: the user ID goes to Application.Properties and the password
 * goes to SecureStorage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Xaml;
using mivanor.Pages.Nav;
using System.Threading.Tasks;
using Plugin.Messaging;

using InteractiveAlert;
using Plugin.Toast;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {     

        public LoginPage()
        {
            // Must run first, because trInitForm and the lines below use the named controls it
            // creates.
            InitializeComponent();
            trInitForm();

            // The Return key only moves focus from the user field to the password field and then
            // to the login button; it never starts a login.
            this.trUserET.ReturnCommand = new Command(() => { trPassET.Focus(); });
            this.trPassET.ReturnCommand = new Command(() => { trLoginBtn.Focus(); });

            var trForgotPassGesture = new TapGestureRecognizer();
            trForgotPassGesture.Tapped += ForgotPass_Tapped;
            trForgotPassLB.GestureRecognizers.Add(trForgotPassGesture);

          // Auto login calls trLoginBut_Execution directly, so it skips the IsOnline check in
          // trLoginBtn_OnClick. That method is async void, so the constructor returns without
          // waiting for it.
          if (IsLoggedIn())
            {
                string strUserId = vellaNixCore.vellaNixCore.strUserId;
                // The stored ID carries the "C" prefix that trLoginBut_Execution adds. It is
                // removed before showing it, and the login step adds it back. Only the leading
                // "C" is removed.
                if (strUserId.StartsWith("C")) 
                {
                    strUserId = strUserId.Substring(1);                   
                }
                
                trUserET.Text = strUserId;
                trPassET.Text = vellaNixCore.vellaNixCore.strUserPass;
                trLoginBut_Execution();
            }
           
        }

        private void trInitForm()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // strProAccount is used as the logo only when it is non-empty and passes
            // trBase64Check; otherwise the strImageNotFound image is shown.
            if (!string.IsNullOrEmpty(vellaNixCore.vellaNixCore.strProAccount) && vellaNixCore.vellaNixCore.trBase64Check(vellaNixCore.vellaNixCore.strProAccount))
            {
                trLoginIV.Source = vellaNixCore.vellaNixCore.trGetImg(vellaNixCore.vellaNixCore.strProAccount);
            }
            else {
                trLoginIV.Source = vellaNixCore.vellaNixCore.trGetImg(braviNexClass.strImageNotFound);
            }

            // Only Android gets a white scroll-view background. The other colours come from the
            // App.strBarColor hex value on every platform.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                trMainSV.BackgroundColor = Xamarin.Forms.Color.White;
            }
            trShowPassCB.Color = Xamarin.Forms.Color.FromHex(App.strBarColor);
            trLoginBtn.BackgroundColor = Xamarin.Forms.Color.FromHex(App.strBarColor);
            trSignUpBtn.BorderColor = Xamarin.Forms.Color.FromHex(App.strBarColor);
            trSignUpBtn.TextColor = Xamarin.Forms.Color.FromHex(App.strBarColor);

            trUserET.TextColor = Xamarin.Forms.Color.FromHex(App.strBarColor);
            trPassET.TextColor = Xamarin.Forms.Color.FromHex(App.strBarColor);
        }

        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // Opens the same main page as trLoadMainMenu but without any login step, and the push
            // is not awaited.
            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Xamarin.Forms.Color.FromHex(App.strBarColor),
                BarTextColor = Xamarin.Forms.Color.White
            });
         
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        private void trShowPassCB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Checking the box shows the password as plain text.
            if (e.Value)
            {
                trPassET.IsPassword = false;
            }
            else
            {
                trPassET.IsPassword = trPassET.IsPassword == false;
            }
        }

        private void trLoginBtn_OnClick(object sender, EventArgs e)
        {
            // Clears any old message first, so only the result of this attempt is shown.
            trMsgLB.Text = "";
            if (DataPollingPage.GetInstance().IsOnline())
            {
                trLoginBut_Execution();
            }
            else
            {
                trMsgLB.Text = AppResources.AppResources.Error + " :" + AppResources.AppResources.DataConnection;
            }
        }

        private async void trLoginBut_Execution()
        {
            string strReturn = string.Empty;

            // The checks run in order, so only one message is shown. The length includes a typed
            // prefix: "C123" (4 characters) is rejected, while "C1234" passes.
            if (trUserET.Text.Length < 5)
            {
                trMsgLB.Text = AppResources.AppResources.InvalidAgentID;
                trUserET.Focus();
            }
            else if (trPassET.Text.Length == 0)
            {
                trMsgLB.Text = AppResources.AppResources.InvalidPassword;
                trPassET.Focus();
            }

            else
            {
                // Called before the assignments below, so any of these fields it sets are replaced
                // by the values given here.
                vellaNixCore.vellaNixCore.trLoadDefaultG1Profile();

                //---check prefix
                if (trUserET.Text.StartsWith("C"))
                {
                    vellaNixCore.vellaNixCore.strUserId = trUserET.Text;
                }
                else
                {
                    vellaNixCore.vellaNixCore.strUserId = "C" + trUserET.Text;
                }
                
                vellaNixCore.vellaNixCore.strUserPass = trPassET.Text;
                // These static fields are the request parameters for the trSendToG1Server call
                // below, so they must all be set before it.
                vellaNixCore.vellaNixCore.strAction = "custVerify";
                vellaNixCore.vellaNixCore.strMethod = "uidpass";
                vellaNixCore.vellaNixCore.strCCode = "G0001";
                vellaNixCore.vellaNixCore.strMercId = "M100005";
                //-----------prepare login log-----
                vellaNixCore.vellaNixCore.strRemark = string.Empty;
                // strMercId must already be set, because trPrepareOneSalesInfoPostData reads it
                // into the payload.
                vellaNixCore.vellaNixCore.strRef3 = await trPrepareOneSalesInfoPostData();

                var trLoadingAlert = braviNexClass.trShowLoadingAlert(AppResources.AppResources.Login, AppResources.AppResources.Processing);
                var alert = braviNexClass.trShowInteractive(trLoadingAlert);

                // The request runs on the thread pool with 15 passed as its argument, while the
                // loading alert stays on screen.
                await Task.Run(async () =>
                {
                    strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
                });
                alert.Dispose();

                // Only a reply that starts with "OK" counts as success. Any other reply is shown
                // in trMsgLB exactly as received.
                if (strReturn.StartsWith("OK"))
                {
                      trLoadingAlert = braviNexClass.trShowLoadingAlert(AppResources.AppResources.PerformingData, "");
                    alert = braviNexClass.trShowInteractive(trLoadingAlert);
                    
                    //--------Write file for auto login------
                    // Written on every login, so a login by hand replaces stored credentials that
                    // no longer work.
                    try
                    {
                        // The password is kept only in SecureStorage. Properties holds the
                        // prefixed user ID followed by "-;-" and nothing after it, for example
                        // "C1234567-;-", which is the form IsLoggedIn reads back.
                        await Xamarin.Essentials.SecureStorage.SetAsync("IsLoginOrNot", vellaNixCore.vellaNixCore.strUserPass);
                        string strAutMode = vellaNixCore.vellaNixCore.strUserId + "-;-";
                        Application.Current.Properties["IsLoginOrNot"] = strAutMode;
                        await Application.Current.SavePropertiesAsync();
                    }
                    catch (Exception ex)
                    {
                        // A failure to save is only reported to Crashes; the login still goes on.
                        Crashes.TrackError(ex);
                    }
                    // Awaited so the second alert stays up until the database work and photo
                    // download finish; the main menu is opened inside this call.
                    await trInitDBAndStartPollData();

                    alert.Dispose();


                   
                }
                else
                {
                    trMsgLB.Text = strReturn;
                }
            }

        }

        /// <summary>
        /// Builds the JSON text by joining strings, for example
        /// {"format":"json","txnAct":"verify","g1Mid":"M100005","ordId":"…","optId":"…"}, and then
        /// Base64-encodes the whole object.
        /// </summary>
        private async Task<String> trPrepareOneSalesInfoPostData()
        {
 
            List<string> data = new List<string>();

            data.Add("\"format\":\"json\"");
            data.Add("\"txnAct\":\"verify\"");
            data.Add("\"g1Mid\":\"" + vellaNixCore.vellaNixCore.strMercId + "\"");

            data.Add("\"ordId\":\"" +await DataPollingPage.GetInstance().trGetDeviceIMEI() + "\""); //--tel imei
            data.Add("\"optId\":\"" + await DataPollingPage.GetInstance().trGetDevicePushId() + "\""); //--push_id

            return vellaNixCore.vellaNixCore.trEncodeToBase64("{" + String.Join(",", data) + "}");
        }

        private async Task trInitDBAndStartPollData()
        {
            // The main menu is reached only if trInitSqOkop's result has no "Error" and
            // trResetOkopMainDB's result starts with "Done". Otherwise an error alert appears and
            // the user stays on this page.
            string strCreateDBResult = braviNexClass.trInitSqOkop();
            if (strCreateDBResult.Contains("Error"))
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", strCreateDBResult));

            }
            else
            {
                string strClearResult = await braviNexClass.trResetOkopMainDB();
                if (strClearResult.StartsWith("Done"))
                {
                    // Awaited so dicPhoto is filled before the menu opens. trGetCategoryGroup
                    // itself reads only product rows.
                    await trGetPhotoCol();
                    trGetCategoryGroup();

                    // Uses the prefixed strUserId set during login, so the cart is matched against
                    // the "C"-prefixed form.
                    braviNexClass.trDeleteOtherUserItemInCart(vellaNixCore.vellaNixCore.strUserId);
                    trLoadMainMenu();
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strClearResult));
                }
            }
        }

        private void trGetCategoryGroup()
        {
            // Both collections are cleared together, because AddToCategoryDic adds to them in step
            // and their entries must match.
            vellaNixCore.vellaNixCore.SplashCategory.Clear();
            vellaNixCore.vellaNixCore.SplashCategoryL.Clear();
            string strCategory = string.Empty;

            string strReturn = braviNexClass.trGetProductInfo("");
            List<string> trDupCategory = new List<string>();

            // Rows are read from braviNexClass.sqRowHash after a trGetProductInfo result that
            // contains "Done". Any other result leaves both collections empty.
            if (strReturn.Contains("Done"))
            {
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {
                    DataTable dtRowHash = braviNexClass.sqRowHash;
                    for (int i = 0; i < dtRowHash.Rows.Count; i++)
                    {

                        strCategory = dtRowHash.Rows[(i)]["category"].ToString();
                        // Only the first row of each category is used, ignoring case, and its
                        // photo becomes the category image. For example, rows "Frames", "frames"
                        // and "Albums" give two entries, Frames and Albums.
                        if (!trDupCategory.Where(o => string.Equals(strCategory, o, StringComparison.OrdinalIgnoreCase)).Any())
                        {
                            trDupCategory.Add(strCategory);
                            AddToCategoryDic(vellaNixCore.vellaNixCore.SplashCategory, strCategory, dtRowHash.Rows[(i)]["photo"].ToString());
                        }
                    }
                }

            }
        }

        static void AddToCategoryDic(Dictionary<string, mivanor.Class.HomeCategoryCol> category, string strCategory, string strImage)
        {
            mivanor.Class.HomeCategoryCol g1Category = new mivanor.Class.HomeCategoryCol();
            g1Category.Category = strCategory;
            // An image that fails trBase64Check is replaced by strImageNotFound, so every entry
            // has an image to show.
            if (!vellaNixCore.vellaNixCore.trBase64Check(strImage))
            {
                strImage = braviNexClass.strImageNotFound;
            }
            g1Category.CatImage = strImage;
           
            // The dictionary and SplashCategoryL are added to only together, so the list keeps
            // categories in the order they first appear.
            if (!category.ContainsKey(g1Category.Category))
            {
                category.Add(g1Category.Category, g1Category);
                //----------Add List<string>----
                vellaNixCore.vellaNixCore.SplashCategoryL.Add(strCategory);
            }
        }


        private async Task trGetPhotoCol()
        {
            vellaNixCore.vellaNixCore.dicPhoto.Clear();

            string strReturn = string.Empty;
            var loadingAlert = braviNexClass.trShowLoadingAlert("Getting Photo...", "");
            var alert = braviNexClass.trShowInteractive(loadingAlert);
            await Task.Run(async () =>
            {
                // These assignments overwrite the values the login request used, so any later
                // request that depends on them must set them again.
                vellaNixCore.vellaNixCore.strAction = "custGetMercProductListSlave";
                vellaNixCore.vellaNixCore.strRemark = vellaNixCore.vellaNixCore.strMercId;
                vellaNixCore.vellaNixCore.strRef3 = vellaNixCore.vellaNixCore.strUserId;
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(20);

            });

            // This request signals success with "Done", unlike the login request, which uses "OK".
            if (strReturn.StartsWith("Done"))
            {
                List<string> trPhotoList = vellaNixCore.vellaNixCore.strListData;
                
                if (trPhotoList.Count > 0)
                {
                    string strId = string.Empty, strImage = string.Empty;

                    foreach (string trInfo in trPhotoList)
                    {

                        var strInfoSplits = trInfo.Split('|');

                        // A row needs at least 19 '|'-separated fields because index 18 is read.
                        // Field 2 is the ID and field 18 is the image; shorter rows are skipped,
                        // and for a repeated ID the first row wins.
                        if (strInfoSplits.Count() > 18)
                        {
                            strId = strInfoSplits[2]; strImage = strInfoSplits[18];

                            if (!vellaNixCore.vellaNixCore.dicPhoto.ContainsKey(strId))
                            {
                                vellaNixCore.vellaNixCore.dicPhoto.Add(strId, new mivanor.Class.Photo
                                {
                                    id = strId,
                                    strImage = strImage,
                                    ordered = 0,
                                    strPaperSize = "",
                                    strPaperType = "",
                                });

                            }
                        }
                    }


                }
            }
            else
            {
                // On failure dicPhoto stays empty and the login flow goes on. An strReqErr
                // containing "timed out" gives a short toast; any other failure shows an alert
                // with the reply.
                if (vellaNixCore.vellaNixCore.strReqErr.Contains("timed out"))
                {
                    braviNexClass.trShowToast("Timeout", Plugin.Toast.Abstractions.ToastLength.Short);
                }
                else
                {

                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                }
            }
            // Reached on both the success and failure paths, so the loading alert is always
            // closed.
            alert.Dispose();
        }

       

        private async void trSignUpBtn_OnClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new trSignUpPage());
        }
        
        private async void ForgotPass_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ResetPassword());
        }
        private async void trLoadMainMenu()
        {
            // The main page is pushed modally inside its own NavigationPage, so it is shown on top
            // of the login page.
            await Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Xamarin.Forms.Color.FromHex(App.strBarColor),
                BarTextColor = Xamarin.Forms.Color.White
            });
        }

        // auto login
        public bool IsLoggedIn()
        {
            // Accepts two stored forms. The first is "user-;-", with the password in
            // SecureStorage. The second is "user-;-pass", which is moved: the password goes to
            // SecureStorage and the property is rewritten as "user-;-". A value without "-;-"
            // gives false.
            if (Application.Current.Properties.ContainsKey("IsLoginOrNot"))
            {
                object strInfo = new object();
                Application.Current.Properties.TryGetValue("IsLoginOrNot", out strInfo);
                string strAutMode = strInfo.ToString();
                string[] loginInfo = new string[] { };
                if (strAutMode.Contains("-;-"))
                {
                    loginInfo = strAutMode.Split(new string[] { "-;-" }, StringSplitOptions.None);
                    if (loginInfo.Length >= 2)
                    {
                        string strPass = loginInfo[1];
                        try
                        {
                            if (!string.IsNullOrEmpty(strPass))
                            {
                                // Blocks on the async calls because this method is synchronous and
                                // is called from the constructor.
                                Xamarin.Essentials.SecureStorage.SetAsync("IsLoginOrNot", strPass).GetAwaiter().GetResult();
                                Application.Current.Properties["IsLoginOrNot"] = loginInfo[0] + "-;-";
                                Application.Current.SavePropertiesAsync();
                            }
                            else
                            {
                                // For "C1234567-;-" the split gives ["C1234567", ""], so the
                                // password comes from SecureStorage instead.
                                strPass = Xamarin.Essentials.SecureStorage.GetAsync("IsLoginOrNot").GetAwaiter().GetResult();
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }

                        // True is returned, and the static fields are set, only when a non-empty
                        // password was found. If the SecureStorage read threw, strPass is still
                        // the empty split part, so the result is false.
                        if (!string.IsNullOrEmpty(strPass))
                        {
                            vellaNixCore.vellaNixCore.strUserId = loginInfo[0]; vellaNixCore.vellaNixCore.strUserPass = strPass;
                            return true;
                        }
                    }
                }

            }
            return false;
        }
    }
}
