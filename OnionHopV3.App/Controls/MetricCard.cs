using Avalonia;
using Avalonia.Controls.Primitives;

namespace OnionHopV3.App.Controls;

/// <summary>A small card with a title, a large value and a caption (template in App.axaml).</summary>
public class MetricCard : TemplatedControl
{
    public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<MetricCard, string?>(nameof(Title));
    public static readonly StyledProperty<string?> ValueProperty = AvaloniaProperty.Register<MetricCard, string?>(nameof(Value));
    public static readonly StyledProperty<string?> CaptionProperty = AvaloniaProperty.Register<MetricCard, string?>(nameof(Caption));

    public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string? Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
}
