/*
 * Code-behind for an Avalonia user control; its constructor builds the control from the AXAML
 * markup that matches this partial class.
 */
using Newtonsoft.Json.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using MineDor;
using MineDor.ViewModels;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using Avalonia.Automation;

namespace MineDor.Views;

public partial class EqualizerView : UserControl
{
    /// <summary>
    /// Requires a MainWindowViewModel to construct; code that reads named controls from the markup
    /// must run after InitializeComponent, because those controls do not exist before it.
    /// </summary>
    public EqualizerView(MainWindowViewModel viewModel)
    {
        // Initialize all components including AXAML
        InitializeComponent();
    }
}
