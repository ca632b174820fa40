/*
 * Wraps a MusicReactColor as a selectable tile: the constructor copies its name and image path
 * into observable fields, and PreviewBrush builds a new solid brush from its primary colour on
 * each read, transparent when no colour is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MineDor.Models;

namespace MineDor.ViewModels;

public partial class MusicReactPresetViewModel : ObservableObject
{
    public MusicReactPresetViewModel()
    {
    }

    public MusicReactPresetViewModel(MusicReactColor color)
    {
        Name = color.Name;
        ImagePath = color.ImagePath;
        Color = color;
    }

    [ObservableProperty] public bool selected;
    [ObservableProperty] public string name;
    [ObservableProperty] public string imagePath;
    [ObservableProperty] public MusicReactColor color;

    /// <summary>The tile's preview: the preset's primary colour.</summary>
    public Avalonia.Media.IBrush PreviewBrush => new Avalonia.Media.SolidColorBrush(Color?.PrimaryColor ?? Avalonia.Media.Colors.Transparent);
}
