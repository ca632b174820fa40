/*
 * Ties this user control class to its layout markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SpeakerManager.Views;

public partial class LimiterView : UserControl
{
    public LimiterView()
    {
        // Named controls in the markup are unavailable until this runs.
        InitializeComponent();
    }

    /// <summary>The page has no markup: LimiterView.Layout.axaml.cs builds it.</summary>
    private void InitializeComponent() => BuildLayout();
}
