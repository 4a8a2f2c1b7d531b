/*
 * Lists every app language as a button whose CommandParameter carries that language's code, and
 * LanguageClicked reads the code back from the tapped button. Only when an ILocalize service is
 * registered does it switch the platform locale and the ResourceLoader culture together and then
 * broadcast "LocalizeUpdated".
 */
using System;
using System.Globalization;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Localize;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Screens.User
{
    // The app's languages, shown modally by the welcome page: choosing one stores it as
    // "AppLanguage", applies it and closes the page.
    public class LanguagesPage : SolmeVelPage
    {
        public LanguagesPage()
        {
            HasSlideMenu = false;
            Title = AppResources.SelectLanguage;
            var stack = new StackLayout { Padding = new Thickness(20) };
            foreach (var language in Languages.GetAppLanguages())
            {
                var button = new SolmeVelButton { Text = language.LanguageName, CommandParameter = language.LanguageCode };
                button.Clicked += LanguageClicked;
                stack.Children.Add(button);
            }
            Content = new ScrollView { Content = stack };
        }

        async void LanguageClicked(object sender, EventArgs e)
        {
            // The cast relies on the constructor storing LanguageCode, a string, as the
            // CommandParameter.
            var code = (string)((Button)sender).CommandParameter;
            LocalDBManager.Instance.SetDBSetting("AppLanguage", code);
            var localize = DependencyService.Get<ILocalize>();
            // Without a registered ILocalize the code is still saved and the page still closes,
            // but the culture is left unchanged.
            if (localize != null)
            {
                localize.SetLocale(new CultureInfo(code));
                ResourceLoader.Instance.SetCultureInfo(new CultureInfo(code));
                // Subscribers to LanguageChangeMessage, such as ChooseYourAppWorkoutPage, redo
                // their localized text on this message.
                MessagingCenter.Send(new LanguageChangeMessage(), "LocalizeUpdated");
            }
            await Navigation.PopModalAsync();
        }
    }
}
