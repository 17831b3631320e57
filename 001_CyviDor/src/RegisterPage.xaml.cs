/*
 * Runs account sign-up from a form. Field values are copied into a User and checked by a validator
 * and a password match. An auth account is then created and logged in to get a token, and a user
 * record is created through the controller, with reward points taken from fetched configuration.
 * If a step after the auth account exists fails, that account is deleted so the email can be
 * registered again. Navigation swaps this page out rather than pushing, so going back never
 * returns to the form.
 */
using System;
using System.Runtime.CompilerServices;
using cyviDor.Controller;
using cyviDor.Interfaces;
using cyviDor.Model;
using FluentValidation.Results;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using cyviDor.Resources;
using cyviDor.Util;

namespace cyviDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Resolved in the constructor through DependencyService; sign-up, login, sign-out and
        /// delete all go through it.
        /// </summary>
        IAuth auth = null;
        /// <summary>
        /// Holds the configuration from the most recent successful fetch during registration.
        /// </summary>
        public Config config;
        public RegisterPage()
        {
            InitializeComponent();
            auth = DependencyService.Get<IAuth>();
        }
        async void OnWelcomeClicked(object sender, EventArgs e)
        {
            // Inserting below this page and then popping leaves WelcomePage in this page's place
            // on the stack.
            Navigation.InsertPageBefore(new WelcomePage(), this);
            await Navigation.PopAsync();
         }
        async void OnRegisterClicked(object sender, EventArgs e)
        {
            // Disabling the button stops a second tap from starting a parallel sign-up; the early
            // return and the method's end both restore these controls.
            BtnRegister.IsEnabled = false;
            activityIndicator.IsRunning = true;
            var user = new User();
            var userController =  new UserController();
            var configController = new ConfigController();
            user.FirstName = firstName.Text;
            user.LastName = lastName.Text;
            // Trim is only called on non-empty text, so null or empty passes through unchanged for
            // the validator to report.
            user.Email = string.IsNullOrEmpty(email.Text)?email.Text:email.Text.Trim();
            user.Phone = phone.Text;
            user.Passwd = password.Text;
            var validator = new UserValidator(false);
            ValidationResult results = validator.Validate(user);
            if (results.IsValid)
            {
                // The null checks must come first because ValidatePassword calls Equals on its
                // first argument.
                if (password.Text == null || confirmPassword.Text == null || !ValidatePassword(password.Text, confirmPassword.Text))
                {
                    await DisplayAlert(AppResources.MessageCreateAccountError, AppResources.MessageCreateAccountErrorPassword, AppResources.MessageOK);
                    BtnRegister.IsEnabled = true;
                    activityIndicator.IsRunning = false;
                    return;
                }
                try
                {
                      // When sign-up returns false, no alert is shown and control falls through to
                      // re-enable the button.
                      if (await auth.SignUpWithEmailPassword(user.Email, password.Text)) {
                        string idToken = await auth.LoginWithEmailPassword(user.Email, password.Text);
                        if (idToken != "" )
                        {
                            // The token is stored in the application property dictionary before
                            // the controller calls below run.
                            Application.Current.Properties["AuthToken"] = idToken;    
                            try
                            {
                                //CheckStatus Config
                                config = await configController.GetConfigAsync() ;
                                // With rewards enabled, welcome enabled and PointsWelcome 50,
                                // TotalPoints becomes 50; with welcome off it is 0; with rewards
                                // off, user.Rewards is left as constructed.
                                if (config.Rewards.RewardsEnabled)
                                {
                                    user.Rewards.Active = true;
                                    user.Rewards.TotalPoints = (config.Rewards.RewardsWelcomeEnabled)?config.Rewards.PointsWelcome:0;
                                }
                                var response = await userController.CreateUser(user);
                                if (!response.IsError)
                                {
                                    // Signing out after the record exists means the user must log
                                    // in again from LoginPage.
                                    auth.SignOut();
                                    await DisplayAlert(AppResources.MessageCreateAccountConfirm, response.Response.ResponseMessage, AppResources.MessageOK);
                                    Navigation.InsertPageBefore(new LoginPage(), this);
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // The auth account is removed because no user record was
                                    // created for it.
                                    await auth.DeleteUser(user.Email, password.Text);
                                    await DisplayAlert(AppResources.MessageCreateAccountError, response.Message, AppResources.MessageOK);
                                }
                            }
                            catch(Exception ex)
                            {
                                await auth.DeleteUser(user.Email, password.Text);
                                await DisplayAlert(AppResources.MessageCreateAccountError, AppResources.MessageErrorSomething+"\n"+ex.Message, AppResources.MessageOK);
                            }
                        }
                        else
                        {
                            await auth.DeleteUser(user.Email, password.Text);
                            await DisplayAlert(AppResources.MessageCreateAccountError, AppResources.MessageErrorSomething, AppResources.MessageOK);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures in sign-up or login themselves, where no deletion is
                    // attempted.
                    await DisplayAlert(AppResources.MessageCreateAccountError, AppResources.MessageErrorSomething + "\n" + ex.Message, AppResources.MessageOK);
                }

            }
            else
            {
                // Only the first validation error is shown, so the user fixes one problem per
                // attempt.
                await DisplayAlert(AppResources.MessageError, results.Errors[0].ErrorMessage, AppResources.MessageOK);
            }
            BtnRegister.IsEnabled = true;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison, for example "Abc" against "abc" gives false; a
        /// null password throws.
        /// </summary>
        internal bool ValidatePassword(string password, string confirmPassword)
        {
            return password.Equals(confirmPassword);
        }

        /// <summary>
        /// Checks all four fields without stopping early, so every empty one is marked dark red at
        /// once. Non-empty fields are trimmed and reset to gray, and the method returns false if
        /// any field was empty.
        /// </summary>
        private bool ValidateUserToCreate()
        {
            bool isValid = true;
            if (String.IsNullOrEmpty(firstName.Text))
            {
                isValid = false;
                firstName.TextColor = firstName.PlaceholderColor = Color.DarkRed;
            }
            else
            {
                firstName.Text = firstName.Text.Trim();
                firstName.TextColor = firstName.PlaceholderColor = Color.Gray;

            }
            if (String.IsNullOrEmpty(lastName.Text))
            {
                isValid = false;
                lastName.TextColor = lastName.PlaceholderColor = Color.DarkRed;
            }
            else
            {
                lastName.Text = lastName.Text.Trim();
                lastName.TextColor = lastName.PlaceholderColor = Color.Gray;

            }
            if (String.IsNullOrEmpty(password.Text))
            {
                isValid = false;
                password.TextColor = password.PlaceholderColor = Color.DarkRed;
            }
            else
            {
                password.Text = password.Text.Trim();
                password.TextColor = password.PlaceholderColor = Color.Gray;
            }
            if (String.IsNullOrEmpty(confirmPassword.Text))
            {
                isValid = false;
                confirmPassword.TextColor = confirmPassword.PlaceholderColor = Color.DarkRed;
            }
            else
            {
                confirmPassword.Text = confirmPassword.Text.Trim();
                confirmPassword.TextColor = confirmPassword.PlaceholderColor = Color.Gray;
            }
            return isValid;
        }

    }

}
