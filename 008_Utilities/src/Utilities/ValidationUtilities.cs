/*
 * Cleans up and checks phone numbers, and offers a thin email check. GetParsedPhoneNumber runs the
 * stripping helpers in a fixed order: remove whitespace, keep only digits of one digit set,
 * convert native digits to invariant ones, then cut a leading calling code. Whichever step leaves
 * nothing ends the chain with null. IsValidPhoneNumber tests exact length and checks that every
 * character comes from a single digit set, while GetPhoneNumberRegex builds a pattern for
 * invariant digits only. The one shared field is a compiled whitespace regex.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Core.Utilities
{
    public static class ValidationUtilities
    {
        /// <summary>
        /// Matches any run of whitespace, including line breaks; Singleline has no effect because
        /// the pattern has no dot.
        /// </summary>
        private static readonly Regex _whiteSpaceRegex = new(@"\s+", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Remove white spaces from a string.
        /// </summary>
        [return: MaybeNull]
        public static string? StripWhiteSpace([AllowNull] string? str)
        {
            if (str is null)
                return null;

            // Whitespace is removed everywhere, not just trimmed, so " 07 12 " becomes "0712". An
            // all-space input ends empty and yields null.
            str = _whiteSpaceRegex.Replace(str, string.Empty);
            if (string.IsNullOrWhiteSpace(str))
                return null;

            return str;
        }

        /// <summary>
        /// Remove invalid unicode digits from a string.
        /// </summary>
        [return: MaybeNull]
        public static string? StripInvalidCharactersFromPhoneNumber([AllowNull] string? str, [AllowNull] IEnumerable<string>? nativeDigits = null)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            // InvariantCulture's native digits are "0" through "9". Both sets compare whole
            // strings ordinally, so only single-character native digits can match a character
            // below.
            var invariantNativeDigits = CultureInfo.InvariantCulture.NumberFormat.NativeDigits.ToHashSet(StringComparer.Ordinal);
            var nativeDigitsHashSet = nativeDigits?.ToHashSet(StringComparer.Ordinal);

            // Mode starts as null and is decided by the first recognized digit: true keeps
            // invariant digits and false keeps the caller's native digits. Without nativeDigits it
            // is true from the first character. With them, characters before the first recognized
            // digit are dropped, and invariant digits win if a character is in both sets.
            bool? isPhoneNumberDigit = null;
            int strLength = str.Length;
            var sb = new StringBuilder(strLength);

            for (int i = 0; i < strLength; i++)
            {
                char chr = str[i];
                // A '+' is skipped only at index 0 and is never copied, so "+44 1" yields "441". A
                // '+' anywhere else is dropped as a non-digit.
                if (i == 0 && chr == '+')
                    continue;

                string chrStr = chr.ToString(CultureInfo.InvariantCulture);
                if (!isPhoneNumberDigit.HasValue)
                {
                    if (nativeDigitsHashSet is null)
                        isPhoneNumberDigit = true;
                    else if (invariantNativeDigits.Contains(chrStr))
                        isPhoneNumberDigit = true;
                    else if (nativeDigitsHashSet.Contains(chrStr))
                        isPhoneNumberDigit = false;
                }

                if (isPhoneNumberDigit.HasValue)
                {
                    if (!isPhoneNumberDigit.Value)
                    {
                        // The set is non-null here because false is only assigned in the branch
                        // where it exists.
                        if (nativeDigitsHashSet.Contains(chrStr))
                            sb.Append(chrStr);
                    }
                    else if (invariantNativeDigits.Contains(chrStr))
                        sb.Append(chrStr);
                }
            }

            str = sb.ToString();
            if (string.IsNullOrWhiteSpace(str))
                return null;

            return str;
        }

        /// <summary>
        /// Replace non <see cref="CultureInfo.InvariantCulture"/> digits in a string.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        [return: MaybeNull]
        public static string? ReplaceNonInvariantCultureDigits([DisallowNull] string str, [DisallowNull] string[] nativeDigits)
        {
            if (str is null)
                throw new ArgumentNullException(nameof(str));

            if (nativeDigits is null)
                throw new ArgumentNullException(nameof(nativeDigits));

            // A digit's position in nativeDigits is its value, so every nativeDigits[5] becomes
            // "5". Only the first ten entries are used, and an empty array leaves the string
            // unchanged.
            int max = Math.Min(10, nativeDigits.Length);
            for (int i = 0; i < max; i++)
                str = str.Replace(nativeDigits[i], i.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);

            if (string.IsNullOrWhiteSpace(str))
                return null;

            return str;
        }

        /// <summary>
        /// Trim country calling code from a string.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        [return: MaybeNull]
        public static string? TrimCallingCode([DisallowNull] string phoneNumber, [DisallowNull] string countryCallingCode)
        {
            if (phoneNumber is null)
                throw new ArgumentNullException(nameof(phoneNumber));

            if (countryCallingCode is null)
                throw new ArgumentNullException(nameof(countryCallingCode));

            // Adding a leading '+' lets the loop below try the code both with and without the
            // sign.
            if (!countryCallingCode.StartsWith('+'))
                countryCallingCode = '+' + countryCallingCode;

            // Tries ever shorter suffixes of the code and removes the first one that prefixes the
            // number. For "+44" it tests "+44", then "44", then "4", so "447700" becomes "7700"
            // and a number starting with a lone "4" loses that digit. At most one prefix is
            // removed.
            int ccLength = countryCallingCode.Length;
            for (int i = 0; i < ccLength; i++)
            {
                string cc = countryCallingCode[i..];
                if (phoneNumber.StartsWith(cc, StringComparison.Ordinal))
                {
                    phoneNumber = phoneNumber[cc.Length..];
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(phoneNumber))
                return null;

            return phoneNumber;
        }

        /// <summary>
        /// Returns a pattern for exactly phoneNumberLength invariant digits, or null when
        /// nativeDigits holds a different digit set.
        /// </summary>
        public static Regex? GetPhoneNumberRegex([DisallowNull] int phoneNumberLength, [AllowNull] string? countryCallingCode = null, [AllowNull] string[]? nativeDigits = null)
        {
            string[] invariantNativeDigits = CultureInfo.InvariantCulture.NumberFormat.NativeDigits;
            var isNativeDigitsNullOrInvariant = nativeDigits is null || invariantNativeDigits.SequenceEqual(nativeDigits);
            // starter accepts an optional '+' followed by any number of invariant digits, and
            // captures those digits for reuse.
            var starter = new Regex(@$"^(?<PlusSign>\+?)(?<Digits>(?:{string.Join("|", invariantNativeDigits)})*)$", RegexOptions.Compiled | RegexOptions.Singleline);

            if (isNativeDigitsNullOrInvariant)
            {
                if (!string.IsNullOrWhiteSpace(countryCallingCode))
                {
                    var match = starter.Match(countryCallingCode);
                    // Digits succeeds on any match, even an empty one, so a code of "+" adds no
                    // prefix, while a code like "44a" falls back to the pattern without a code.
                    // For "+44" with length 10 this yields ^\+?44(?:0|1|2|3|4|5|6|7|8|9){10}$; the
                    // tripled braces print literal braces around the length.
                    if (match is not null && match.Groups["Digits"] is Group group && group.Success && group.Value is string digits)
                        return new Regex(@$"^\+?{digits}(?:{string.Join("|", invariantNativeDigits)}){{{phoneNumberLength}}}$", RegexOptions.Compiled | RegexOptions.Singleline);
                }

                return new Regex(@$"^(?:{string.Join("|", invariantNativeDigits)}){{{phoneNumberLength}}}$", RegexOptions.Compiled | RegexOptions.Singleline);
            }
            return null;
        }

        /// <summary>
        /// Process and strip invalid calls & characters from a phone number.
        /// </summary>
        [return: MaybeNull]
        public static string? GetParsedPhoneNumber([AllowNull] this string? phoneNumber, [AllowNull] string[]? nativeDigits = null, [AllowNull] string? countryCallingCode = null)
        {
            // For " +44 7700-900123" with code "44", the steps give "+447700-900123", then
            // "447700900123", then "7700900123". Stripping first means TrimCallingCode sees bare
            // digits with no leading '+'.
            if ((phoneNumber = StripWhiteSpace(phoneNumber)) is null)
                return null;

            if ((phoneNumber = StripInvalidCharactersFromPhoneNumber(phoneNumber, nativeDigits)) is null)
                return null;

            // Native digits are converted before trimming, so a calling code written in invariant
            // digits can match a number typed in native digits.
            if (nativeDigits is not null)
            {
                if ((phoneNumber = ReplaceNonInvariantCultureDigits(phoneNumber, nativeDigits)) is null)
                    return null;
            }

            if (!string.IsNullOrWhiteSpace(countryCallingCode))
            {
                if ((phoneNumber = TrimCallingCode(phoneNumber, countryCallingCode)) is null)
                    return null;
            }

            return phoneNumber;
        }

        /// <inheritdoc cref="EmailAddressAttribute.IsValid(object?)"/>
        public static bool IsValidEmail([AllowNull] string? email)
            => !string.IsNullOrWhiteSpace(email) && new EmailAddressAttribute().IsValid(email);

        /// <summary>
        /// Check if phone number length is valid.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool IsPhoneNumberLongEnough([DisallowNull] string phoneNumber, int phoneNumberLength)
        {
            if (phoneNumber is null)
                throw new ArgumentNullException(nameof(phoneNumber));

            // The test is equality, so a number one digit longer than phoneNumberLength also
            // fails.
            return phoneNumber.Length == phoneNumberLength;
        }

        /// <summary>
        /// Validate if phone number contains any unsupported digits.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool IsPhoneNumberContainInvalidDigits([DisallowNull] string phoneNumber, [AllowNull] string[]? nativeDigits = null)
        {
            if (phoneNumber is null)
                throw new ArgumentNullException(nameof(phoneNumber));

            var invariantNativeDigits = CultureInfo.InvariantCulture.NumberFormat.NativeDigits;
            // False means no invalid digits: every character must come from one set alone. An
            // empty string passes, while a '+', a space, or a mix of invariant and native digits
            // returns true.
            if (phoneNumber.All(phoneNumberDigit => invariantNativeDigits.Any(digit => digit.Contains(phoneNumberDigit))))
                return false;

            // Without native digits, anything beyond "0" to "9" counts as invalid.
            if (nativeDigits is null)
                return true;

            if (phoneNumber.All(phoneNumberDigit => nativeDigits.Any(digit => digit.Contains(phoneNumberDigit))))
                return false;

            return true;
        }

        /// <summary>
        /// Validate if a phone number is valid using <see cref="IsPhoneNumberLongEnough(string, int)"/> & <see cref="IsPhoneNumberContainInvalidDigits(string, string[]?)"/> methods.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool IsValidPhoneNumber([DisallowNull] this string phoneNumber, [AllowNull] int? phoneNumberLength = null, [AllowNull] string[]? nativeDigits = null)
        {
            if (phoneNumber is null)
                throw new ArgumentNullException(nameof(phoneNumber));

            // A null length skips the length test. The & evaluates both checks, and the number is
            // valid only when both pass.
            var validLength = phoneNumberLength is null || IsPhoneNumberLongEnough(phoneNumber, phoneNumberLength!.Value);
            var validDigits = !IsPhoneNumberContainInvalidDigits(phoneNumber, nativeDigits);

            return validLength & validDigits;
        }
    }
}
