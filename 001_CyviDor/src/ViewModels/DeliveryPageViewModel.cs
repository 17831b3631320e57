/*
 * Drives a delivery-address search. Assigning PickupText fires an autocomplete query through the
 * Maps service, and the answer fills Places or falls back to recent places. Assigning
 * PlaceSelected fetches that prediction's details, keeps them in place, adds the prediction to
 * RecentPlaces, writes the place name back as the pickup text and asks the view to focus the
 * origin field. Both commands are created in the constructor, and the two setters depend on them
 * already existing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using cyviDor.Model;
using cyviDor.Services;
using Xamarin.Forms;

namespace cyviDor.ViewModels
{
    public class DeliveryPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each view model creates its own Maps service instance rather than receiving one.
        /// </summary>
        readonly IGoogleMapsApiService googleMapsApi = new GoogleMapsApiService();

        /// <summary>
        /// A plain public field, so assigning it raises no PropertyChanged; it holds the details of
        /// the most recently resolved place.
        /// </summary>
        public GooglePlace place;

        public ICommand GetPlacesCommand { get; set; }

        public ICommand GetPlaceDetailCommand { get; set; }

        ICommand _focusOriginCommand;
        public ICommand FocusOriginCommand
        {
            get { return _focusOriginCommand; }
            set { _focusOriginCommand = value; OnPropertyChanged(); }
        }

        ObservableCollection<GooglePlaceAutoCompletePrediction> _places = new ObservableCollection<GooglePlaceAutoCompletePrediction>();
        public ObservableCollection<GooglePlaceAutoCompletePrediction> Places
        {
            get { return _places; }
            set { _places = value; OnPropertyChanged(); }
        }

        public ObservableCollection<GooglePlaceAutoCompletePrediction> RecentPlaces { get; set; } = new ObservableCollection<GooglePlaceAutoCompletePrediction>();

        bool _showRecentPlaces;
        public bool ShowRecentPlaces
        {
            get { return _showRecentPlaces; }
            set { _showRecentPlaces = value; OnPropertyChanged(); }
        }

        string _pickupText;
        public string PickupText
        {
            get { return _pickupText; }
            set
            {
                // Assigning the same text again is ignored, so no duplicate query is sent.
                if (string.Equals(_pickupText, value, StringComparison.Ordinal))
                    return;
                _pickupText = value;
                OnPropertyChanged();
                // Empty or null text starts no search, and Places keeps its previous predictions.
                if (!string.IsNullOrEmpty(_pickupText))
                    GetPlacesCommand.Execute(_pickupText);
            }
        }

        GooglePlaceAutoCompletePrediction _placeSelected;
        public GooglePlaceAutoCompletePrediction PlaceSelected
        {
            get { return _placeSelected; }
            // There is no equality check here, so choosing the same prediction again fetches its
            // details again.
            set
            {
                _placeSelected = value;
                OnPropertyChanged();
                if (_placeSelected != null)
                    GetPlaceDetailCommand.Execute(_placeSelected);
            }
        }

        public DeliveryPageViewModel()
        {
            // Command wraps async lambdas, so these run fire-and-forget. Both target methods catch
            // their own exceptions.
            GetPlacesCommand = new Command<string>(async (param) => await GetPlacesByName(param));
            GetPlaceDetailCommand = new Command<GooglePlaceAutoCompletePrediction>(async (param) => await GetPlacesDetail(param));
        }

        public async Task GetPlacesByName(string placeText)
        {
            try
            {
                GooglePlaceAutoCompleteResult places = await googleMapsApi.GetPlaces(placeText);
                // Answers that arrive late are dropped. If the user types "Ca" and then "Cal", the
                // reply for "Ca" no longer matches the current text and is ignored.
                if (placeText != _pickupText)
                    return;

                var placeResult = places?.AutoCompletePlaces;
                Places = new ObservableCollection<GooglePlaceAutoCompletePrediction>(placeResult ?? new System.Collections.Generic.List<GooglePlaceAutoCompletePrediction>());
                // The recent places list is shown only when the query returned no predictions or
                // no result object at all.
                ShowRecentPlaces = placeResult == null || placeResult.Count == 0;
            }
            catch (Exception)
            {
                // Any failure of the query, network or parsing, falls back to showing recent
                // places.
                ShowRecentPlaces = true;
            }
        }

        public async Task GetPlacesDetail(GooglePlaceAutoCompletePrediction prediction)
        {
            try
            {
                // A null prediction throws here and the empty catch below swallows it; the
                // PlaceSelected setter never passes null.
                GooglePlace details = await googleMapsApi.GetPlaceDetails(prediction.PlaceId);
                if (details == null)
                    return;

                place = details;
                // The newest pick goes first, and a PlaceId already in the list is not added
                // twice.
                if (!RecentPlaces.Any(p => p.PlaceId == prediction.PlaceId))
                    RecentPlaces.Insert(0, prediction);

                // Writing the backing field bypasses the PickupText setter, so showing the chosen
                // name does not start another autocomplete search. PropertyChanged is still raised
                // so the view updates.
                _pickupText = details.Name;
                OnPropertyChanged(nameof(PickupText));
                // The view assigns this command, and it may be unset, hence the null-conditional
                // call.
                FocusOriginCommand?.Execute(null);
            }
            catch (Exception)
            {
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
