/*
 * Lets the user pick one of three languages with checkboxes that behave as a single choice. On
 * construction it reads the current code ("en", "my" or "ch") from the DataPollingPage instance,
 * keeps it in strCurLang and ticks the matching box. Ticking a different box clears the others and
 * asks for confirmation. On yes, the code is saved in the application properties under "Language"
 * and a new DataPollingPage is pushed modally. On no, the boxes go back to the language in
 * strCurLang.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor.AppResources;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms.Internals;
using Plugin.Share;
using Plugin.Toast;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguagePage : ContentPage
    {
        /// <summary>
        /// Last confirmed language code. It stays empty if the lookup fails, and then
        /// trBackToPrevious ticks nothing.
        /// </summary>
        string strCurLang = string.Empty;

        public LanguagePage()
        {
            InitializeComponent();

            // The returned code is ignored; the call is made for its side effects on strCurLang
            // and the checkboxes.
            trGetCurrentLanguage();

        }

        string trGetCurrentLanguage()
        {
            // Returns "Error" when the lookup fails or yields an unknown code, and no box is
            // ticked in either case.
            if (DataPollingPage.GetInstance().trTryGetCurrentLanguage(out string strResult))
            {
                // Set before any box is ticked, because ticking can raise CheckedChanged, and the
                // handler then sees the same code and skips the prompt.
                strCurLang = strResult;

                if (strResult == "en")
                {
                    trEnglishCB.IsChecked = true;

                    return strResult;
                }
                else if (strResult == "my")
                {
                    trMalayCB.IsChecked = true;

                    return strResult;
                }
                else if (strResult == "ch")
                {
                    trChineseCB.IsChecked = true;

                    return strResult;
                }
                else
                {
                    // should not come to here.
                    return "Error";
                }
            }
            else
            {
                // Error
                return "Error";
            }
        }

        async void TrEnglishCB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires on unticking too, and only the ticked case acts. Clearing the
            // other boxes re-enters their handlers, which return at once because those boxes are
            // now unchecked.
            if (trEnglishCB.IsChecked)
            {
                trMalayCB.IsChecked = false;
                trChineseCB.IsChecked = false;

                // Ticking the language already in use stops here, with no prompt.
                if (strCurLang != "en")
                {
                    bool answer = await DisplayAlert(AppResources.AppResources.ChangeLanguage, AppResources.AppResources.ChangeLanguageDes + " " + AppResources.AppResources.English + "?", "Yes", "No");
                    if (answer)
                    {
                        // Saved before the new DataPollingPage is pushed.
                        trEditCurrentLanguage("en");

                        await Navigation.PushModalAsync(new NavigationPage(new DataPollingPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
                    }
                    else
                    {
                        // Re-ticks the box for strCurLang. That box's handler then finds its code
                        // equal to strCurLang and does not prompt again.
                        trBackToPrevious();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the English handler, for the code "my".
        /// </summary>
        async void TrMalayCB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (trMalayCB.IsChecked)
            {
                trEnglishCB.IsChecked = false;
                trChineseCB.IsChecked = false;

                if (strCurLang != "my")
                {
                    bool answer = await DisplayAlert(AppResources.AppResources.ChangeLanguage, AppResources.AppResources.ChangeLanguageDes + " " + AppResources.AppResources.Malay + "?", "Yes", "No");
                    if (answer)
                    {
                        trEditCurrentLanguage("my");

                        await Navigation.PushModalAsync(new NavigationPage(new DataPollingPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
                    }
                    else
                    {
                        trBackToPrevious();
                    }
                }

            }
        }

        /// <summary>
        /// Same flow as the English handler, for the code "ch".
        /// </summary>
        async void TrChineseCB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (trChineseCB.IsChecked)
            {
                trEnglishCB.IsChecked = false;
                trMalayCB.IsChecked = false;

                if (strCurLang != "ch")
                {
                    bool answer = await DisplayAlert(AppResources.AppResources.ChangeLanguage, AppResources.AppResources.ChangeLanguageDes + " " + AppResources.AppResources.Chinese + "?", "Yes", "No");
                    if (answer)
                    {
                        trEditCurrentLanguage("ch");

                        await Navigation.PushModalAsync(new NavigationPage(new DataPollingPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
                    }
                    else
                    {
                        trBackToPrevious();
                    }
                }
            }
        }

        void trEditCurrentLanguage(string strLang)
        {
            // Updated first, so later handlers compare against the new choice.
            strCurLang = strLang;

            if (Application.Current.Properties.ContainsKey("Language"))
            {
                Application.Current.Properties["Language"] = strLang;
            }
            else
            {
                Application.Current.Properties.Add("Language", strLang);
            }

            // Not awaited, so the caller pushes the next page without waiting for the save to
            // finish.
            Application.Current.SavePropertiesAsync();
        }

        void trBackToPrevious()
        {
            // An unknown or empty strCurLang matches no branch and leaves the boxes unchanged.
            if (strCurLang == "en")
            {
                trEnglishCB.IsChecked = true;
                trMalayCB.IsChecked = false;
                trChineseCB.IsChecked = false;
            }
            else if (strCurLang == "my")
            {
                trEnglishCB.IsChecked = false;
                trMalayCB.IsChecked = true;
                trChineseCB.IsChecked = false;
            }
            else if (strCurLang == "ch")
            {
                trEnglishCB.IsChecked = false;
                trMalayCB.IsChecked = false;
                trChineseCB.IsChecked = true;
            }
        }

    }
}
