/*
 * Code-behind for a page where the customer picks the delivery address for an order and where the
 * delivery fee is worked out. The constructor fills the form from the order's current address and
 * centres the map on the order's location. OnAppearing then moves the map to the saved address or
 * to the device's last known position. A position is chosen by tapping the map, tapping a saved
 * address or picking a place suggestion, and each of these writes currentPosition. processAddress
 * reads currentPosition to reverse-geocode it, check the distance limit, set Order.deliveryFee and
 * fill the address. The save and tap handlers call processAddress and pop the page only when it
 * succeeds.
 */
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Util;
using cyviDor.ViewModels;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
namespace cyviDor.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage : ContentPage {
        
        /// <summary>
        /// Bindable backing store for FocusOriginCommand, bound two-way so the view can invoke the
        /// command that OnBindingContextChanged assigns.
        /// </summary>
        public static readonly BindableProperty FocusOriginCommandProperty = BindableProperty.Create("FocusOriginCommand" , typeof(ICommand) , typeof(DeliveryPage) , null , BindingMode.TwoWay);
        
        /// <summary>
        /// Saved addresses shown in AddressListView; BtnDelete_Clicked removes entries from it so
        /// the list updates at once.
        /// </summary>
        ObservableCollection<Address> _addressList;
        
        Address selectedAddress;
        
        /// <summary>
        /// Position the next processAddress call geocodes and measures; every way of choosing a
        /// location writes it first.
        /// </summary>
        Position _currentPosition;
        
        Model.Order Order;
        
        Model.Config Config;
        
        string _Locality;
        
        /// <summary>
        /// The single highlight circle on the map; each new position removes it before adding a
        /// replacement, so at most one of these circles is on the map.
        /// </summary>
        Circle circle;
        
        private ObservableCollection<Address> addressList {
            get {
                return _addressList;
            }
            set {
                // Raises a change notification only when the reference actually changes.
                if (Equals(addressList , value)) {
                    return;
                }
                _addressList = value;
                OnPropertyChanged("addressList");
            }
        }
        
        public Address SelectedAddress {
            get {
                return selectedAddress;
            }
            set {
                if (Equals(selectedAddress , value)) {
                    return;
                }
                selectedAddress = value;
                OnPropertyChanged("SelectedAddress");
            }
        }
        
        public Position currentPosition {
            get {
                return _currentPosition;
            }
            set {
                if (_currentPosition == value) {
                    return;
                }
                _currentPosition = value;
                OnPropertyChanged("currentPosition");
            }
        }
        
        public string Locality {
            get {
                return _Locality;
            }
            set {
                // Ordinal comparison, so values differing only in case or culture still count as a
                // change.
                if (string.Equals(_Locality , value , StringComparison.Ordinal)) {
                    return;
                }
                _Locality = value;
                OnPropertyChanged("Locality");
            }
        }
        
        public ICommand FocusOriginCommand {
            get {
                return (ICommand)GetValue(FocusOriginCommandProperty);
            }
            set {
                // Skips SetValue and the extra notification when the same command instance is
                // assigned again.
                if (Equals(FocusOriginCommand , value)) {
                    return;
                }
                SetValue(FocusOriginCommandProperty , value);
                OnPropertyChanged("FocusOriginCommand");
            }
        }
        
        /// <summary>
        /// Null when the BindingContext is not a DeliveryPageViewModel.
        /// </summary>
        private DeliveryPageViewModel _vm {
            get {
                return BindingContext as DeliveryPageViewModel;
            }
        }
        
