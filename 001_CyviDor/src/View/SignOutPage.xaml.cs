/*
 * Signs the user out as soon as the page appears: it logs out of the Google and Facebook clients,
 * then asks the platform auth service to sign out. Only when that succeeds does it clear the
 * stored login entries and restart navigation at a welcome page. Any exception is shown as an
 * alert.
 */
using System;
using cyviDor.Interfaces;
using cyviDor.Resources;
using Plugin.FacebookClient;
using Plugin.GoogleClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignOutPage : ContentPage
    {
        private IAuth auth;
        public SignOutPage()
        {
            InitializeComponent();
            auth = DependencyService.Get<IAuth>();
        }

        protected override async void OnAppearing()
        {
            try
            {
                CrossGoogleClient.Current.Logout();
                CrossFacebookClient.Current.Logout();
                // A false result leaves the stored entries and the current page as they are, with
                // no message.
                if (auth.SignOut())
                {
                    Xamarin.Essentials.SecureStorage.Remove("loginPass");
                    Xamarin.Essentials.SecureStorage.Remove("SignInSocial");
                    Xamarin.Essentials.SecureStorage.Remove("LoginUser");
                    Application.Current.MainPage = new NavigationPage(new WelcomePage());
                    await Navigation.PopAsync();
                }
            }
            catch (Exception err)
            {
                // This also catches failures from the social logouts, which run before the auth
                // sign-out.
                await DisplayAlert(AppResources.MessageError, err.Message, AppResources.MessageOK);
            }
        }
    }
}
