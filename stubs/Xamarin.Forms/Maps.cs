// Stand-in for Xamarin.Forms.Maps: a map as data (pins, elements, region), no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>
        /// Latitude is clamped to -90..90 as in Xamarin.Forms, but longitude is kept as given,
        /// while the real Position also clamps it to -180..180.
        /// </summary>
        public Position(double latitude, double longitude) { Latitude = Math.Min(Math.Max(latitude, -90), 90); Longitude = longitude; }
        public double Latitude { get; } public double Longitude { get; }
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.#####},{1:0.#####}", Latitude, Longitude);
        public static bool operator ==(Position a, Position b) => a.Latitude == b.Latitude && a.Longitude == b.Longitude;
        public static bool operator !=(Position a, Position b) => !(a == b);
        public override bool Equals(object obj) => obj is Position p && p == this;
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344, EarthRadiusKm = 6371;
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;
        public double Kilometers => Meters / 1000;
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        /// <summary>Great-circle (haversine) distance.</summary>
        public static Distance BetweenPositions(Position a, Position b)
        {
            double R(double d) => d * Math.PI / 180;
            double dLat = R(b.Latitude - a.Latitude), dLon = R(b.Longitude - a.Longitude);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(R(a.Latitude)) * Math.Cos(R(b.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return FromKilometers(EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h)));
        }
    }

    public sealed class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees) { Center = center; LatitudeDegrees = latitudeDegrees; LongitudeDegrees = longitudeDegrees; }
        public Position Center { get; } public double LatitudeDegrees { get; } public double LongitudeDegrees { get; }
        public Distance Radius => Distance.FromKilometers(LatitudeDegrees * 111.32 / 2);
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double lat = 2 * radius.Kilometers / 111.32;
            return new MapSpan(center, lat, lat / Math.Max(0.01, Math.Cos(center.Latitude * Math.PI / 180)));
        }
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }
    public class Pin : Element
    {
        public string Label { get => Get<string>(); set => Set(value); }
        public string Address { get => Get<string>(); set => Set(value); }
        public Position Position { get => Get<Position>(); set => Set(value); }
        public PinType Type { get => Get<PinType>(); set => Set(value); }
        public event EventHandler<PinClickedEventArgs> MarkerClicked, InfoWindowClicked;
        /// <summary>
        /// One tap raises both MarkerClicked and InfoWindowClicked; on a device InfoWindowClicked
        /// comes only from tapping the info window that the marker tap opens.
        /// </summary>
        internal void SendClicked() { MarkerClicked?.Invoke(this, new PinClickedEventArgs()); InfoWindowClicked?.Invoke(this, new PinClickedEventArgs()); }
    }
    public class PinClickedEventArgs : EventArgs { public bool HideInfoWindow { get; set; } }

    public abstract class MapElement : Element
    {
        public Color StrokeColor { get => Get(Color.Default); set => Set(value); }
        public float StrokeWidth { get => Get(5f); set => Set(value); }
    }
    public class Circle : MapElement
    {
        public Position Center { get => Get<Position>(); set => Set(value); }
        public Distance Radius { get => Get<Distance>(); set => Set(value); }
        public Color FillColor { get => Get(Color.Default); set => Set(value); }
    }

    public class MapClickedEventArgs : EventArgs { public MapClickedEventArgs(Position position) { Position = position; } public Position Position { get; } }

    public class Map : View
    {
        public Map() { Pins = new ElementCollection<Pin>(this); MapElements = new ElementCollection<MapElement>(this); }
        public Map(MapSpan region) : this() { MoveToRegion(region); }
        public IList<Pin> Pins { get; }
        public IList<MapElement> MapElements { get; }
        public MapSpan VisibleRegion { get; private set; }
        public bool IsShowingUser { get => Get<bool>(); set => Set(value); }
        public bool MoveToLastRegionOnLayoutChange { get => Get(true); set => Set(value); }
        public event EventHandler<MapClickedEventArgs> MapClicked;
        /// <summary>
        /// VisibleRegion takes the span at once; in Xamarin.Forms the platform map sets it after
        /// the map has moved, so it can lag behind or differ from the requested span.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) { VisibleRegion = mapSpan; OnPropertyChanged(nameof(VisibleRegion)); Host.Changed(); }
        internal void SendMapClicked(Position p) => MapClicked?.Invoke(this, new MapClickedEventArgs(p));
    }
}
