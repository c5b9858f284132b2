/*
 * Builds the page's view tree in code: it merges the login styles into the page resources, then
 * stacks a title, the identifier, a numeric code entry, an error label, a countdown line and
 * action buttons, all bound to context properties and commands. Text and button visibility switch
 * through data triggers on PageMode. Styles are merged before any FindResource call, so style and
 * color lookups can succeed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PrinoTec.Shared.Resources;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using FlowDirectionExtension = Core.FE.XAM.Prism.Extensions.Markup.FlowDirectionExtension;
using RadEntry = Telerik.XamarinForms.Input.RadEntry;

namespace StoreApp.Forms.Views.ResultPages
{
    public sealed partial class IdentifierValidationResultPage : IdentifierValidationResultPageBase
    {
        private void InitializeComponent()
        {
            var pageResources = new ResourceDictionary();
            var loginStyles = new ResourceDictionary();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var codeValidationLabel = new Label();
            nameScope.RegisterName("CodeValidationLabel", codeValidationLabel);
            if (codeValidationLabel.StyleId == null)
            {
                codeValidationLabel.StyleId = "CodeValidationLabel";
            }
            CodeValidationLabel = codeValidationLabel;

            Resources = pageResources;
            loginStyles.SetAndLoadSource(
                new Uri("/Styles/LoginStyles.xaml;assembly=StoreApp.Forms", UriKind.RelativeOrAbsolute),
                "Styles/LoginStyles.xaml",
                typeof(IdentifierValidationResultPage).GetTypeInfo().Assembly,
                null);
            pageResources.MergedDictionaries.Add(loginStyles);

            var serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { this }, FlowDirectionProperty, nameScope));
            FlowDirection = (FlowDirection)((IMarkupExtension)new FlowDirectionExtension()).ProvideValue(serviceProvider);

            SetThemeResource(this, BackgroundColorProperty, "LightBackground", "DarkBackground");
            Padding = new Thickness(15, 15, 15, 25);
            SetBinding(IsBusyProperty, new Binding("IsBusy"));
            NavigationPage.SetHasNavigationBar(this, false);

            var contentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0
            };

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            SetThemeResource(titleLabel, Label.TextColorProperty, "PrimaryColorDark1", "PrimaryColorLight1");
            titleLabel.FontSize = 26;
            titleLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.PhoneNumberValidation, Label.TextProperty, AppResources._104));
            titleLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword, Label.TextProperty, AppResources._104));
            titleLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.EmailValidation, Label.TextProperty, AppResources._245));
            titleLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.EmailValidationFromForgetPassword, Label.TextProperty, AppResources._245));
            contentLayout.Children.Add(titleLabel);

            var identifierLayout = new StackLayout
            {
                Margin = new Thickness(0, 30, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                Spacing = 10
            };

            var descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            SetThemeResource(descriptionLabel, Label.TextColorProperty, "TextColor90Gray", "TextColor10Gray");
            descriptionLabel.FontSize = 16;
            descriptionLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.PhoneNumberValidation, Label.TextProperty, AppResources._105));
            descriptionLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword, Label.TextProperty, AppResources._105));
            descriptionLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.EmailValidation, Label.TextProperty, AppResources._246));
            descriptionLabel.Triggers.Add(CreatePageModeTrigger(typeof(Label), IdentifierValidationResultPageMode.EmailValidationFromForgetPassword, Label.TextProperty, AppResources._246));
            identifierLayout.Children.Add(descriptionLabel);

            var identifierLabel = new Label
            {
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            identifierLabel.SetBinding(Label.TextProperty, new Binding("IdentifierToValidate"));
            SetThemeResource(identifierLabel, Label.TextColorProperty, "TextColor90Gray", "TextColor10Gray");
            identifierLabel.FontSize = 26;
            identifierLayout.Children.Add(identifierLabel);
            contentLayout.Children.Add(identifierLayout);

            var codeEntry = new RadEntry
            {
                Style = (Style)FindResource("LoginEntryStyle"),
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            codeEntry.SetValue(RadEntry.HorizontalTextAlignmentProperty, TextAlignment.Center);
            codeEntry.SetValue(RadEntry.VerticalTextAlignmentProperty, TextAlignment.Center);
            codeEntry.SetBinding(RadEntry.TextProperty, new Binding("Code"));
            SetThemeResource(codeEntry, RadEntry.TextColorProperty, "TextColor90Gray", "TextColor10Gray");
            codeEntry.SetValue(RadEntry.WatermarkTextProperty, AppResources._98);
            SetThemeResource(codeEntry, RadEntry.WatermarkTextColorProperty, "TextColor60Gray", "TextColor40Gray");
            codeEntry.SetValue(RadEntry.KeyboardProperty, Keyboard.Numeric);
            contentLayout.Children.Add(codeEntry);

            codeValidationLabel.HorizontalOptions = LayoutOptions.Start;
            codeValidationLabel.VerticalOptions = LayoutOptions.Center;
            codeValidationLabel.TextColor = Color.Red;
            codeValidationLabel.FontFamily = "AF-BK";
            codeValidationLabel.FontAttributes = FontAttributes.Bold;
            contentLayout.Children.Add(codeValidationLabel);

            var timerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            var timerPrefixLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources._102
            };
            SetThemeResource(timerPrefixLabel, Label.TextColorProperty, "TextColor90Gray", "TextColor10Gray");
            timerLayout.Children.Add(timerPrefixLabel);

            var codeValidationTimeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            codeValidationTimeLabel.SetBinding(Label.TextProperty, new Binding("CodeValidationTime"));
            SetThemeResource(codeValidationTimeLabel, Label.TextColorProperty, "PrimaryColorDark1", "PrimaryColorLight1");
            codeValidationTimeLabel.TextDecorations = TextDecorations.Underline;
            codeValidationTimeLabel.FontFamily = "AF-BK";
            codeValidationTimeLabel.FontAttributes = FontAttributes.Bold;
            timerLayout.Children.Add(codeValidationTimeLabel);

            var timerSuffixLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources._103
            };
            SetThemeResource(timerSuffixLabel, Label.TextColorProperty, "TextColor90Gray", "TextColor10Gray");
            timerLayout.Children.Add(timerSuffixLabel);
            contentLayout.Children.Add(timerLayout);

            var actionsLayout = new StackLayout
            {
                Margin = new Thickness(0, 25, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                Spacing = 15
            };

            var validateButton = new Button
            {
                Style = (Style)FindResource("PrimaryMainActionButtonStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = AppResources._99
            };
            validateButton.SetBinding(Button.CommandProperty, new Binding("ValidateCodeCommand"));
            actionsLayout.Children.Add(validateButton);

            var changePhoneNumberButton = new Button
            {
                Style = (Style)FindResource("PrimaryMainActionButtonStyle"),
                IsVisible = false,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = AppResources._100
            };
            changePhoneNumberButton.SetBinding(Button.CommandProperty, new Binding("GoToChangePhoneNumberCommand"));
            changePhoneNumberButton.Triggers.Add(CreatePageModeTrigger(typeof(VisualElement), IdentifierValidationResultPageMode.PhoneNumberValidation, IsVisibleProperty, true));
            actionsLayout.Children.Add(changePhoneNumberButton);

            var resendCodeButton = new Button
            {
                Style = (Style)FindResource("PrimaryMainActionButtonStyle"),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = AppResources._101
            };
            resendCodeButton.SetBinding(Button.CommandProperty, new Binding("ResendCodeCommand"));
            resendCodeButton.Triggers.Add(CreatePageModeTrigger(typeof(VisualElement), IdentifierValidationResultPageMode.PhoneNumberValidation, IsVisibleProperty, true));
            resendCodeButton.Triggers.Add(CreatePageModeTrigger(typeof(VisualElement), IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword, IsVisibleProperty, true));
            actionsLayout.Children.Add(resendCodeButton);
            contentLayout.Children.Add(actionsLayout);

            Content = contentLayout;
        }

        /// <summary>
        /// Each trigger matches PageMode to one mode, so two modes share a text only through two
        /// triggers, as the phone modes do for the title.
        /// </summary>
        private static DataTrigger CreatePageModeTrigger(Type targetType, IdentifierValidationResultPageMode mode, BindableProperty property, object value)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("PageMode"),
                Value = mode
            };
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }

        private void SetThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey)
        {
            // Both keys are resolved at once, so a missing theme key throws during
            // InitializeComponent.
            target.SetOnAppTheme(property, FindResource(lightKey), FindResource(darkKey));
        }

        private object FindResource(string key)
        {
            // Page resources, including the merged login styles, win over application resources,
            // and a key found in neither throws instead of yielding null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
