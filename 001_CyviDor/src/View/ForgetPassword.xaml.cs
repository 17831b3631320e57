/*
 * Sends a password-reset request for the entered email through the auth service resolved at
 * construction; on success it confirms and swaps itself for the login page, otherwise it shows an
 * error alert.
 */
using System;
using cyviDor.Interfaces;
using cyviDor.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPassword : ContentPage
    {
        IAuth auth;
        public ForgetPassword()
        {
            InitializeComponent();

            auth = DependencyService.Get<IAuth>();
        }

        async void OnForgotPasswordClicked(object sender, EventArgs e)
        {
            try
            {
                // Null or whitespace-only input skips the service call and falls through to the
                // error alert.
                bool sent = email.Text != null && !email.Text.Trim().Equals("");
                if (sent)
                    sent = await auth.UserChangePassword(email.Text.Trim());

                if (sent)
                {
                    await DisplayAlert(AppResources.MessageForgetEmail, AppResources.MessageForgetEmailConfirmation, AppResources.MessageOK);
                    // Inserting the login page beneath this one and then popping leaves login in
                    // its place, so Back cannot return here.
                    Navigation.InsertPageBefore(new LoginPage(), this);
                    await Navigation.PopAsync();
                    return;
                }

                await DisplayAlert(AppResources.MessageForgetEmail, AppResources.MessageForgetEmailError, AppResources.MessageOK);
            }
            catch (Exception err)
            {
                await DisplayAlert(AppResources.MessageForgetEmail, err.Message, AppResources.MessageOK);
            }
        }
    }
}