        /// <summary>
        /// The order and config are kept in fields because the handlers below read and update them,
        /// above all Order.Delivery.Address and Order.deliveryFee. Any failure during setup is
        /// shown in an alert, leaving the page partly filled.
        /// </summary>
        public DeliveryPage(Model.Order order , Model.Config config) {
            try {
                Order = order;
                Config = config;
                InitializeComponent();
                // Hides the save-address option when the app property IsLoggedGuess is stored as
                // true.
                if (Application.Current.Properties.ContainsKey("IsLoggedGuess") && Convert.ToBoolean(Application.Current.Properties["IsLoggedGuess"])) {
                    SLSaveAddress.IsVisible = false;
                }
                if (!string.IsNullOrEmpty(Order.Delivery.Address.Locality)) {
                    city.Text = Order.Delivery.Address.Locality;
                    Locality = Order.Delivery.Address.Locality;
                }
                // A fee of zero or less is replaced by the configured base fee, so the page never
                // starts with no fee.
                if (Order.deliveryFee <= 0d) {
                    Order.deliveryFee = Config.ConfigDelivery.deliveryFeeBase;
                }
                if (!string.IsNullOrEmpty(Order.Delivery.Address.FormattedAddress)) {
                    originEntry.Text = Order.Delivery.Address.FormattedAddress;
                }
                if (!string.IsNullOrEmpty(Order.Delivery.Address.PostalCode)) {
                    zipcode.Text = Order.Delivery.Address.PostalCode;
                }
                if (!string.IsNullOrEmpty(Order.Delivery.Address.Indications)) {
                    indications.Text = Order.Delivery.Address.Indications;
                }
                if (!string.IsNullOrEmpty(Order.Delivery.Address.Tag)) {
                    tag.Text = Order.Delivery.Address.Tag;
                }
                if (Order.User.ListAddress != null) {
                    addressList = new ObservableCollection<Address>(Order.User.ListAddress);
                    AddressListView.ItemsSource = addressList;
                }
                // Order.Location is the point that processAddress measures delivery distance from,
                // and it is also the first value of currentPosition.
                double latitud = Order.Location.Latitud;
                double longitud = Order.Location.Longitud;
                // Stored with culture-dependent ToString, so the decimal separator follows the
                // device culture.
                UtilConstants.MAP_LATITUD = latitud.ToString();
                UtilConstants.MAP_LONGITUD = longitud.ToString();
                Position position = new Position(latitud , longitud);
                currentPosition = position;
                // A span of 0.01 degrees in each direction gives a close street-level view; every
                // map move on this page uses the same span.
                MapSpan span = new MapSpan(position , 0.01 , 0.01);
                map.MoveToRegion(span);
                Pin pin = new Pin {
                    Label = config.Client.Name ,
                    Address = originEntry.Text ,
                    Type = PinType.Place ,
                    Position = new Position(latitud , longitud)
                };
                map.Pins.Add(pin);
            } catch (Exception ex) {
                DisplayAlert("Error" , ex.Message , AppResources.MessageOK);
            }
        }
        
