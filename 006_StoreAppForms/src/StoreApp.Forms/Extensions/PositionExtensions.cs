using Core.Utilities;
using Xamarin.Forms.Maps;

namespace StoreApp.Forms.Extensions
{
    /// <summary>
    /// Latitude and longitude are compared each on its own against the tolerance, so this is not a
    /// distance check.
    /// </summary>
    public static class PositionExtensions
    {
        /// <summary>
        /// Whether both positions lie within <paramref name="tolerance"/> degrees of each other in latitude and longitude.
        /// </summary>
        public static bool NearlyEquals(this Position position, Position other, double tolerance = 0.0001)
            => MathUtilities.EqualWithTolerance(position.Latitude, other.Latitude, tolerance)
               && MathUtilities.EqualWithTolerance(position.Longitude, other.Longitude, tolerance);
    }
}
