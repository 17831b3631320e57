/*
 * Collects a party size and seating preferences for a waitlist entry at a given location, then
 * submits it. The constructor stores the location, ETA and user it is given. The add button checks
 * these and the form, builds a WaitList with one PartyList per ticked checkbox, and hands it to
 * WaitListController.saveWaitList. On a successful response the app's main page is replaced by the
 * waitlist detail page for that entry, while the close button pops the current modal page.
 */
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Util;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddWaitList : ContentPage
    {
        /// <summary>
        /// A null location is allowed at construction; the add handler checks it first and stops
        /// with an alert before anything else is built.
        /// </summary>
        Location location = null;
        public int eta;
        public User user = null;
        List<PartyList> partyLists = null;

        public AddWaitList(Location location, int eta, User user)
        {
            InitializeComponent();
            this.location = location;
            this.eta = eta;
            this.user = user;
            partyLists = new List<PartyList>();
        }

        private async void Button_ClickedAddList(object sender, EventArgs e)
        {
            WaitListController c = new WaitListController();
            WaitList waitList = new WaitList();
            if (location == null)
            {
                await DisplayAlert(AppResources.MessageFailed, AppResources.MessageErrorConfigLocations, AppResources.MessageOK);
                return;
            }
            
            // Only text made wholly of digits passes, so "4" or "0" is accepted while "-2", "3.5"
            // or " 4" show the quantity error.
            if (String.IsNullOrEmpty(quantityPeople.Text) || !Regex.IsMatch(quantityPeople.Text, @"^\d+$"))
            {
                await DisplayAlert(AppResources.MessageFailed, AppResources.MessageErrorQuantityPeople, AppResources.MessageOK);
                return;
            }
            
            waitList.User = user;
            waitList.WaitListDate = DateTime.Now;
            waitList.Eta = eta;
            waitList.QuantityPeople = int.Parse(quantityPeople.Text);
            // A new entry starts in the waitlist status, and its status-change time is set
            // alongside its creation time.
            waitList.Status = UtilConstants.STATUS_WAITLIST;
            waitList.Location = location;
            waitList.WaitListChangeDateStatus = DateTime.Now;

            PartyList partyList1;
            // The list is rebuilt on every click, so repeated taps do not carry over preferences
            // from an earlier attempt.
            partyLists = new List<PartyList>();
            // sw records whether any checkbox is ticked. Each of the six blocks below adds a
            // PartyList with a fixed id from "1" to "6" and a localized name, in checkbox order.
            // For example, ticking Highchair and Bar seating yields ids "2" and "5".
            bool sw = false;
            if (CBFirstAvaliable.IsChecked)
            {
                partyList1 = new PartyList();
                partyList1.PartyId = "1";
                partyList1.PartyName = AppResources.LbFirstAvailable;
                partyLists.Add(partyList1);
                sw = true;
            }
            if (CBHighchair.IsChecked)
            {
                partyList1 = new PartyList();
                partyList1.PartyId = "2";
                partyList1.PartyName = AppResources.LbHighchair;
                partyLists.Add(partyList1);
                sw = true;
            }
            if (CBBoothSeating.IsChecked)
            {
                partyList1 = new PartyList();
                partyList1.PartyId = "3";
                partyList1.PartyName = AppResources.LbBoothSeating;
                partyLists.Add(partyList1);
                sw = true;
            }
            if (CBOutdoorSeating.IsChecked)
            {
                partyList1 = new PartyList();
                partyList1.PartyId = "4";
                partyList1.PartyName = AppResources.LbOutdoorSeating;
                partyLists.Add(partyList1);
                sw = true;
            }
            if (CBBarSeating.IsChecked)
            {
                partyList1 = new PartyList();
                partyList1.PartyId = "5";
                partyList1.PartyName = AppResources.LbBarSeating;
                partyLists.Add(partyList1);
                sw = true;
            }
            if (CBHighTop.IsChecked)
            {
                partyList1 = new PartyList();
                partyList1.PartyId = "6";
                partyList1.PartyName = AppResources.LbHighTop;
                partyLists.Add(partyList1);
                sw = true;
            }
            // With no preference ticked, nothing is sent to the controller.
            if (!sw)
            {
                await DisplayAlert(AppResources.MessageFailed, AppResources.MessageErrorPartyList, AppResources.MessageError);
                return;
            }

            waitList.PartyList = partyLists;
            WaitListResponse waitListResponse = await c.saveWaitList(waitList);
            // Success means the response carries an Id longer than five characters; a null or
            // shorter Id shows the failure alert and keeps the user on this page.
            if (waitListResponse.Id != null && waitListResponse.Id.Length > 5)
            {
                await DisplayAlert(AppResources.LbConfigSave, AppResources.MessageAddWaitList, AppResources.MessageOK);
            }
            else {
                await DisplayAlert(AppResources.MessageFailed, AppResources.MessageConfigWaitListError, AppResources.MessageError);
                return;
            }
            // Assigning MainPage replaces the whole navigation stack instead of pushing a page,
            // and the detail page receives the locally built waitList rather than the response.
            Application.Current.MainPage = new MenuDetailPageWaitList(waitList);
        }

        private async void Button_ClickedClose(object sender, EventArgs e)
        {
            // Relies on this page having been shown modally on the main page's navigation.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void Party_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }
    }
}
