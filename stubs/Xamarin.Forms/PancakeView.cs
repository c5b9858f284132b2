// Stand-in for Xamarin.Forms.PancakeView: a ContentView whose corner, shadow and border only store their values.
using System;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));
        public static readonly BindableProperty ShadowProperty = BindableProperty.Create(nameof(Shadow), typeof(DropShadow), typeof(PancakeView));
        public static readonly BindableProperty BorderProperty = BindableProperty.Create(nameof(Border), typeof(Border), typeof(PancakeView));

        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public DropShadow Shadow { get => (DropShadow)GetValue(ShadowProperty); set => SetValue(ShadowProperty, value); }
        public Border Border { get => (Border)GetValue(BorderProperty); set => SetValue(BorderProperty, value); }
    }

    public class DropShadow : BindableObject
    {
        public Color Color { get; set; } = Color.Black;
        public float Opacity { get; set; } = 0.4f;
        public Point Offset { get; set; }
        public float BlurRadius { get; set; } = 10;
    }

    public class Border : BindableObject
    {
        public Color Color { get; set; } = Color.Default;
        public int Thickness { get; set; }
        public DashPattern DashPattern { get; set; }
    }

    public class DashPattern { }

    public class ShadowMarkupExtension : IMarkupExtension<DropShadow>
    {
        public Color Color { get; set; } = Color.Black;
        public float Opacity { get; set; } = 0.4f;
        public Point Offset { get; set; }
        public float BlurRadius { get; set; } = 10;

        public DropShadow ProvideValue(IServiceProvider serviceProvider)
            => new DropShadow { Color = Color, Opacity = Opacity, Offset = Offset, BlurRadius = BlurRadius };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public class BorderMarkupExtension : IMarkupExtension<Border>
    {
        public Color Color { get; set; } = Color.Default;
        public int Thickness { get; set; }

        public Border ProvideValue(IServiceProvider serviceProvider) => new Border { Color = Color, Thickness = Thickness };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
