using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.View
{
    // Shown at start when the web API knows the person App looks up; this phone has no
    // fingerprint reader, so signing in goes on with email and password.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginWithFingerpringPage : ContentPage
    {
        public LoginWithFingerpringPage()
        {
            InitializeComponent();
        }

        void LogInWithEmail_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
