/*
 * Shows the photos of one cart item as a collection, and opens a tapped photo full-size in an
 * overlay with the navigation bar hidden until the close control is tapped. The view model decodes
 * the item's photo list into key and quantity pairs and makes sure the shared photo cache in
 * vellaNixCore is filled from the server. It then builds one Photo per key found in that cache,
 * using the cached base64 image. Server requests go through static fields on vellaNixCore that are
 * set before each send.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPreviewCollectionPage : ContentPage
    {        
        public PhotoPreviewCollectionPage(Class.CartItem item)
        {
            InitializeComponent();
            Title = item.CartCode + ", " + item.CartName;
            BindingContext = new PhotoPreviewViewModel(item);	    
            
            // The close tap undoes what the selection handler does: it shows the navigation bar
            // again and hides the overlay.
            TapGestureRecognizer gsClosePopup = new TapGestureRecognizer();            
            trClosePopupIV.GestureRecognizers.Add(gsClosePopup);
            gsClosePopup.Tapped += (e, i) =>
            {
                NavigationPage.SetHasNavigationBar(this, true);
                trImageView.IsVisible = false;
            };
        }

        private void trPhotoCV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The overlay is made visible before the null check, so an empty selection also sets
            // it visible.
            trImageView.IsVisible = true;

            var photo = e.CurrentSelection.FirstOrDefault() as Class.Photo;
            if (photo == null)
            {
                return;
            }

            NavigationPage.SetHasNavigationBar(this, false);
            trImageIV.Source = photo.Image;
            try
            {
                // Clearing the selection lets the same photo be tapped again, because
                // SelectionChanged only fires on a change. Clearing re-enters this handler with an
                // empty selection, which returns at the null check.
                if (trPhotoCV.SelectedItem != null)
                {
                    trPhotoCV.SelectedItem = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public class PhotoPreviewViewModel
    {
        public System.Collections.ObjectModel.ObservableCollection<Class.Photo> PhotoCol { get; set; }

        /// <summary>
        /// Both paper values are kept for trGetPhoto, which copies them into every Photo it adds to
        /// the shared cache.
        /// </summary>
        string _strPaperSize, _strPaperType = string.Empty;
        public PhotoPreviewViewModel(Class.CartItem item)
        {
            PhotoCol = new System.Collections.ObjectModel.ObservableCollection<Class.Photo>();

            _strPaperSize = item.CartCode;
            _strPaperType = item.CartName;
            // This call is not awaited, so the constructor returns before any photos are added.
            // PhotoCol's change notifications update the view as entries arrive.
            trLoadPhotoCol();

            // The shared photo cache is fetched once, and waited for, when it is null or empty;
            // the keys are then looked up in it, and keys not found in it are skipped.
            async void trLoadPhotoCol()
            {
                if (vellaNixCore.vellaNixCore.dicPhoto == null || vellaNixCore.vellaNixCore.dicPhoto.Count <= 0)
                {
                    await trGetPhoto();
                }

                if (trParseJson(item.CartPhotoLstJson, out Dictionary<string, string> outDic))
                {
                    foreach (var photoQty in outDic)
                    {
                        string key = photoQty.Key;
                        // When the quantity text does not parse, value stays 0.
                        int.TryParse(photoQty.Value, out int value);

                        if (vellaNixCore.vellaNixCore.dicPhoto.TryGetValue(key, out Class.Photo cachedPhoto))
                        {
                            string strImage = cachedPhoto.strImage;
                            // Invalid base64 is replaced by the placeholder image, so
                            // Convert.FromBase64String in the stream factory below does not throw.
                            if (!vellaNixCore.vellaNixCore.trBase64Check(strImage))
                            { strImage = braviNexClass.strImageNotFound; }

                            PhotoCol.Add(new Class.Photo()
                            {
                                Image = Xamarin.Forms.ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(strImage))),
                                ordered = value
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the base64 input and wraps it in brackets, so a single object and a list of
        /// objects both parse as a JSON array. For example, the decoded text {"A1":"2"} becomes
        /// [{"A1":"2"}] and yields A1 → "2". Any parse error, any element that is not an object, or
        /// a repeated key (Dictionary.Add throws) returns false, and the caller then adds nothing.
        /// </summary>
        private static bool trParseJson(string strInput, out Dictionary<string, string> Return)
        {
            strInput = vellaNixCore.vellaNixCore.trDecodeFromBase64(strInput);
            Return = new Dictionary<string, string>();
            if (!strInput.StartsWith("["))
            {
                strInput = "[" + strInput;
            }
            if (!strInput.EndsWith("]"))
            {
                strInput += "]";
            }
            try
            {
                JArray jArray = JArray.Parse(strInput);
                foreach (JToken jItem in jArray)
                {
                    foreach (var jObj in (JObject)jItem)
                    {
                        var jKey = jObj.Key;
                        var jValue = jObj.Value.ToString();
                        Return.Add(jKey, jValue);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        async Task trGetPhoto()
        {
            string strReturn = string.Empty;

            InteractiveAlert.InteractiveAlertConfig loadingConfig = braviNexClass.trShowLoadingAlert("Getting Photo...", "");
            var alert = braviNexClass.trShowInteractive(loadingConfig);
            // The cache count is checked again here, so the server is only asked when the cache is
            // still empty.
            if (vellaNixCore.vellaNixCore.dicPhoto.Count <= 0)
            {
                // The request parameters are set as shared static fields just before
                // trSendToG1Server. The call runs on a thread-pool thread.
                await Task.Run(async () =>
                {
                    vellaNixCore.vellaNixCore.strAction = "custGetMercProductListSlave";
                    vellaNixCore.vellaNixCore.strRemark = vellaNixCore.vellaNixCore.strMercId;
                    vellaNixCore.vellaNixCore.strRef3 = vellaNixCore.vellaNixCore.strUserId;
                    strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(30);
                });

                // Only a reply starting with "Done" is parsed from strListData. Any other reply is
                // shown as the text of an error alert.
                if (strReturn.StartsWith("Done"))
                {
                    if (vellaNixCore.vellaNixCore.strListData.Count > 0)
                    {
                        string jAutoId = string.Empty;
                        string jImg = string.Empty;

                        foreach (string v in vellaNixCore.vellaNixCore.strListData)
                        {
                            string[] jRtn = v.Split(new char[] { '|' });
                            // Each row is split on '|' and must have at least 19 fields. Field 2
                            // is the cache key and field 18 is the base64 image.
                            if (jRtn.Count() > 18)
                            {
                                jAutoId = jRtn[2];
                                jImg = jRtn[18];

                                vellaNixCore.vellaNixCore.dicPhoto.Add(jAutoId, new Class.Photo()
                                {
                                    id = jAutoId,
                                    strImage = jImg,
                                    ordered = 0,
                                    strPaperSize = _strPaperSize,
                                    strPaperType = _strPaperType
                                });
                            }
                        }
                    }
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                }
            }
            // The loading alert is closed after either the success path or the error alert.
            alert.Dispose();
        }
    }
}
