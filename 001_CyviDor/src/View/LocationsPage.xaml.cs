/*
 * Shows the client's locations on a map and in a list, and lets the user pick one for either a
 * wait list or an order. When the page appears, it loads the client configuration, centers the map
 * on the client's coordinates and builds one pin per location, with distances measured from the
 * device's last known position. Selecting a list item recenters the map, asks for confirmation and
 * then replaces the application's main page. A non-null waitlist sends the selection to the
 * wait-list flow; otherwise the order receives it.
 */
using cyviDor.Controller;
using cyviDor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using cyviDor.Resources;
using cyviDor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationsPage : ContentPage
    {
        Config config;
        Order _order;
        WaitList _waitlist;
        /// <summary>
        /// The setter raises a change notification only when the new value differs by Equals, so
        /// assigning the same order again is silent.
        /// </summary>
        private Order order
        {
            get
            {
                return _order;
            }
            set
            {
                if (Equals(_order, value))
                    return;
                _order = value;
                OnPropertyChanged(nameof(order));
            }
        }

        private WaitList waitlist
        {
            get
            {
                return _waitlist;
            }
            set
            {
                if (Equals(_waitlist, value))
                    return;
                _waitlist = value;
                OnPropertyChanged(nameof(waitlist));
            }
        }
        public LocationsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting waitlist to null routes a later selection to the order confirmation branch.
        /// </summary>
        public LocationsPage(Order order)
        {
            this.order = order;
            this.waitlist = null;
            InitializeComponent();
        }

        /// <summary>
        /// The order stays unset here, so selection must go through the wait-list branch.
        /// </summary>
        public LocationsPage(WaitList waitlist)
        {
            this.waitlist = waitlist;
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            try
            {               
                // Config must be loaded before LoadLocationsPins, which reads
                // config.Client.Locations; any failure in loading, centering or pin building ends
                // in the alert below.
                config = await new ConfigController().GetConfigClientAsync();
                mapLocations.IsShowingUser = true;
                mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(
                                        new Position(config.Client.Latitud, config.Client.Longitud),
                                        Distance.FromMiles(10)));
                await LoadLocationsPins();
            }
            catch (Exception error)
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageError + "\n: " + error.Message, AppResources.MessageOK);
            }
        }

        private async System.Threading.Tasks.Task LoadLocationsPins()
        {
            Xamarin.Essentials.Location locationUser = null;

            try
            {
                // A failed location lookup is only logged, leaving locationUser null so every
                // distance becomes zero.
                locationUser = await Geolocation.GetLastKnownLocationAsync();
            }
            catch (Exception fneEx)
            {
                Console.WriteLine("Access denied :: " + fneEx.Message);
            }
            List<Model.Location> list = new List<Model.Location>();
            // Clearing first means each appearance rebuilds the pins instead of adding duplicates.
            this.mapLocations.Pins.Clear();
            foreach (Model.Location item in config.Client.Locations)
            {
                if (locationUser != null)
                {
                    Distance distance = Distance.BetweenPositions(
                                            new Position(locationUser.Latitude, locationUser.Longitude),
                                            new Position(item.Latitud, item.Longitud));
                    // Distance is stored in miles on the item itself; two points one degree of
                    // latitude apart give about 69.
                    item.Distance = distance.Miles;
                }
                else
                {
                    // With every distance zero, the stable OrderBy below keeps the configured
                    // order.
                    item.Distance = 0;
                }

                Pin mapPin = new Pin
                {
                    Type = PinType.Place,
                    Position = new Position(item.Latitud, item.Longitud),
                    Label = item.Name,
                    Address = item.Address,
                };
                this.mapLocations.Pins.Add(mapPin);
                list.Add(item);
            }
            // The rebuilt list holds the same item objects, now carrying their computed distances.
            config.Client.Locations = list;
            // Nearest locations come first in the list.
            this.LocationListView.ItemsSource = config.Client.Locations.OrderBy(item => item.Distance);
        }

        private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.Location locationSelected = e.CurrentSelection.FirstOrDefault() as Model.Location;

            // Zooms to a 5-mile radius, tighter than the 10-mile view used when the page appears.
            mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(
                                new Position(locationSelected.Latitud, locationSelected.Longitud),
                                Distance.FromMiles(5)));

            if (waitlist != null)
            {
                // Declining leaves the page unchanged; accepting stores the location and swaps the
                // whole main page rather than pushing onto navigation.
                if (await DisplayAlert(AppResources.lbWaitlistLocation,
                                      AppResources.MessageWaitlistLocation + locationSelected.Name + "?",
                                      AppResources.MessageOK,
                                      AppResources.MessageNo))
                {
                    this.waitlist.Location = locationSelected;
                    Application.Current.MainPage = new MenuDetailPageWaitList(this.waitlist);
                }
            }
            else
            {
                if (await DisplayAlert(AppResources.MessageLocationOrder,
                                        AppResources.MessageLocationConfirm + " " +
                                        locationSelected.Name + "?",
                                        AppResources.MessageContinue,
                                        AppResources.MessageCancel))
                {
                    // Same confirm-then-replace step, but the location goes onto the order and the
                    // order's detail page becomes the main page.
                    this.order.Location = locationSelected;
                    Application.Current.MainPage = new MenuDetailPage(this.order);
                }
            }
        }
    }
}
