// Stand-in for Syncfusion's SfProgressBar (Syncfusion.XForms.ProgressBar) and Syncfusion.Licensing: the step bar and its steps only store their values.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus { NotStarted, InProgress, Completed }

    public enum StepProgressBarOrientation { Horizontal }

    public class SfStepProgressBar : Layout<StepView>
    {
        public StepProgressBarOrientation Orientation { get; set; }
    }

    public class StepView : View
    {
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
        // No licence is checked here.
        public static void RegisterLicense(string licenseKey) { }
    }
}
