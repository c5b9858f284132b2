// Stand-in for Xamarin.CommunityToolkit: TouchEffect attached properties store their values, EqualConverter compares, XCT.Init does nothing.
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// The attached properties are only stored: unlike the toolkit, nothing here runs Command or
    /// LongPressCommand on a tap or a long press.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressDurationProperty = BindableProperty.CreateAttached("LongPressDuration", typeof(int), typeof(TouchEffect), 500);
        public static readonly BindableProperty NativeAnimationProperty = BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public TouchEffect() : base("XamarinCommunityToolkit.TouchEffect") { }

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);
        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);
        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);
        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);
        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);
        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);
        public static void SetLongPressCommandParameter(BindableObject bindable, object value) => bindable.SetValue(LongPressCommandParameterProperty, value);
        public static int GetLongPressDuration(BindableObject bindable) => (int)bindable.GetValue(LongPressDurationProperty);
        public static void SetLongPressDuration(BindableObject bindable, int value) => bindable.SetValue(LongPressDurationProperty, value);
        public static bool GetNativeAnimation(BindableObject bindable) => (bool)bindable.GetValue(NativeAnimationProperty);
        public static void SetNativeAnimation(BindableObject bindable, bool value) => bindable.SetValue(NativeAnimationProperty, value);
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum LayoutState { None, Loading, Saving, Success, Error, Empty, Custom }
}

namespace Xamarin.CommunityToolkit.Converters
{
    public class EqualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    // The app only names this namespace in a using directive; the type keeps the namespace in existence.
    static class NamespaceAnchor { }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // The app only names this namespace in a using directive; the type keeps the namespace in existence.
    static class NamespaceAnchor { }
}
