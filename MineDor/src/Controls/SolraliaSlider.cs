using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace MineDor.Controls;

/// <summary>Arguments of <see cref="SolraliaSlider.UserDragCompleted"/>: the slider's value when the user let go.</summary>
public class UserDragCompletedEventArgs(RoutedEvent routedEvent, object source, double value) : RoutedEventArgs(routedEvent, source)
{
    public double Value { get; } = value;
}

/// <summary>A slider that raises <see cref="UserDragCompleted"/> when the user releases its thumb.</summary>
public class SolraliaSlider : Slider
{
    public static readonly RoutedEvent<UserDragCompletedEventArgs> UserDragCompletedEvent =
        RoutedEvent.Register<SolraliaSlider, UserDragCompletedEventArgs>(nameof(UserDragCompleted), RoutingStrategies.Bubble);

    public event EventHandler<UserDragCompletedEventArgs> UserDragCompleted
    {
        add => AddHandler(UserDragCompletedEvent, value);
        remove => RemoveHandler(UserDragCompletedEvent, value);
    }

    protected override Type StyleKeyOverride => typeof(Slider);

    public SolraliaSlider()
    {
        AddHandler(Thumb.DragCompletedEvent, (_, _) => RaiseEvent(new UserDragCompletedEventArgs(UserDragCompletedEvent, this, Value)),
            RoutingStrategies.Bubble, handledEventsToo: true);
    }
}
