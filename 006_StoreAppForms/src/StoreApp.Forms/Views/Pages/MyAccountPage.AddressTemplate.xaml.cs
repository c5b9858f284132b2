/*
 * Builds the data template that shows one customer address on the account page as a single label.
 * The label's text is a bullet followed by the street, area, city and governorate fields, each
 * bound to the item and separated by the resource text _199 plus a space. The text color changes
 * with the app theme, using color resources looked up by key, first on the page and then on the
 * application. Each item shown through the template needs properties with those four field names.
 */
using StoreApp.Forms.ViewModels.Pages;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.FE.XAM.Prism.Pages.Reactive;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Resources;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class MyAccountPage : ReactiveContentPage<MyAccountPageViewModel>, IFlyoutPageOptions
    {
#nullable enable
        public bool IsPresentedAfterNavigation { get; set; }

        private DataTemplate CreateAddressTemplate()
        {
            // The factory runs once for each item rendered, so every item gets its own label and
            // spans.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Passes the light-theme color first and the dark-theme color second; a key found
                // in neither dictionary yields null for that theme.
                label.SetOnAppTheme(Label.TextColorProperty, FindResource("TextColor90Gray"), FindResource("TextColor10Gray"));

                var text = new FormattedString();
                text.Spans.Add(new Span { Text = "•" });
                text.Spans.Add(new Span { Text = " " });
                // Only the four field spans are bound; the bullet, separators and spaces are fixed
                // text, so street "Main" starts the line as "• Main".
                text.Spans.Add(CreateBoundSpan(nameof(CustomerAddress.Street)));
                text.Spans.Add(new Span { Text = AppResources._199 });
                text.Spans.Add(new Span { Text = " " });
                text.Spans.Add(CreateBoundSpan(nameof(CustomerAddress.AreaName)));
                text.Spans.Add(new Span { Text = AppResources._199 });
                text.Spans.Add(new Span { Text = " " });
                text.Spans.Add(CreateBoundSpan(nameof(CustomerAddress.CityName)));
                text.Spans.Add(new Span { Text = AppResources._199 });
                text.Spans.Add(new Span { Text = " " });
                text.Spans.Add(CreateBoundSpan(nameof(CustomerAddress.GovernorateName)));

                label.FormattedText = text;
                return label;
            });
        }

        private static Span CreateBoundSpan(string path)
        {
            var span = new Span();
            // The path is resolved against the span's inherited binding context, which is the item
            // of the template.
            span.SetBinding(Span.TextProperty, path);
            return span;
        }

        private object? FindResource(string key)
        {
            // Page resources are checked first, so a key defined here overrides one with the same
            // name on the application.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Falls back to the application-wide dictionary only when the page's own resources
            // lack the key.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
