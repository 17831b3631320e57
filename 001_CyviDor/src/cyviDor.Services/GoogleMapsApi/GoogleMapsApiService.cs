using System.Threading.Tasks;
using Newtonsoft.Json;
using cyviDor.Model;

namespace cyviDor.Services
{
    public interface IGoogleMapsApiService
    {
        // Review Link to Google Maps API overview
        // https://developers.google.com/maps/documentation/ios-sdk/intro
        // https://cloud.google.com/maps-platform/
        Task<GooglePlaceAutoCompleteResult> GetPlaces(string text);
        Task<GooglePlace> GetPlaceDetails(string placeId);
    }
}
