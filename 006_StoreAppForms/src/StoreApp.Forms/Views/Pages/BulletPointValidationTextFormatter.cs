/*
 * Joins validation messages into one string, one dash-prefixed message per line.
 */
using System;
using System.Linq;
using ReactiveUI.Validation.Collections;
using ReactiveUI.Validation.Formatters.Abstractions;

namespace StoreApp.Forms.Views.Pages
{
    public sealed class BulletPointValidationTextFormatter
        : IValidationTextFormatter<string>
    {

        public string Format(IValidationText validationText)
        {
            // Empty input gives an empty string, not a lone dash; messages A and B give "- A",
            // newline, "- B".
            return validationText.Any()
                ? "- " + string.Join(Environment.NewLine + "- ", validationText)
                : string.Empty;
        }

        public static BulletPointValidationTextFormatter Instance { get; } = new BulletPointValidationTextFormatter();
    }
}
