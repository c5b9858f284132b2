// Stand-in for Xamarin.Forms.Maps: Position/Distance/MapSpan arithmetic; the map only stores its region, the geocoder finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public bool Equals(Distance other) => Meters == other.Meters;
        public override bool Equals(object obj) => obj is Distance other && Equals(other);
        public override int GetHashCode() => Meters.GetHashCode();
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;
        const double EarthCircumferenceKm = EarthRadiusKm * 2 * Math.PI;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216192195822E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216192195822E-06), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public Distance Radius
        {
            get
            {
                var latitudeKm = LatitudeDegrees * EarthCircumferenceKm / 360;
                var longitudeKm = LongitudeDegrees * EarthCircumferenceKm * Math.Cos(Center.Latitude * Math.PI / 180) / 360;
                return new Distance(1000 * Math.Min(latitudeKm, longitudeKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = radius.Kilometers / (EarthCircumferenceKm / 360);
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }

        public MapSpan WithZoom(double zoomFactor)
            => new MapSpan(Center, Math.Min(90, LatitudeDegrees / zoomFactor), LongitudeDegrees / zoomFactor);
    }

    public enum MapType { Street, Satellite, Hybrid }

    public class Pin : Element
    {
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty VisibleRegionProperty = BindableProperty.Create(nameof(VisibleRegion), typeof(MapSpan), typeof(Map));
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public Map() { }
        public Map(MapSpan region) => MoveToRegion(region);

        public MapSpan VisibleRegion => (MapSpan)GetValue(VisibleRegionProperty);
        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool HasScrollEnabled { get; set; } = true;
        public bool HasZoomEnabled { get; set; } = true;
        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; } = new List<Pin>();

        /// <summary>
        /// This stub writes the new span straight into VisibleRegion, so the property reads back at
        /// once. In Xamarin.Forms.Maps, MoveToRegion asks the platform map to move, and
        /// VisibleRegion is updated later by the renderer.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => SetValue(VisibleRegionProperty, mapSpan ?? throw new ArgumentNullException(nameof(mapSpan)));
    }

    public class Geocoder
    {
        /// <summary>
        /// Both lookups here finish at once with an empty sequence, whatever the input. The
        /// Xamarin.Forms.Maps Geocoder queries the platform's geocoding service and can return
        /// matching addresses or positions.
        /// </summary>
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position) => Task.FromResult(Enumerable.Empty<string>());
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address) => Task.FromResult(Enumerable.Empty<Position>());
    }
}
