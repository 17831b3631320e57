/*
 * Shows the client's contact details and lets the user dial, email, open a map or open social
 * pages. OnAppearing loads a Config through ConfigController and fills the labels. Every tap and
 * click handler reads the shared config field, so each relies on a load having finished. If
 * loading fails, the map and social buttons are disabled and the exception message is shown.
 */
using cyviDor.Controller;
using cyviDor.Model;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static cyviDor.Resources.AppResources;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
    {
        /// <summary>
        /// Assigned in OnAppearing; null until a load succeeds.
        /// </summary>
        public Config config;

        public AboutUsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, so config is fetched again each time the page is shown.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                config = await new ConfigController().GetConfigAsync();
                LbAddress.Text = config.Client.Address;
                LbSchedule.Text = config.Client.Schedule;
                SEmail.Text = config.Client.Email;
                SPhone.Text = config.Client.Phone;
                BMapAddress.IsEnabled = true;
                // Each social button is enabled separately: a null or empty Facebook link disables
                // only the Facebook button.
                IBFacebook.IsEnabled = !string.IsNullOrEmpty(config.Client.PageFacebook);
                IBInstagram.IsEnabled = !string.IsNullOrEmpty(config.Client.PageInstagram);
            }
            catch (Exception ex)
            {
                BMapAddress.IsEnabled = false;
                IBFacebook.IsEnabled = false;
                IBInstagram.IsEnabled = false;
                await DisplayAlert(MessageError, ex.Message, MessageOK);
            }
        }


        private void PhoneDialer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PhoneDialer.Open(config.Client.Phone);
            }
            catch (FeatureNotSupportedException)
            {
                // FeatureNotSupportedException means the device cannot dial, so a localized
                // message replaces the exception text.
                DisplayAlert(MessageError, MessageAboutUsPhoneError, MessageOK);
            }
            catch (Exception ex)
            {
                DisplayAlert(MessageError, ex.Message, MessageOK);
            }
        }

        private async void MapAddress_Clicked(object sender, EventArgs e)
        {
            // NavigationMode.None shows the location without starting directions.
            await Map.OpenAsync(config.Client.Latitud, config.Client.Longitud, new MapLaunchOptions
            {
                Name = config.Client.Name,
                NavigationMode = NavigationMode.None
            });
        }

        private async void SendEmail_Tapped(object sender, EventArgs e)
        {
            try
            {
                var to = new System.Collections.Generic.List<string>();
                to.Add(config.Client.Email);
                // Subject and body are empty, so the mail app opens with only the recipient filled
                // in.
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = "",
                    Body = "",
                    To = to
                });
            }
            catch (FeatureNotSupportedException ex)
            {
                await DisplayAlert(MessageError, ex.Message, MessageOK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(MessageError, ex.Message, MessageOK);
            }
        }

        private async void Facebook_Clicked(object sender, EventArgs e)
        {
            // iOS opens PageFacebookApple, while other platforms open PageFacebook.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                await Launcher.OpenAsync(new Uri(config.Client.PageFacebookApple));
            }
            else
            {
                await Launcher.OpenAsync(new Uri(config.Client.PageFacebook));
            }
        }

        private async void Instagram_Clicked(object sender, EventArgs e)
        {
            // The same Instagram link is used on every platform.
            await Launcher.OpenAsync(new Uri(config.Client.PageInstagram));
        }
    }
}