        /// <summary>
        /// Returns the cached last known fix without asking for a new one, or null when none exists
        /// or any error occurs. A disabled GPS brings up an explanatory alert, and a denied
        /// permission offers to open the app's settings page.
        /// </summary>
        private async Task<Xamarin.Essentials.Location> GetUserLocation() {
            try {
                Xamarin.Essentials.Location location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null) {
                    Console.WriteLine(string.Format("Latitude: {0}, Longitude: {1}, Altitude: {2}" , location.Latitude , location.Longitude , location.Altitude));
                    return location;
                }
            } catch (FeatureNotSupportedException) {
            } catch (FeatureNotEnabledException) {
                await DisplayAlert(AppResources.LbDeliveryAddressGpsTitle , AppResources.LbDeliveryAddressGpsMessage , AppResources.MessageOK);
            } catch (PermissionException) {
                if (await DisplayAlert(AppResources.LocationAccessNotAllowed , AppResources.LblOpenSettings , AppResources.LblYes , AppResources.LblNo)) {
                    AppInfo.ShowSettingsUI();
                }
            } catch (Exception) {
            }
            return null;
        }
        
        /// <summary>
        /// Prefers the address already stored on the order. When its placemark has both
        /// coordinates, that position is marked with a circle; otherwise the device location is
        /// reverse-geocoded to prefill the street, city and postal code. Any exception is
        /// swallowed, so the map then stays where the constructor put it.
        /// </summary>
        protected override async void OnAppearing() {
            try {
                Xamarin.Essentials.Location locationUser = await GetUserLocation();
                Position position;
                if (Order.Delivery.Address.Placemark.Latitude != null && Order.Delivery.Address.Placemark.Longitude != null) {
                    // Parsed with the current culture, unlike OnTap, which normalises commas and
                    // parses invariantly.
                    position = new Position(double.Parse(Order.Delivery.Address.Placemark.Latitude) , double.Parse(Order.Delivery.Address.Placemark.Longitude));
                    circle = new Circle {
                        Center = position ,
                        Radius = new Distance(100d) ,
                        StrokeColor = Color.FromHex("#88FF0000") ,
                        StrokeWidth = 8f ,
                        FillColor = Color.FromHex("#88FFC0CB")
                    };
                    currentPosition = position;
                    map.MapElements.Add(circle);
                } else {
                    position = new Position(locationUser.Latitude , locationUser.Longitude);
                    IEnumerable<Xamarin.Essentials.Placemark> placemarks = await Geocoding.GetPlacemarksAsync(position.Latitude , position.Longitude);
                    Xamarin.Essentials.Placemark placemark = placemarks?.FirstOrDefault();
                    if (placemark != null) {
                        originEntry.Text = placemark.Thoroughfare + " " + placemark.SubThoroughfare;
                        // Falls back to SubAdminArea when the geocoder gives no locality.
                        city.Text = string.IsNullOrEmpty(placemark.Locality) ? placemark.SubAdminArea : placemark.Locality;
                        zipcode.Text = placemark.PostalCode;
                        list.IsVisible = false;
                    }
                    Pin pin = new Pin {
                        Label = "Destination" ,
                        Address = originEntry.Text ,
                        Type = PinType.SearchResult ,
                        Position = new Position(locationUser.Latitude , locationUser.Longitude)
                    };
                    map.Pins.Add(pin);
                }
                currentPosition = position;
                MapSpan span = new MapSpan(position , 0.01 , 0.01);
                map.MoveToRegion(span);
                // Hides the suggestion list, which the prefilled text in originEntry would
                // otherwise have shown through originEntry_TextChanged.
                list.IsVisible = false;
            } catch (Exception) {
            }
        }
        
        private void OnPickerSelectedIndexChanged(object sender , EventArgs e) {
            Picker picker = (Picker)sender;
            Locality = picker.SelectedItem.ToString();
        }
        
        /// <summary>
        /// The row is removed from the visible list at once, after confirmation, while
        /// DeleteAddress runs without being awaited and only touches the user's stored list if it
        /// contains the address.
        /// </summary>
        public async void BtnDelete_Clicked(object sender , EventArgs e) {
            MenuItem menuItem = (MenuItem)sender;
            Address item = menuItem.CommandParameter as Address;
            if (await DisplayAlert(AppResources.LbDeliveryAddressRemoveAddressTitle , AppResources.LbDeliveryAddressRemoveAddressMessage + item.Tag + " ?" , AppResources.MessageOK , AppResources.MessageCancel)) {
                addressList.Remove(item);
                DeleteAddress(item);
            }
        }
        
        public async void OnCollectionViewSelectionChanged(object sender , EventArgs e) {
            await DisplayAlert(AppResources.LbDeliveryAddressItemTappedOneTitle , AppResources.LbDeliveryAddressItemTappedOneMessage , AppResources.MessageOK);
        }
        
        /// <summary>
        /// Tapping a saved address uses its stored coordinates as the new currentPosition and runs
        /// the same checks as a manual save. The save button is disabled and the spinner runs for
        /// the whole call, and the finally block restores both on every path.
        /// </summary>
        public async void OnTap(object sender , ItemTappedEventArgs e) {
            try {
                ButtonSaveDelivery.IsEnabled = false;
                activityIndicator.IsRunning = true;
                Address address = (Address)e.Item;
                // Commas are turned into dots before parsing invariantly, because processAddress
                // writes coordinates with culture-dependent ToString. For example "19,43" becomes
                // 19.43.
                currentPosition = new Position(double.Parse(address.Placemark.Latitude.Replace("," , ".") , CultureInfo.InvariantCulture) , double.Parse(address.Placemark.Longitude.Replace("," , ".") , CultureInfo.InvariantCulture));
                // On failure processAddress has already shown its own alert, so the page simply
                // stays open.
                if (!await processAddress(address)) {
                    return;
                }
                Order.Delivery.Address.AddressChecked = bool.TrueString;
            } catch (FeatureNotSupportedException) {
            } catch (Exception ex) {
                await DisplayAlert("Error" , ex.Message , AppResources.MessageOK);
                return;
            } finally {
                activityIndicator.IsRunning = false;
                ButtonSaveDelivery.IsEnabled = true;
            }
            // Also reached after a FeatureNotSupportedException, in which case the page closes
            // without the address being checked.
            await Navigation.PopAsync();
        }
        
        /// <summary>
        /// Not awaited by callers, so navigation can go ahead before the server call completes. The
        /// address is added to the user's list only if the list does not already contain it, which
        /// avoids a duplicate entry locally.
        /// </summary>
        private async void SaveAddress() {
            UserController userController = new UserController();
            Order.Delivery.Address.Tag = tag.Text;
            if (!Order.User.ListAddress.Contains(Order.Delivery.Address)) {
                Order.User.ListAddress.Add(Order.Delivery.Address);
            }
            await userController.addAddress(Order.User , Order.Delivery.Address);
        }
        
        /// <summary>
        /// The server delete is awaited before the local list is changed; an address not in the
        /// user's list is ignored.
        /// </summary>
        private async void DeleteAddress(Address ad) {
            UserController userController = new UserController();
            if (Order.User.ListAddress.Contains(ad)) {
                await userController.deleteAddress(Order.User , ad);
                Order.User.ListAddress.Remove(ad);
            }
        }
        
        /// <summary>
        /// Returns true only when the position can be reverse-geocoded, differs from the order
        /// location and lies within the maximum distance. On every false return an alert has been
        /// shown, and the three explicit checks also clear AddressChecked. On success the order's
        /// fee is recalculated and ad becomes Order.Delivery.Address.
        /// </summary>
        private async Task<bool> processAddress(Address ad) {
            try {
                IEnumerable<Xamarin.Essentials.Placemark> placemarks = await Geocoding.GetPlacemarksAsync(currentPosition.Latitude , currentPosition.Longitude);
                Xamarin.Essentials.Placemark placemark = placemarks?.FirstOrDefault();
                if (placemark == null) {
                    await DisplayAlert(AppResources.LbDeliveryAddressNotFound , AppResources.LbDeliveryAddressNotFoundMsg , AppResources.MessageOK);
                    Order.Delivery.Address.AddressChecked = null;
                    return false;
                }
                double latitud = Order.Location.Latitud;
                double longitud = Order.Location.Longitud;
                Xamarin.Essentials.Location storeLocation = new Xamarin.Essentials.Location(latitud , longitud);
                // The constructor sets currentPosition to exactly this point, so equality means no
                // other location was chosen.
                if (currentPosition.Latitude == latitud && currentPosition.Longitude == longitud) {
                    await DisplayAlert(AppResources.LbDeliveryAddressNotFound , AppResources.LbDeliveryAddressNotFoundMsg , AppResources.MessageOK);
                    Order.Delivery.Address.AddressChecked = null;
                    return false;
                }
                Xamarin.Essentials.Location deliveryLocation = new Xamarin.Essentials.Location(currentPosition.Latitude , currentPosition.Longitude);
                // Kilometres are used only when the unit setting is non-empty and is not the text
                // "Miles"; an empty or missing setting gives miles. The result is compared
                // directly with deliveryMaxDistanceKm.
                DistanceUnits units = !string.IsNullOrEmpty(Config.ConfigDelivery.DeliveryDistanceUnits) && !Config.ConfigDelivery.DeliveryDistanceUnits.Equals(DistanceUnits.Miles.ToString()) ? DistanceUnits.Kilometers : DistanceUnits.Miles;
                double distance = Xamarin.Essentials.Location.CalculateDistance(storeLocation , deliveryLocation , units);
                if (distance > Config.ConfigDelivery.deliveryMaxDistanceKm) {
                    await DisplayAlert(AppResources.LbDeliveryPlaceNotCovered , AppResources.LbDeliveryPlaceNotCoveredMsg , AppResources.MessageOK);
                    Order.Delivery.Address.AddressChecked = null;
                    return false;
                }
                // Negative when the address is closer than the base distance, in which case only
                // the base fee applies.
                double extraDistance = distance - Config.ConfigDelivery.deliveryBaseDistanceKm;
                Order.deliveryFee = 0d;
                // A missing method or "FLAT" charges the base fee. "DISTANCE" adds the extra
                // distance, rounded to a whole unit, times the additional rate. For example, base
                // 30, base distance 3, rate 5 and distance 5.6 gives extra 2.6, rounded to 3, so
                // the fee is 30 + 15 = 45. Any other method string leaves the fee at 0.
                if (string.IsNullOrEmpty(Config.ConfigDelivery.deliveryFeeMethod) || Config.ConfigDelivery.deliveryFeeMethod.Equals("FLAT")) {
                    Order.deliveryFee = Config.ConfigDelivery.deliveryFeeBase;
                } else if (Config.ConfigDelivery.deliveryFeeMethod.Equals("DISTANCE")) {
                    Order.deliveryFee = Config.ConfigDelivery.deliveryFeeBase;
                    if (extraDistance > 0d) {
                        Order.deliveryFee = Order.deliveryFee + Math.Round(Math.Round(extraDistance , MidpointRounding.AwayFromZero) * Config.ConfigDelivery.deliveryFeeAdditional , MidpointRounding.AwayFromZero);
                    }
                }
                ad.Country = placemark.CountryName;
                ad.Area = placemark.AdminArea;
                ad.PostalCode = placemark.PostalCode;
                // A fresh placemark replaces the old one so the stored coordinates match the
                // position just checked.
                ad.Placemark = new Model.Placemark();
                ad.Placemark.Latitude = currentPosition.Latitude.ToString();
                ad.Placemark.Longitude = currentPosition.Longitude.ToString();
                ad.Placemark.Thoroughfare = placemark.Thoroughfare;
                ad.Placemark.SubThoroughfare = placemark.SubThoroughfare;
                ad.Placemark.FeatureName = placemark.FeatureName;
                Order.Delivery.Address = ad;
                return true;
            } catch (Exception ex) {
                await DisplayAlert(AppResources.LbDeliveryAddressNotFound , AppResources.LbDeliveryAddressNotFoundMsg , AppResources.MessageOK);
                await DisplayAlert("Error" , ex.Message , AppResources.MessageOK);
                return false;
            }
        }
        
        /// <summary>
        /// Asks the user to confirm, copies the form into the order address, validates it, then
        /// runs processAddress. The address is saved to the user's list only when the switch is on
        /// and a tag is entered. The page closes only once all of these steps pass.
        /// </summary>
        private async void OnDeliverySaveClicked(object sender , EventArgs e) {
            try {
                if (!await DisplayAlert(AppResources.LbDeliveryConfirmAddress , originEntry.Text + " " + indications.Text + ", " + city.Text , AppResources.MessageOK , AppResources.MessageCancel)) {
                    return;
                }
                Order.Delivery.Address.Locality = city.Text;
                if (!string.IsNullOrEmpty(originEntry.Text)) {
                    Order.Delivery.Address.FormattedAddress = originEntry.Text.Trim().ToUpper();
                }
                Order.Delivery.Address.Indications = indications.Text;
                // Marked as checked before validation; the failure paths below clear or leave this
                // value as they return.
                Order.Delivery.Address.AddressChecked = bool.TrueString;
                ValidationResult result = new AddressValidator().Validate(Order.Delivery.Address);
                if (result.IsValid) {
                    // Repeated here because validation passed even if originEntry was empty above;
                    // Trim would then throw and be caught by the outer handler.
                    Order.Delivery.Address.FormattedAddress = originEntry.Text.Trim().ToUpper();
                    try {
                        if (!await processAddress(Order.Delivery.Address)) {
                            return;
                        }
                    } catch (FeatureNotSupportedException) {
                    } catch (Exception ex) {
                        await DisplayAlert("Error" , ex.Message , AppResources.MessageOK);
                    }
                    Order.Delivery.Address.AddressChecked = bool.TrueString;
                    if (SwitchStoreAddress.IsToggled) {
                        // Saving to the list needs a tag to label the address; without one the
                        // save is cancelled and the address is marked unchecked again.
                        if (tag.Text != null && !string.IsNullOrEmpty(tag.Text)) {
                            SaveAddress();
                        } else {
                            await DisplayAlert(AppResources.MessageAlert , AppResources.LbDeliveryAddressEnterAddressDescription , AppResources.MessageOK);
                            Order.Delivery.Address.AddressChecked = null;
                            return;
                        }
                    }
                    await Navigation.PopAsync();
                } else {
                    // Only the first validation error is shown.
                    await DisplayAlert("Error" , result.Errors[0].ErrorMessage.ToString() , AppResources.MessageOK);
                }
            } catch (Exception ex) {
                await DisplayAlert("Error" , ex.Message , AppResources.MessageOK);
            }
        }
        
        /// <summary>
        /// Recentres the map and moves the highlight circle; it does not change currentPosition, so
        /// callers set that themselves.
        /// </summary>
        private void moveMap(double latitud , double longitud) {
            try {
                Position position = new Position(latitud , longitud);
                MapSpan span = new MapSpan(position , 0.01 , 0.01);
                map.MoveToRegion(span);
                // Removing succeeds harmlessly when no circle has been drawn yet, as Remove on a
                // collection returns false for an absent item.
                map.MapElements.Remove(circle);
                circle = new Circle {
                    Center = position ,
                    Radius = new Distance(100d) ,
                    StrokeColor = Color.FromHex("#88FF0000") ,
                    StrokeWidth = 8f ,
                    FillColor = Color.FromHex("#88FFC0CB")
                };
                map.MapElements.Add(circle);
            } catch (Exception) {
            }
        }
        
        private async void formattedAddress_Unfocused(object sender , FocusEventArgs e) {
            list.IsVisible = false;
        }
        
        /// <summary>
        /// A map tap makes that point the delivery position that the next save will geocode and
        /// price.
        /// </summary>
        private void map_MapClicked(object sender , MapClickedEventArgs e) {
            Position position = e.Position;
            MapSpan span = new MapSpan(position , 0.01 , 0.01);
            map.MoveToRegion(span);
            map.MapElements.Remove(circle);
            circle = new Circle {
                Center = position ,
                Radius = new Distance(100d) ,
                StrokeColor = Color.FromHex("#88FF0000") ,
                StrokeWidth = 8f ,
                FillColor = Color.FromHex("#88FFC0CB")
            };
            map.MapElements.Add(circle);
            currentPosition = position;
        }
        
        /// <summary>
        /// The command is created only once a binding context exists, because OnOriginFocus reads
        /// the place from the view model.
        /// </summary>
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            if (BindingContext != null) {
                FocusOriginCommand = new Command(OnOriginFocus);
            }
        }
        
        /// <summary>
        /// Applies the place chosen in the view model, if any, to the map, city and postal code. It
        /// then hides the suggestion list and moves focus to the indications entry.
        /// </summary>
        private void OnOriginFocus() {
            GooglePlace place = _vm.place;
            if (place != null) {
                currentPosition = new Position(place.Latitude , place.Longitude);
                moveMap(place.Latitude , place.Longitude);
                city.Text = place.City;
                zipcode.Text = place.ZipCode;
            }
            list.IsVisible = false;
            indications.Focus();
        }
        
        /// <summary>
        /// Any edit of the address text shows the suggestion list again; losing focus or choosing a
        /// place hides it.
        /// </summary>
        private void originEntry_TextChanged(object sender , TextChangedEventArgs e) {
            list.IsVisible = true;
        }
    }
}
