/*
 * Runs the app's startup sequence. It sets the language, checks that the merchant subscription is
 * alive, downloads advertisement data and then opens the login page. The constructor queues
 * trOnFormLoad, which calls trCheckForSubscription and then trGetAdv. Both build a base64 JSON
 * body, set the static vellaNixCore request fields and call trSendToG1Server. They then parse the
 * reply and fill shared vellaNixCore dictionaries and sInfo fields. On failure, the reload
 * button's text records which step to retry, and trReloadBtn_Clicked reads that text to choose
 * between rerunning the whole load and only the advertisement and database steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Connectivity;

using mivanor.Class;
using mivanor.AppResources;
using mivanor.Interface;
using vellaNixCore;

using Newtonsoft.Json;

using System.Globalization;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Push;
using Microsoft.AppCenter;

using System.Data;
using mivanor.Pages.Nav;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPollingPage : ContentPage
    {

        /// <summary>
        /// Assigned in the constructor, so GetInstance returns the most recently constructed page,
        /// or null before any page is built.
        /// </summary>
        private static DataPollingPage _instance;
        /// <summary>
        /// Resolved through DependencyService in the constructor; trGenerateLocalNotification calls
        /// it directly.
        /// </summary>
        private INotificationManager notificationManager;

        /// <summary>
        /// Set to true only by trGetAdv, when the advertisement reply parses and reports Success;
        /// trOnFormLoad and the reload handler read it to pick the next step.
        /// </summary>
        private bool isAdvOK = false;

        /// <summary>
        /// Replaced by braviNexClass.sqRowHash in trGetCategoryGroup; its rows are read through
        /// their category and photo columns.
        /// </summary>
        DataTable sqRowHash = new DataTable();
        
        /// <summary>
        /// InitializeComponent must run before trInitView, because trInitView styles the named
        /// controls; strRef3 is cleared before the load is queued.
        /// </summary>
        public DataPollingPage()
        {

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            _instance = this;

            trInitView();

            notificationManager = DependencyService.Get<INotificationManager>();
            trIsPushEnabled();

            vellaNixCore.strRef3 = string.Empty;
            // The load is queued on the main thread instead of being awaited in the constructor,
            // so the page can appear while trOnFormLoad updates its label and button.
            Device.BeginInvokeOnMainThread(async () => await trOnFormLoad());

        }

        /// <summary>
        /// App.strBarColor must be a hex string that Color.FromHex accepts, since it tints the
        /// indicator, the label and the button.
        /// </summary>
        private void trInitView()
        {

            trLoadingIndicator.Color = Color.FromHex(App.strBarColor);
            trMsgLB.TextColor = Color.FromHex(App.strBarColor);
            trReloadBtn.BackgroundColor = Color.FromHex(App.strBarColor);

        }

        public static DataPollingPage GetInstance()
        {

            return _instance;

        }

        private async Task<bool> trIsPushEnabled()
        {

            return await Push.IsEnabledAsync();

        }

        /// <summary>
        /// Builds the payload from JSON-quoted keys and values joined with " : ", with pairs
        /// separated by commas, then schedules it. Example: {a: 1, b: x} gives "a" : "1","b" : "x",
        /// and null pairs give an empty payload.
        /// </summary>
        public void trGenerateLocalNotification(string strTitle, string strMsg, IDictionary<string, string> _keyValuePairs)
        {

            var lstTemp = new List<string>();

            if (_keyValuePairs != null)
            {

                foreach (string strKey in _keyValuePairs.Keys)
                {

                    lstTemp.Add(JsonConvert.ToString(strKey) + " : " + JsonConvert.ToString(_keyValuePairs[strKey]));

                }

            }

            var strData = string.Join(",", lstTemp);

			notificationManager.ScheduleNotification(strTitle, strMsg, strData);

        }

        /// <summary>
        /// Returns the App Center install ID as text, "nil" when it has no value, or "error" when
        /// the lookup throws; trPrepareOneSalesInfoPostData sends the result as optId.
        /// </summary>
        public async Task<string> trGetDevicePushId()
        {

            var strPushId = string.Empty;

            try
            {

                var appCenterInstallId = await AppCenter.GetInstallIdAsync();

                if (appCenterInstallId.HasValue)
                {

                    return appCenterInstallId.ToString();

                }
                else
                {

                    return "nil";

                }

            }
            catch (Exception e)
            {

                return "error";

            }

        }

        /// <summary>
        /// Asks for the phone permission only when it is not yet granted, then calls the platform
        /// IServiceImei whatever the answer was; any exception gives "error". The result is sent as
        /// ordId.
        /// </summary>
        public async Task<string> trGetDeviceIMEI()
        {

            try
            {

                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone) != PermissionStatus.Granted)
                {

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone);

                    if (results.ContainsKey(Permission.Phone))
                    {

                        var status = results[Permission.Phone];

                    }

                }

                var _serviceImei = DependencyService.Get<IServiceImei>();

                return _serviceImei.GetImei();

            }
            catch (Exception e)
            {

                return "error";

            }

        }

        /// <summary>
        /// Runs language, connectivity, subscription and advertisement checks, in that order. Every
        /// failure branch stops the indicator and shows the reload button, whose text
        /// trReloadBtn_Clicked uses to decide what to retry.
        /// </summary>
        private async Task trOnFormLoad()
        {

            trGetLang();

            if (CrossConnectivity.Current.IsConnected)
            {

                if (await trCheckForSubscription())
                {

                    await trGetAdv();

                    if (isAdvOK)
                    {

                        // Reached only when the subscription check passed and trGetAdv set
                        // isAdvOK.
                        trLoadLoginPage();


                    }
                    else
                    {

                        trMsgLB.Text = mivanor.AppResources.AppResources.UnknownError;

                        trLoadingIndicator.IsRunning = false;
                        trReloadBtn.Text = AppResources.AppResources.Reload;
                        // With Reload as its text, the button retries only the advertisement and
                        // database steps, not the subscription check.
                        trReloadBtn.IsVisible = true;

                    }

                }
                else
                {

                    // The message and button text stay as trCheckForSubscription left them.
                    trLoadingIndicator.IsRunning = false;
                    trReloadBtn.IsVisible = true;

                }

            }
            else
            {

                // With TryAgain as its text, the button reruns the whole trOnFormLoad once the
                // connection is back.
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(mivanor.AppResources.AppResources.DataConnection, ""));

                trLoadingIndicator.IsRunning = false;
                trReloadBtn.Text = AppResources.AppResources.TryAgain;
                trReloadBtn.IsVisible = true;

            }

        }

        /// <summary>
        /// Maps the stored code to a resource culture: "en" to en-US, "my" to ms and "ch" to
        /// zh-Hans. Any other stored code leaves the culture unchanged. When no code is stored, it
        /// saves "en" and uses en-US.
        /// </summary>
        public async void trGetLang()
        {

            string strLanguage;

            if (trTryGetCurrentLanguage(out strLanguage))
            {

                if (strLanguage == "en")
                {

                    AppResources.AppResources.Culture = new CultureInfo("en-US");

                }
                else if (strLanguage == "my")
                {

                    AppResources.AppResources.Culture = new CultureInfo("ms");

                }
                else if (strLanguage == "ch")
                {

                    AppResources.AppResources.Culture = new CultureInfo("zh-Hans");

                }

            }
            else
            {

                // Saving the default lets later starts take the stored-language branch.
                Application.Current.Properties.Add("Language", "en");

                AppResources.AppResources.Culture = new CultureInfo("en-US");

                await Application.Current.SavePropertiesAsync();

            }

        }

        /// <summary>
        /// Returns true only when a "Language" property exists and its text is not empty;
        /// strLanguage is empty whenever it returns false.
        /// </summary>
        public bool trTryGetCurrentLanguage(out string strLanguage)
        {

            strLanguage = string.Empty;

            if (Application.Current.Properties.TryGetValue("Language", out object lang))
            {

                strLanguage = lang.ToString();

                if (string.IsNullOrEmpty(strLanguage))
                {

                    return false;

                }
                else
                {

                    return true;

                }

            }
            else
            {

                return false;

            }

        }

        /// <summary>
        /// Clears the shared company, licence and key collections first, so a retry does not mix
        /// old and new data. It then sets the request fields, posts with 20 as the send argument
        /// and parses the reply. It returns true only when both the account and the licences are
        /// alive and the data has been stored.
        /// </summary>
        private async Task<bool> trCheckForSubscription()
        {

            vellaNixCore.dicComInfo.Clear();
            vellaNixCore.dicLicInfo.Clear();
            vellaNixCore.dicG1MkeyEacc_EW.Clear();
            vellaNixCore.dicG1MkeyEacc_CC.Clear();
            vellaNixCore.dicG1MkeyEacc_WebF.Clear();

            var strReturn = string.Empty;

            trMsgLB.Text = AppResources.AppResources.GatheringInformation;

            // trSendToG1Server reads these static fields as its request. trGetAdv reuses strMercId
            // without setting it, so it must run after this method.
            vellaNixCore.strMethod = "merc_midhid";
            vellaNixCore.strCCode = "G0001";
            vellaNixCore.strMercId = "YOUR_MERCHANT_ID";
            vellaNixCore.strMercHid = "YOUR_MERCHANT_HID";
            vellaNixCore.strRemark = string.Empty;
            vellaNixCore.strAction = "custGetOneSalesInfo";

            // Awaited before the send, because strRef3 must hold the encoded body when
            // trSendToG1Server reads it.
            vellaNixCore.strRef3 = await trPrepareOneSalesInfoPostData();

            // The send runs on a thread-pool thread. strReturn is assigned inside the lambda and
            // read only after the outer await completes.
            await Task.Run(async () => { strReturn = await vellaNixCore.trSendToG1Server(20); });

            if (trParseForOneSalesInfoReturn(strReturn, out clsOneSalesInfo _return))
            {
                // Any account status other than "alive" shows the server's txnMsg as the message.
                if (_return.accStatus == "alive")
                {

                    var strErrMsg = string.Empty;

                    // strErrMsg receives the last licence status, and that status is shown as the
                    // message when it is neither "alive" nor empty.
                    if (trProcessOneSalesInfo(_return, out strErrMsg))
                    {

                        return true;

                    } else
                    {

                        trMsgLB.Text = strErrMsg;
                        trReloadBtn.Text = AppResources.AppResources.CheckSubscriptionAgain;

                        return false;

                    }

                }
                else
                {

                    trMsgLB.Text = _return.txnMsg;
                    trReloadBtn.Text = AppResources.AppResources.CheckSubscriptionAgain;

                    return false;

                }

            }
            else
            {

                // A reply starting with "Error" shows Oops when strReqErr mentions "timed out",
                // and otherwise shows the reply itself. A reply that fails to deserialize without
                // that prefix leaves the message unchanged.
                if ((strReturn.StartsWith("Error")))
                {

                    if (vellaNixCore.strReqErr.Contains("timed out"))
                    {

                        trMsgLB.Text = mivanor.AppResources.AppResources.Oops;

                    } else
                    {

                        trMsgLB.Text = strReturn;

                    }                    
                    
                    trReloadBtn.Text = mivanor.AppResources.AppResources.TryAgain;

                }

                return false;

            }

        }

        /// <summary>
        /// Builds the JSON by joining quoted fragments, e.g.
        /// {"format":"json","txnAct":"verify","g1Mid":"&lt;mid&gt;","optId":"&lt;install
        /// id&gt;","ordId":"&lt;device id&gt;"}, then base64-encodes the whole string.
        /// </summary>
        private async Task<string> trPrepareOneSalesInfoPostData()
        {

            var lstValues = new List<string>();

            lstValues.Add("\"format\":\"json\"");

            lstValues.Add("\"txnAct\":\"verify\"");

            lstValues.Add("\"g1Mid\":\"" + vellaNixCore.strMercId + "\"");

            var strDeviceId = await trGetDevicePushId();

            lstValues.Add("\"optId\":\"" + strDeviceId + "\"");

            // strDeviceId is reused for the second identifier, so optId carries the install ID and
            // ordId carries the IMEI lookup result.
            strDeviceId = await trGetDeviceIMEI();
            
            lstValues.Add("\"ordId\":\"" + strDeviceId + "\"");

            return vellaNixCore.trEncodeToBase64("{" + string.Join(",", lstValues) + "}");

        }

        /// <summary>
        /// A reply starting with "Error" fails without parsing; otherwise success depends on
        /// whether Json.NET deserialization throws. On failure, Return is a fresh empty object.
        /// </summary>
        private bool trParseForOneSalesInfoReturn(string strInput, out clsOneSalesInfo Return)
        {

            Return = new clsOneSalesInfo();

            if (!strInput.StartsWith("Error"))
            {

                try
                {

                    Return = JsonConvert.DeserializeObject<clsOneSalesInfo>(strInput);

                    return true;

                }
                catch (Exception e)
                {

                    var strErr = "Error: Fail to parse one sales info return. " + e.Message;

                    return false;

                }

            }
            else
            {

                return false;

            }

        }

        /// <summary>
        /// Walks the licences in order, copies each one's URLs into sInfo and indexes it by name,
        /// so the last licence's status and URLs win. Example: statuses alive then expired give
        /// "expired" and false. With no licences the status stays empty, which counts as success.
        /// </summary>
        private bool trProcessOneSalesInfo(clsOneSalesInfo Info, out string strLicStatus)
        {

            strLicStatus = string.Empty;

            if (Info.licInfo != null)
            {
                foreach (clsLicInfo item in Info.licInfo)
                { 

                    strLicStatus = item.status;

                    sInfo.strUrlIos = item.urlIos;
                    sInfo.strUrlAnd = item.urlAnd;
                    sInfo.strUrlImg = item.urlPhoto;

					AddToLicInfoDic(vellaNixCore.dicLicInfo, item);
                }
            }

            // The contact text, merchant text, companies and keys are stored only when this check
            // passes.
            if (strLicStatus == "alive" || string.IsNullOrEmpty(strLicStatus))
            {

                sInfo.strCSWhatsApp = Info.csWhatsapp;
                sInfo.strCSCareline = Info.csCareline;
                sInfo.strMSHp1 = Info.msHp1;
                sInfo.strMSHp2 = Info.msHp2;
                sInfo.strMSHp1Name = Info.msHp1Name;
                sInfo.strMSHp2Name = Info.msHp2Name;
                sInfo.strMSEmail = Info.msEmail;
                sInfo.strMSBackground = Info.mercInfo1;
                sInfo.strMSMission = Info.mercInfo2;
                sInfo.strMSVision = Info.mercInfo3;
                sInfo.strMSSlogan = Info.mercInfo4;
                sInfo.strMSBizHours = Info.mercInfo5;
                sInfo.strMSServices = Info.mercInfo6;

                if (Info.compInfo != null)
                {
                    foreach (clsCompInfo item in Info.compInfo)
                    {
						AddToCompInfoDic(vellaNixCore.dicComInfo, item);
                    }
                }

                if (Info.g1MkeyEacc != null)
                {
                    foreach (clsG1MkeyEacc item in Info.g1MkeyEacc)
                    {
                       
                        AddToG1MkeyEaccDic(item);

                    }
                }

                return true;

            }
            else
            {

                return false;

            }
        }

        /// <summary>
        /// Skips null items and items with a null gId. The company whose gId equals the merchant ID
        /// sets the main company name. For duplicate gIds, the first item is kept.
        /// </summary>
        private static void AddToCompInfoDic(Dictionary<string, clsCompInfo> dic, clsCompInfo item)
        {
            if (item == null || item.gId == null) { return; }

            clsCompInfo _item = (clsCompInfo)item;

            if (_item.gId == vellaNixCore.strMercId)
            {

                sInfo.strMainCompanyName = _item.name;

            }

            if (!dic.ContainsKey(_item.gId))
            {

                dic.Add(_item.gId, _item);

            }
        }

        /// <summary>
        /// Keyed by name; items with a null name are dropped, and for a repeated name the first
        /// item is kept.
        /// </summary>
        private static void AddToLicInfoDic(Dictionary<string, clsLicInfo> dic, clsLicInfo item)
        {
            if (item == null || item.name == null) { return; }

            clsLicInfo _item = (clsLicInfo)item;

            if (!dic.ContainsKey(_item.name))
            {

                dic.Add(_item.name, _item);

            }
        }

        /// <summary>
        /// Puts each item into at most one collection, by priority: key first, then ccKey, then
        /// ccInfo. Example: key "" and ccKey "x" goes to the CC collection. An item whose three
        /// fields are all empty is ignored.
        /// </summary>
        private static void AddToG1MkeyEaccDic( clsG1MkeyEacc lstItem)
        {

            if (lstItem == null) { return; }

            if (!string.IsNullOrEmpty(lstItem.key))
            {

                vellaNixCore.dicG1MkeyEacc_EW.Add(lstItem.key);

                return;

            }

            if (!string.IsNullOrEmpty(lstItem.ccKey))
            {

                vellaNixCore.dicG1MkeyEacc_CC.Add(lstItem.ccKey);

                return;

            }

            if (!string.IsNullOrEmpty(lstItem.ccInfo))
            {

                vellaNixCore.dicG1MkeyEacc_WebF.Add(lstItem.ccInfo);

            }

        }

        /// <summary>
        /// Clears the four shared dictionaries, posts the download request with 15 as the send
        /// argument and sorts the items by category. proAccount keeps only its photo, and unknown
        /// categories are ignored. Sets isAdvOK, which callers read after awaiting.
        /// </summary>
        public async Task trGetAdv()
        {

            vellaNixCore.dicBanner.Clear();
            vellaNixCore.dicPromo.Clear();
            vellaNixCore.dicShop.Clear();
            vellaNixCore.dicMenu.Clear();

            var strReturn = string.Empty;

            // strMercId is not set here; it keeps the value trCheckForSubscription assigned.
            vellaNixCore.strAction = "custGetMercProductNews";
            vellaNixCore.strRemark = string.Empty;
            vellaNixCore.strRef3 = trPrepareAdvPostData();

            await Task.Run(async () => { strReturn = await vellaNixCore.trSendToG1Server(15); });

            if (trParseForAdvReturn(strReturn, out clsG1Adv _return))
            {

                if (_return.txnRes == "Success")
                {

                    // Items within a category are keyed by code in AddToAdvertisementDic, so a
                    // repeated code keeps its first item.
                    foreach (var item in _return.txnType)
                    {
                        if (item.category == "proBanner")
                        {

                            AddToAdvertisementDic(vellaNixCore.dicBanner, item);

                        }
                        else if (item.category == "proPromo")
                        {

                            AddToAdvertisementDic(vellaNixCore.dicPromo, item);

                        }
                        else if (item.category == "proShop")
                        {

                            AddToAdvertisementDic(vellaNixCore.dicShop, item);

                        }
                        else if (item.category == "proMenu")
                        {

                            AddToAdvertisementDic(vellaNixCore.dicMenu, item);

                        }
                        else if (item.category == "proAccount")
                        {

                            vellaNixCore.strProAccount = item.photo;

                        }

                    }

                    isAdvOK = true;

                }
                else
                {

                    isAdvOK = false;

                }

            }
            else
            {

                isAdvOK = false;

            }

        }

        /// <summary>
        /// Encodes {"txnAct":"download","format":"json","txnService":"all","g1Mid":"&lt;mid&gt;"}
        /// as base64.
        /// </summary>
        private string trPrepareAdvPostData()
        {

            List<string> lstValues = new List<string>();

            lstValues.Add("\"txnAct\":\"download\"");

            lstValues.Add("\"format\":\"json\"");

            lstValues.Add("\"txnService\":\"all\"");

            lstValues.Add("\"g1Mid\":\"" + vellaNixCore.strMercId + "\"");

            return vellaNixCore.trEncodeToBase64("{" + string.Join(",", lstValues) + "}");

        }

        /// <summary>
        /// Applies the same rules as trParseForOneSalesInfoReturn, but for clsG1Adv.
        /// </summary>
        private bool trParseForAdvReturn(string strInput, out clsG1Adv Return)
        {

            Return = new clsG1Adv();

            if (!strInput.StartsWith("Error"))
            {

                try
                {

                    Return = JsonConvert.DeserializeObject<clsG1Adv>(strInput);

                    return true;

                }
                catch (Exception e)
                {

                    return false;

                }

            }
            else
            {

                return false;

            }

        }

        /// <summary>
        /// Copies code, name, desc, category and key into a new clsG1AdvItem and attaches an
        /// ImageSource. When trBase64Check rejects the photo, braviNexClass.strImageNotFound is
        /// used instead. For a repeated code, the first item is kept.
        /// </summary>
        private static void AddToAdvertisementDic(Dictionary<string, clsG1AdvItem> dic, clsG1AdvItem item)
        {

            ImageSource imgSource;

            if (vellaNixCore.trBase64Check(item.photo))
            {

                // The stream factory captures item and decodes its photo each time the image
                // source is read, not when it is created.
                imgSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(item.photo)));

            }
            else
            {

                imgSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(braviNexClass.strImageNotFound)));

            }

            clsG1AdvItem _item = new clsG1AdvItem();

            _item.code = item.code;
            _item.name = item.name;
            _item.desc = item.desc;

            _item.category = item.category;
            _item.key = item.key;

            _item.image = imgSource;

            if (!dic.ContainsKey(_item.code))
            {

                dic.Add(_item.code, _item);

            }

        }

        /// <summary>
        /// Called only from the reload handler. It initializes the local database, then resets it.
        /// "Done" builds the categories and opens the main page. A product-data failure still opens
        /// the main page, but without categories. Any other result shows Reload.
        /// </summary>
        private async Task trInitDBAndStartPollData()
        {

            var strTemp = braviNexClass.trInitSqOkop();

            if (strTemp.Contains("Error"))
            {

                trLoadingIndicator.IsRunning = false;

                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(mivanor.AppResources.AppResources.Error, strTemp));

                trReloadBtn.Text = AppResources.AppResources.Reload;
                trReloadBtn.IsVisible = true;

            }
            else
            {

                strTemp = await braviNexClass.trResetOkopMainDB();

                if (strTemp.StartsWith("Done"))
                {

                    trGetCategoryGroup();

                    trLoadMainPage();

                }
                else if (strTemp.StartsWith("Error: Failed to get product data"))
                {

                    trLoadMainPage();

                }
                else
                {

                    trMsgLB.Text = mivanor.AppResources.AppResources.UnknownError;

                    trLoadingIndicator.IsRunning = false;
                    trReloadBtn.Text = AppResources.AppResources.Reload;
                    trReloadBtn.IsVisible = true;

                }

            }

        }

        /// <summary>
        /// Fetches products with an empty filter and records each category once, compared
        /// case-insensitively, with the photo from its first row. Example: rows Drinks, drinks,
        /// Food give Drinks and Food.
        /// </summary>
        private void trGetCategoryGroup()
        {

            string strResult = string.Empty;

            strResult = braviNexClass.trGetProductInfo("");

            var uniqCategory = new List<string>();

            if (strResult.Contains("Done"))
            {
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {

                    sqRowHash = braviNexClass.sqRowHash;

                    for (int i = 0; i < sqRowHash.Rows.Count; i++)
                    {

                        var strCat = sqRowHash.Rows[i]["category"].ToString();

                        // A linear search over the categories seen so far, comparing
                        // case-insensitively before the dictionary check in AddToCategoryDic.
                        if (!uniqCategory.Where(o => string.Equals(strCat, o, StringComparison.OrdinalIgnoreCase)).Any())
                        {

                            uniqCategory.Add(strCat);

                            AddToCategoryDic(vellaNixCore.SplashCategory, strCat, sqRowHash.Rows[i]["photo"].ToString());

                        }

                    }

                }

            }

        }

        /// <summary>
        /// Replaces an image that is not base64 with the placeholder. It adds to SplashCategory and
        /// SplashCategoryL together, and only for a new key, so the two stay in step. Neither
        /// collection is cleared here, so repeated runs keep earlier categories.
        /// </summary>
        private static void AddToCategoryDic(Dictionary<string, HomeCategoryCol> category, string strCategory, string strImage)
        {

            HomeCategoryCol tempCategory = new HomeCategoryCol();

            tempCategory.Category = strCategory;

            if (!vellaNixCore.trBase64Check(strImage)) { strImage = braviNexClass.strImageNotFound; }

            tempCategory.CatImage = strImage;

            if (!category.ContainsKey(tempCategory.Category))
            {

                category.Add(tempCategory.Category, tempCategory);

                vellaNixCore.SplashCategoryL.Add(strCategory);

            }

        }

        /// <summary>
        /// Pushes the main page modally inside a NavigationPage in the bar colors; the push task is
        /// not awaited.
        /// </summary>
        private void trLoadMainPage()
        {

            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });

        }

		private void trLoadLoginPage()
        {

            Navigation.PushModalAsync(new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });

        }

        /// <summary>
        /// The button's current text selects the retry. TryAgain and CheckSubscriptionAgain rerun
        /// trOnFormLoad. Reload fetches advertisements again if the last fetch failed, then starts
        /// the database step. Any other text leaves the indicator running and the button hidden.
        /// </summary>
        private async void trReloadBtn_Clicked(object sender, EventArgs e)
        {

            trLoadingIndicator.IsRunning = true;
            trReloadBtn.IsVisible = false;

            trMsgLB.Text = mivanor.AppResources.AppResources.GatheringInformation;

            if (CrossConnectivity.Current.IsConnected)
            {

                // The text is compared against resource strings in the current culture, the same
                // culture that set it.
                if (trReloadBtn.Text == AppResources.AppResources.TryAgain || trReloadBtn.Text == AppResources.AppResources.CheckSubscriptionAgain)
                {

                    await trOnFormLoad();

                }
                else if (trReloadBtn.Text == AppResources.AppResources.Reload)
                {

                    if (!isAdvOK)
                    {

                        await trGetAdv();

                        // The database step runs even if the repeated advertisement fetch fails
                        // again.
                        await trInitDBAndStartPollData();

                    }
                    else
                    {

                        await trInitDBAndStartPollData();

                    }

                }

            }
            else
            {

                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(mivanor.AppResources.AppResources.DataConnection, ""));

                trLoadingIndicator.IsRunning = false;

                trReloadBtn.Text = AppResources.AppResources.TryAgain;
                trReloadBtn.IsVisible = true;

            }

        }

        public bool IsOnline()
        {

            return CrossConnectivity.Current.IsConnected;

        }

        /// <summary>
        /// Reads "IsLoginOrNot", stored as id-;-password. With at least two parts it sets the
        /// shared user ID and password and returns true. Example: "u1-;-" gives id u1, and the
        /// password then comes from secure storage. A missing key or a missing separator returns
        /// false.
        /// </summary>
        public bool IsLoggedIn()
        {

            if (Application.Current.Properties.ContainsKey("IsLoginOrNot"))
            {

                object str = new object();

                Application.Current.Properties.TryGetValue("IsLoginOrNot", out str);

                var strUser = str.ToString();

                var strUserFinal = new string[] { };

                if (strUser.Contains("-;-"))
                {

                    strUserFinal = strUser.Split(new string[] { "-;-" }, StringSplitOptions.None);

                    if (strUserFinal.Length >= 2)
                    {

                        vellaNixCore.strUserId = strUserFinal[0];
                        // GetResult blocks the calling thread until SecureStorage returns the
                        // stored password.
                        vellaNixCore.strUserPass = string.IsNullOrEmpty(strUserFinal[1]) ? Xamarin.Essentials.SecureStorage.GetAsync("IsLoginOrNot").GetAwaiter().GetResult() : strUserFinal[1];

                        return true;

                    }

                }
                else
                {

                    return false;

                }

            }

            return false;

        }

    }
}
