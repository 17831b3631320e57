/*
 * Lets the given user change their password: the constructor shows the e-mail and gets the
 * registered IAuth implementation, and the button handler checks the fields, calls
 * IAuth.ChangePassword, and only on the exact result "OK" drops the saved login password and
 * restarts at the login page; any other result or exception ends in an error alert.
 */
using System;
using cyviDor.Interfaces;
using cyviDor.Model;
using cyviDor.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        IAuth auth;
        User user;

        public ChangePasswordPage(User _user)
        {
            InitializeComponent();

            user = _user;
            email.Text = user?.Email;
            auth = DependencyService.Get<IAuth>();
        }

        async void OnChangePasswordClicked(object sender, EventArgs e)
        {
            try
            {
                // A new password such as "abc12" (5 characters) fails here, as does a confirmation
                // that differs; no request is sent then.
                if (string.IsNullOrEmpty(oldPassword.Text) || string.IsNullOrEmpty(newPassword.Text) || newPassword.Text.Length < 6 || !newPassword.Text.Equals(confirmPassword.Text))
                {
                    await DisplayAlert(AppResources.MessageError, AppResources.MessageChangePasswordError, AppResources.MessageOK);
                    return;
                }

                // The button stays off during the call; the catch turns it on again if
                // ChangePassword throws.
                BChangePassword.IsEnabled = false;
                string result = await auth.ChangePassword(oldPassword.Text, newPassword.Text);
                BChangePassword.IsEnabled = true;

                if (result == "OK")
                {
                    SecureStorage.Remove("loginPass");
                    await DisplayAlert(AppResources.LbChangePassword, AppResources.MessageChangePasswordConfirm, AppResources.MessageOK);
                    // The whole navigation stack is replaced, so there is no way back to this
                    // page.
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    return;
                }

                await DisplayAlert(AppResources.MessageError, AppResources.MessageChangePasswordFailed, AppResources.MessageOK);
            }
            catch (Exception err)
            {
                BChangePassword.IsEnabled = true;
                await DisplayAlert(AppResources.MessageError, err.Message, AppResources.MessageOK);
            }
        }
    }
}
