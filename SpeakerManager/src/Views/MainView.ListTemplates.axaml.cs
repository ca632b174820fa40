/*
 * Builds in code the item and panel templates that the main view's lists use for groups, inputs,
 * outputs and checks. Each Create method wraps either a Build method or a horizontal StackPanel in
 * a template, so every list item gets a fresh control tree. The built controls bind to the item's
 * Name, IsSelected, IsChecked and Index, and attach the view's event handlers to each new control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Styling;
namespace SpeakerManager.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// The template ignores its data and index arguments, because the bindings on the built control
    /// read from the item set as its DataContext.
    /// </summary>
    private IDataTemplate CreateGroupItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildGroupItem());
    }

    private ITemplate<Panel?> CreateInputsPanelTemplate()
    {
        // Each use of the template makes a new StackPanel, so the items of one list sit side by
        // side instead of stacking vertically.
        return new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
    }

    private IDataTemplate CreateInputItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildInputItem());
    }

    private ITemplate<Panel?> CreateOutputsPanelTemplate()
    {
        return new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
    }

    private IDataTemplate CreateOutputItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildOutputItem());
    }

    private ITemplate<Panel?> CreateCheckPanelTemplate()
    {
        return new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
    }

    private IDataTemplate CreateCheckItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildCheckItem());
    }

    private Control BuildGroupItem()
    {
        var title = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        title.Bind(TextBlock.TextProperty, new Binding("Name"));

        // FindResource runs once here, from the view. The as cast leaves Theme null when the key
        // is missing or holds something other than a ControlTheme.
        var settingButton = new Button
        {
            VerticalContentAlignment = VerticalAlignment.Center,
            Content = "\uE641",
            FontFamily = new FontFamily("avares://SpeakerManager/Assets/#iconfont"),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            FontSize = 18,
            Margin = new Thickness(5, -4, 5, 0),
            Width = 18,
            Height = 18,
            Background = Brushes.Transparent,
            Theme = this.FindResource("IconStatusButtonTheme") as ControlTheme
        };
        Grid.SetColumn(settingButton, 0);
        settingButton.Click += GroupSettingButton_Click;

        // The two star columns split the card width evenly, about 110 each of the 220. The
        // settings button fills only the first column and leaves the second empty.
        var buttonGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        Grid.SetRow(buttonGrid, 1);
        buttonGrid.Children.Add(settingButton);

        // The title stays in the default row 0, which is 30 high, and the button grid sits in the
        // 40-high row 1, so the card is 70 tall before scaling.
        var layout = new Grid { RowDefinitions = new RowDefinitions("30,40") };
        layout.Children.Add(title);
        layout.Children.Add(buttonGrid);

        var border = new Border { Width = 220, Child = layout };
        border.PointerPressed += Border_PointerPressed_1;
        // Unlike FindResource, the resource observable updates the brush if the resource changes
        // after the card is built.
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("DeviceLinearGradientBrush"));

        // The Viewbox scales the fixed-width card to fit whatever space the list gives it.
        return new Viewbox { Child = border };
    }

    private Control BuildInputItem()
    {
        var radio = new RadioButton
        {
            Margin = new Thickness(4, 0, 4, 0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Width = 80,
            Height = 36,
            Background = this.FindResource("ButtonBackColor") as IBrush,
            GroupName = "Inputs",
            Theme = this.FindResource("FlatRadioButton") as ControlTheme
        };
        // IsChecked binds two-way by default, so clicking writes back to IsSelected. The GroupName
        // makes checking this button uncheck the other radio buttons that share that name.
        radio.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
        radio.Click += InputButtonClick;
        radio.Bind(ContentControl.ContentProperty, CreateIndexBinding("1"));
        return radio;
    }

    private Control BuildOutputItem()
    {
        var radio = new RadioButton
        {
            Margin = new Thickness(4, 0, 4, 0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Width = 80,
            Height = 36,
            Background = this.FindResource("ButtonBackColor") as IBrush,
            GroupName = "Inputs",
            Theme = this.FindResource("FlatRadioButton") as ControlTheme
        };
        radio.Click += OutputButtonClick;
        radio.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
        // No converter parameter is passed here, unlike for inputs and checks, so the converter
        // receives null.
        radio.Bind(ContentControl.ContentProperty, CreateIndexBinding(null));
        return radio;
    }

    private Control BuildCheckItem()
    {
        var check = new CheckBox
        {
            Margin = new Thickness(4, 0, 4, 0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Width = 88,
            Height = 36,
            Background = this.FindResource("ButtonBackColor") as IBrush,
            Theme = this.FindResource("FlatCheckButton") as ControlTheme
        };
        // A CheckBox is not exclusive, so any number of check items can be on at once, each
        // written back to its own IsChecked.
        check.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
        check.Bind(ContentControl.ContentProperty, CreateIndexBinding("1"));
        return check;
    }

    /// <summary>
    /// Builds a binding of the item's Index through the view's IndexToStringConverter. If that
    /// resource is missing, the converter is null and the raw Index value is bound.
    /// </summary>
    private Binding CreateIndexBinding(object? converterParameter)
    {
        var binding = new Binding("Index")
        {
            Converter = this.FindResource("IndexToStringConverter") as IValueConverter
        };
        // A null parameter skips the assignment and leaves ConverterParameter at its default of
        // null, so both paths pass null to the converter.
        if (converterParameter != null)
        {
            binding.ConverterParameter = converterParameter;
        }
        return binding;
    }
}
