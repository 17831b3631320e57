/*
 * Shows wait-list entries in two groups, in progress and completed, and counts today's open
 * entries for one phone number to show a wait estimate. OnAppearing reloads the grouped list, then
 * resolves the location from the client config, then enables or disables the add button from that
 * location's wait-list flag, and last recomputes the count and ETA labels. The waitList field is
 * shared state: it carries the user and location to the locations page and the add modal, and its
 * user's phone selects today's entries. Cancel, add and filter actions each end by recomputing
 * today's count and ETA.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Resources;
using albeVik.Model;
using Xamarin.Forms;

namespace cyviDor.View
{
    public partial class TabWaitList : ContentPage
    {
        /// <summary>
        /// Filter flags chosen in FilterStatusWaitList; only canceled is read here, to decide
        /// whether cancelled entries join today's results. The constructors that take arguments
        /// leave it null until LoadWaitListsDateNow creates it.
        /// </summary>
        public StatusWaitList statusWaitList;
        public string colorFilter = Util.UtilConstants.COLOR_WAITLIST_STATUS_DEFAULT;
        ObservableCollection<WaitListState> _waitListArray;
        /// <summary>
        /// Raises OnPropertyChanged only when a different instance is assigned; refreshData assigns
        /// a new collection each time, so each refresh raises it.
        /// </summary>
        ObservableCollection<WaitListState> waitListArray
        {
            get
            {
                return _waitListArray;
            }
            set
            {
                if (Equals(waitListArray, value))
                    return;

                _waitListArray = value;
                OnPropertyChanged(nameof(waitListArray));
            }
        }
        public Model.User user;
        public Config configClient;
        WaitList waitList;
        public int quantityPeople;
        public int numberOfPeople;
        /// <summary>
        /// Estimated wait computed by LoadWaitListsDateNow and passed to the AddWaitList modal.
        /// </summary>
        public int eta;
        public TabWaitList()
        {
            if (waitList == null)
            {
                waitList = new WaitList();
                // These handlers run later, when MenuDetailPageWaitList sends "User" or
                // "WaitList"; a User message updates only the user field, not waitList.User.
                MessagingCenter.Subscribe<MenuDetailPageWaitList, Model.User>(this, "User", async (sender, arg) =>
                {
                    user = arg;
                });
                waitList.User = user;
                MessagingCenter.Subscribe<MenuDetailPageWaitList, WaitList>(this, "WaitList", async (sender, arg) =>
                {
                    waitList = arg;
                });
            }
            Device.SetFlags(new string[] { "Expander_Experimental" });
            InitializeComponent();
            // Only this constructor creates statusWaitList up front.
            statusWaitList = new StatusWaitList(false, false, false);
        }

        public TabWaitList(Model.User _user)
        {
            user = _user;
            waitList = new WaitList();
            waitList.User = _user;
            Device.SetFlags(new string[] { "Expander_Experimental" });
            InitializeComponent();
        }
        public TabWaitList(WaitList waitlist)
        {
            waitList = waitlist;
            user = waitList.User;
            Device.SetFlags(new string[] { "Expander_Experimental" });
            InitializeComponent();
            // Sends the wait list to any subscriber of "WaitList" messages whose sender type is
            // TabWaitList.
            MessagingCenter.Send(this, "WaitList", waitList);
        }

        /// <summary>
        /// LoadLocations must finish before validateFields, which reads the resolved location's
        /// flag; validateFields is async void and not awaited, so its alert can appear while
        /// today's data loads.
        /// </summary>
        protected async override void OnAppearing()
        {
            ListViewWaitList.IsRefreshing = true;
            await refreshData();
            ListViewWaitList.IsRefreshing = false;
            await LoadLocations();
            validateFields();
            await LoadWaitListsDateNow();
        }

        async void validateFields()
        {
            if (waitList.Location != null && (!waitList.Location.waitListAppEnabled))
            {
                await DisplayAlert(AppResources.MessageNo, AppResources.MessageConfigErrorWaitList, AppResources.MessageOK);
                btnAddWaitList.IsEnabled = false;
            }
            else
            {
                btnAddWaitList.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns false when the page has no user; otherwise compares emails exactly,
        /// case-sensitive, and throws if the page user's Email is null.
        /// </summary>
        bool canEdit(Model.User u)
        {
            return user!=null && user.Email.Equals(u.Email);
        }
        bool waitListFromUser(Model.User u)
        {
            return user != null && user.Email.Equals(u.Email);
        }

        /// <summary>
        /// Splits all entries into in-progress (empty or notified status) and completed (any other
        /// status), each newest first. With SwitchMyWaitList on, only the page user's entries are
        /// kept. Edit is set only for in-progress items.
        /// </summary>
        private async Task refreshData()
        {
            WaitListController controller = new WaitListController();
            var items = await controller.GetWaitListsAll();
            this.waitListArray = new ObservableCollection<WaitListState>();

            var arrived = new WaitListState(AppResources.LbReorderInProgress);
            foreach (var item in items.FindAll(item => string.IsNullOrEmpty(item.Status) || item.Status.Equals(Util.UtilConstants.STATUS_NOTIFIED_WAITLIST)).OrderByDescending(item => item.WaitListDate))
            {
                if (!SwitchMyWaitList.IsToggled || waitListFromUser(item.User))
                {
                    item.Progress = calcProgress(item.Status);
                    item.Edit = canEdit(item.User);
                    arrived.Add(item);
                }
            }
            waitListArray.Add(arrived);

            var noArrived = new WaitListState(AppResources.LbReorderCompleted);
            foreach (var item in items.FindAll(item => !string.IsNullOrEmpty(item.Status) && !item.Status.Equals(Util.UtilConstants.STATUS_NOTIFIED_WAITLIST)).OrderByDescending(item => item.WaitListDate))
            {
                if (!SwitchMyWaitList.IsToggled || waitListFromUser(item.User))
                {
                    item.Progress = calcProgress(item.Status);
                    noArrived.Add(item);
                }
            }
            waitListArray.Add(noArrived);
            ListViewWaitList.ItemsSource = this.waitListArray;
        }
        private async void SwitchMyWaitListChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ListViewWaitList.IsRefreshing = true;
            await refreshData();
            ListViewWaitList.IsRefreshing = false;
        }
        private async void ListViewWaitList_Refreshing(object sender, EventArgs e)
        {
            ListViewWaitList.IsRefreshing = true;
            await refreshData();
            ListViewWaitList.IsRefreshing = false;
        }

        /// <summary>
        /// Maps status to a progress fraction: empty gives 0.1, notified 0.5, seated 1, anything
        /// else such as cancelled 0. The in-progress group therefore shows only 0.1 or 0.5.
        /// </summary>
        double calcProgress(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                return 0.1;
            }
            if (state == Util.UtilConstants.STATUS_NOTIFIED_WAITLIST)
            {
                return 0.5;
            }
            if (state == Util.UtilConstants.STATUS_SEATED_WAITLIST)
            {
                return 1;
            }
            return 0.0;
        }

        /// <summary>
        /// Fetches today's entries by the FORMAT_DATE string and orders them by time of day, latest
        /// first. Entries whose user phone matches waitList.User.Phone are copied into responses.
        /// </summary>
        private async Task LoadWaitListsDateNow()
        {
            try
            {
                WaitListController controller = new WaitListController();
                DateTime dateValidation = DateTime.Now;
                var date = dateValidation.ToString(Util.UtilConstants.FORMAT_DATE);
                var items = await controller.GetWaitListsDateAsync(date);
                List<ResponseWaitList> waitListResponse = new List<ResponseWaitList>();
                ResponseWaitList responseWaitList = new ResponseWaitList();
                List<WaitList> waitLists = items.OrderByDescending(item => item.WaitListDate.TimeOfDay).ToList();
                var number_of_people = 0;
                foreach (WaitList w in waitLists)
                {
                    responseWaitList = new ResponseWaitList();
                    //Filter phone client is equals to waitList phone
                    if (w != null && w.User != null && w.User.Phone.Equals(waitList.User.Phone))
                    {
                        responseWaitList.Id = w.Id;
                        responseWaitList.Eta = w.Eta;
                        responseWaitList.QuantityPeople = w.QuantityPeople;
                        responseWaitList.User = w.User;
                        responseWaitList.Status = w.Status;
                        responseWaitList.WaitListChangeDateStatus = w.WaitListChangeDateStatus;
                        if (statusWaitList == null)
                        {
                            statusWaitList = new StatusWaitList(false, false, false);
                        }
                        // Open entries, meaning not cancelled, notified or seated, get the default
                        // color and are the only ones counted.
                        if (!string.Equals(w.Status, Util.UtilConstants.STATUS_CANCELLED_WAITLIST) && !string.Equals(w.Status, Util.UtilConstants.STATUS_NOTIFIED_WAITLIST) && !string.Equals(w.Status, Util.UtilConstants.STATUS_SEATED_WAITLIST))
                        {
                            responseWaitList.colorFilter = Util.UtilConstants.COLOR_WAITLIST_STATUS_DEFAULT;
                            waitListResponse.Add(responseWaitList);
                            number_of_people++;
                        }
                        // Cancelled entries are listed only when the filter's canceled flag is on,
                        // and never add to the count.
                        if (statusWaitList.canceled && string.Equals(w.Status, Util.UtilConstants.STATUS_CANCELLED_WAITLIST))
                        {
                            responseWaitList.colorFilter = Util.UtilConstants.COLOR_WAITLIST_STATUS_CACELLED;
                            waitListResponse.Add(responseWaitList);
                        }
                    }
                }

                // With no entries today the default ETA constant is used. Otherwise the last item
                // in the latest-first order (the earliest of all today's entries, not only
                // matching ones) supplies the per-person ETA, with 0 replaced by the constant.
                // Example: Eta 10 and 3 open entries give 30; entries present but none open give
                // 0.
                if (waitLists.Count <= 0)
                {
                    eta = Util.UtilConstants.ETA;
                }
                else
                {
                    // This local shadows the waitList field.
                    WaitList waitList = waitLists.LastOrDefault();
                    if (waitList.Eta == 0)
                    {
                        waitList.Eta = Util.UtilConstants.ETA;
                    }
                    eta = waitList.Eta * number_of_people;
                }
                this.numberOfPeople = number_of_people;
                lblEta.Text = eta.ToString();
                lblNumberofPeoble.Text = numberOfPeople.ToString();

                // The first response entry carries the total ETA.
                if (numberOfPeople > 0 && waitListResponse.Count > 0)
                {
                    waitListResponse.FirstOrDefault().Eta = eta;
                }
            }
            catch (Exception ex)
            {
                // On failure the labels keep their previous values.
                await DisplayAlert(AppResources.MessageFailed, ex.Message, AppResources.MessageFailed);
            }
        }

        /// <summary>
        /// A location already set, for example from LocationsPage, is replaced by the config
        /// instance with the same name, so flags such as waitListAppEnabled come from the latest
        /// config. No name match leaves null, and reading Name then throws into the catch.
        /// </summary>
        private async Task LoadLocations()
        {
            try
            {
                var controller = new ConfigController();
                configClient = await controller.GetConfigClientAsync();
                if (waitList.Location != null)
                {
                    waitList.Location = configClient.Client.Locations.Find(item => item.Name == waitList.Location.Name);
                    lblLocation.Text = AppResources.LbLocation + waitList.Location.Name.ToUpper();
                }
                else
                {
                    // Several locations show the placeholder text, which Button_ClickedAddList
                    // treats as no choice; exactly one is picked automatically and the label
                    // hidden. Zero locations makes the index throw into the catch.
                    if (configClient.Client.Locations.Count > 1)
                    {
                        lblLocation.Text = AppResources.LbPHLocation;
                    }
                    else
                    {
                        waitList.Location = configClient.Client.Locations[0];
                        lblLocation.Text = "Location: " + waitList.Location.Name.ToUpper(); ;
                        lblLocation.IsVisible = false;
                    }
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.MessageFailed, (AppResources.MessageErrorLocations + ex.Message), "OK");
            }
        }
        private async void OnLocationSelect(object sender, EventArgs e)
        {
            // Copies the current user on first, since a User message may have updated only the
            // field.
            waitList.User = user;
            await Navigation.PushAsync(new LocationsPage(waitList));
        }

        private async void Button_ClickedCancel(object sender, EventArgs e)
        {
            try
            {
                WaitListController WaitListController = new WaitListController();
                // The button's CommandParameter holds the entry id as a string.
                var buttonParameter = (string)((Button)sender).CommandParameter;
                var _waitList = await WaitListController.GetWaitListsById(buttonParameter);
                _waitList.Status = Util.UtilConstants.STATUS_CANCELLED_WAITLIST;
                _waitList.WaitListChangeDateStatus = DateTime.Now;
                WaitListResponse response = await WaitListController.putWaitList(_waitList);
                // Success is judged by the returned Id being longer than five characters; only
                // then are both the grouped list and today's counts reloaded.
                if (response.Id != null && response.Id.Length > 5)
                {
                    await DisplayAlert(AppResources.LbConfigSave, AppResources.MessageWaitListCancelledOK, AppResources.MessageOK);
                    ListViewWaitList.IsRefreshing = true;
                    await refreshData();
                    ListViewWaitList.IsRefreshing = false;
                    await LoadWaitListsDateNow();
                }
                else
                {
                    await DisplayAlert(AppResources.MessageFailed, AppResources.MessageConfigWaitListError, AppResources.MessageFailed);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.MessageFailed, ex.Message, AppResources.MessageFailed);
            }

        }

        private async void Button_ClickedAddList(object sender, EventArgs e)
        {
            // Blocks adding when no location is set or the placeholder is still shown.
            if (waitList.Location == null || lblLocation.Text.Equals(AppResources.LbPHLocation))
            {
                await DisplayAlert(AppResources.MessageFailed, AppResources.MessageErrorConfigLocations, AppResources.MessageOK);
                return;
            }
            // PushModalAsync completes once the modal is shown, so the recount below runs right
            // away, not after the modal closes.
            await Application.Current.MainPage.Navigation.PushModalAsync(new AddWaitList(waitList.Location, eta, user));
            await LoadWaitListsDateNow();
        }
        private async void Button_ClickedFilter(object sender, EventArgs e)
        {
            var tcsStatusWaitList = new TaskCompletionSource<StatusWaitList>();
            await Application.Current.MainPage.Navigation.PushModalAsync(new FilterStatusWaitList(statusWaitList, tcsStatusWaitList));
            // Resumes only when the modal sets a result on the TaskCompletionSource; that result
            // replaces the filter before today's data is reloaded.
            var statusWaitListModal = await tcsStatusWaitList.Task;
            this.statusWaitList = statusWaitListModal;
            await LoadWaitListsDateNow();
        }

    }
}
