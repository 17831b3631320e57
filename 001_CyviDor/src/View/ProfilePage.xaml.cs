/*
 * Shows a user's profile, lets them edit name and phone, pick a display language and save the
 * changes. The constructor that takes a User starts an async load of the config, which sets
 * rewards visibility and fills the fields. It then fills the language picker right away, so the
 * picker can be ready before the config arrives. Saving validates the user and sends it through
 * UserController. On success it applies the chosen language, replaces the main page, broadcasts
 * the user through MessagingCenter and pops this page.
 */
using cyviDor.Controller;
using cyviDor.Interfaces;
using cyviDor.Model;
using cyviDor.Resources;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        IAuth auth;
        public User user;
        public Config config;
        List<Language> languages;
        public Language SelectedLanguage;

        public List<Language> LanguagesList
        {
            get { return languages; }
            set
            {
                // Setting the same list again returns early, so no change notification is raised.
                if (Equals(LanguagesList, value))
                {
                    return;
                }

                languages = value;
                OnPropertyChanged("LanguagesList");
            }
        }

        public ProfilePage()
        {
            InitializeComponent();
        }

        public ProfilePage(User _user)
        {
            InitializeComponent();
            user = _user;
            auth = DependencyService.Get<IAuth>();
            LoadUserProfile();
            LoadLanguages();
        }

        private async void LoadUserProfile()
        {
            ConfigController configController = new ConfigController();
            config = await configController.GetConfigAsync();

            if (user != null)
            {
                // Rewards show only when the feature is on in config and active for this user.
                if (config.Rewards.RewardsEnabled && user.Rewards.Active)
                {
                    SLRewards.IsVisible = true;
                    // The displayed figure adds current and redeemed points, e.g. 120 current plus
                    // 30 redeemed shows 150.
                    int total = user.Rewards.TotalPoints + user.Rewards.RedeemedPoints;
                    points.Text = total.ToString();
                }
                else
                {
                    SLRewards.IsVisible = false;
                }

                LoadUser();
            }
            
            else
            {
                SLRewards.IsVisible = false;
                BSave.IsEnabled = false;
                BChangePassword.IsEnabled=false;
            }
        }

        private void LoadUser()
        {
            firstName.Text = user.FirstName;
            lastName.Text = user.LastName;
            phone.Text = user.Phone;
            email.Text = user.Email;
        }

        async void UpdateUser_Clicked(Object sender, EventArgs e)
        {
            UserController uc = new UserController();

            // Email is shown but not copied back, so edits to it are not saved.
            user.FirstName = firstName.Text;
            user.LastName = lastName.Text;
            user.Phone = phone.Text;
            UserValidator validator = new UserValidator(false);
            ValidationResult results = validator.Validate(user);
            if (results.IsValid)
            {
                UserResponse response = await uc.CreateUser(user);
                if (!response.IsError)
                {
                    // The language applies only after a successful save and only if the picker has
                    // a choice. It is stored under "Language" and set on both the thread UI
                    // culture and AppResources.
                    if (SelectedLanguage != null)
                    {
                        Preferences.Set("Language", SelectedLanguage.Code);                  
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(SelectedLanguage.Code);
                        AppResources.Culture = new System.Globalization.CultureInfo(SelectedLanguage.Code);
                    }

                    await DisplayAlert(AppResources.MessageSuccess, response.Response.ResponseMessage, AppResources.MessageOK);
                    // Built after the culture change, so the new page's resource strings use the
                    // chosen language.
                    Application.Current.MainPage = new MenuDetailPage(user);
                    MessagingCenter.Send<ProfilePage, User>(this, "User", user);
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(AppResources.MessageError, response.Message, AppResources.MessageOK);
                }
            }
            else
            {
                // Only the first validation error is shown.
                await DisplayAlert(AppResources.MessageError, results.Errors[0].ErrorMessage, AppResources.MessageOK);
            }
        }

        async void ChangePassword_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChangePasswordPage(user));
        }

        private void LoadLanguages()
        { 
            LanguagesList = new List<Language>();
            LanguagesList.Add(new Language(AppResources.LanguageEnglishCode, AppResources.LanguageEnglish));
            LanguagesList.Add(new Language(AppResources.LanguageSpanishCode, AppResources.LanguageSpanish));

            PkLanguages.ItemsSource = LanguagesList;
        }

        void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // The picker reports -1 when nothing is selected, which leaves the earlier choice in
            // place.
            if (selectedIndex != -1)
            {
                SelectedLanguage = (Language)picker.ItemsSource[selectedIndex];
            }
        }
    }
}
