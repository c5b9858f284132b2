/*
 * Checks ValidationUtilities: IsValidEmail on a well-formed address, one without "@", a blank
 * string and null, and IsValidPhoneNumber on length and digits.
 */
using Core.Utilities;
using Xunit;

namespace StoreApp.Tests.Core
{
    // The e-mail and phone-number rules that sign-in and sign-up validate with.
    public class ValidationUtilitiesTests
    {
        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("user.example.com", false)]
        [InlineData("  ", false)]
        [InlineData(null, false)]
        public void IsValidEmail_accepts_only_addresses(string? email, bool expected)
            => Assert.Equal(expected, ValidationUtilities.IsValidEmail(email));

        /// <summary>
        /// The ten Arabic-Indic digits are passed as extra allowed digits, so an eleven-digit
        /// Arabic-Indic number passes like its ASCII form. One digit too few, or a letter in place
        /// of a digit, fails.
        /// </summary>
        [Theory]
        [InlineData("01012345678", 11, true)]
        [InlineData("0101234567", 11, false)]
        [InlineData("0101234567x", 11, false)]
        [InlineData("٠١٠١٢٣٤٥٦٧٨", 11, true)]
        public void IsValidPhoneNumber_checks_length_and_digits(string phone, int length, bool expected)
            => Assert.Equal(expected, ValidationUtilities.IsValidPhoneNumber(phone, length, new[] { "٠", "١", "٢", "٣", "٤", "٥", "٦", "٧", "٨", "٩" }));
    }
}
