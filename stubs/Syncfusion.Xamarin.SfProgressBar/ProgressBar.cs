// Stand-in for Syncfusion's SfProgressBar (Syncfusion.XForms.ProgressBar) and Syncfusion.Licensing: the step bar and its steps only store their values;
// the licence check takes no key as valid, so the first control created says once, on standard output, that no valid licence is registered.
using System;
using System.Threading;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus { NotStarted, InProgress, Completed }

    public enum StepProgressBarOrientation { Horizontal }

    public class SfStepProgressBar : Layout<StepView>
    {
        public SfStepProgressBar() => SyncfusionLicenseProvider.ValidateLicense();

        public StepProgressBarOrientation Orientation { get; set; }
    }

    public class StepView : View
    {
        public StepView() => SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty ProgressValueProperty = BindableProperty.Create(nameof(ProgressValue), typeof(double), typeof(StepView), 0d);
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(StepStatus), typeof(StepView), StepStatus.NotStarted);
        public static readonly BindableProperty PrimaryFormattedTextProperty = BindableProperty.Create(nameof(PrimaryFormattedText), typeof(FormattedString), typeof(StepView));
        public static readonly BindableProperty SecondaryFormattedTextProperty = BindableProperty.Create(nameof(SecondaryFormattedText), typeof(FormattedString), typeof(StepView));

        public double ProgressValue { get => (double)GetValue(ProgressValueProperty); set => SetValue(ProgressValueProperty, value); }
        public StepStatus Status { get => (StepStatus)GetValue(StatusProperty); set => SetValue(StatusProperty, value); }
        public FormattedString PrimaryFormattedText { get => (FormattedString)GetValue(PrimaryFormattedTextProperty); set => SetValue(PrimaryFormattedTextProperty, value); }
        public FormattedString SecondaryFormattedText { get => (FormattedString)GetValue(SecondaryFormattedTextProperty); set => SetValue(SecondaryFormattedTextProperty, value); }
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static int _unlicensedReported;

        // The stand-in cannot validate a key against Syncfusion's licences, so it takes none as valid: a registered key licenses nothing.
        public static void RegisterLicense(string licenseKey) { }

        /// <summary>Called by each control created: with no valid licence registered, the first one says so once; the app goes on.</summary>
        internal static void ValidateLicense()
        {
            if (Interlocked.Exchange(ref _unlicensedReported, 1) == 0)
                Console.WriteLine("Syncfusion licence: no valid licence key is registered for this application (Syncfusion.SfProgressBar.XForms).");
        }
    }
}
