// Stand-in for DevExpress.XamarinForms.Editors: the numeric editor stores its value and limits and raises ValueChanged when the value changes.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public class NumericEdit : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(decimal?), typeof(NumericEdit), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((NumericEdit)b).ValueChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(decimal?), typeof(NumericEdit));
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(decimal?), typeof(NumericEdit));
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(decimal), typeof(NumericEdit), 1m);

        public decimal? Value { get => (decimal?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public decimal? MinValue { get => (decimal?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public decimal? MaxValue { get => (decimal?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public decimal StepValue { get => (decimal)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }

        public event EventHandler ValueChanged;
        /// <summary>
        /// This stub never raises these three events; the DevExpress editor raises them on user
        /// input.
        /// </summary>
        public event HandledEventHandler UpIconClicked;
        public event HandledEventHandler DownIconClicked;
        public event EventHandler Completed;
    }
}
