/*
 * Checks that ResourceDictionaryBuilder.Populate fills a dictionary with control themes built from
 * a base resource, a checkmark icon and an items panel template, all checked on lookup. Tests
 * marked AvaloniaFact run on the headless platform that TestApp sets up. TestApp's FluentAvalonia
 * theme supplies the app resources that the expander theme is based on. Plain Fact tests use no
 * app and no parent provider. A missing or wrongly typed base resource shows up only when its
 * theme is looked up, not during Populate.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Controls;

[assembly: AvaloniaTestApplication(typeof(CompiledAvaloniaXaml.Tests.TestApp))]

namespace CompiledAvaloniaXaml.Tests;

public class TestApp : Application
{
    /// <summary>
    /// The FluentAvalonia theme puts keys such as ExpanderToggleButtonTheme and
    /// ExpanderChevronRightGlyph into Application.Current, which the expander test reads back.
    /// </summary>
    public override void Initialize() => Styles.Add(new FluentAvaloniaTheme());
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

public class ResourceDictionaryBuilderTests
{
    /// <summary>
    /// Populates the dictionary in place and returns that same instance, so a test can create, fill
    /// and index a dictionary in one expression; parent stays null when no app resources are
    /// needed.
    /// </summary>
    private static ResourceDictionary Populated(ResourceDictionary dictionary, IServiceProvider? parent = null)
    {
        ResourceDictionaryBuilder.Populate(dictionary, parent);
        return dictionary;
    }

    /// <summary>The parent an app hands in: its FluentAvalonia resources, below the dictionary's own.</summary>
    private static IServiceProvider AppParent => XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null!);

    [AvaloniaFact]
    public void BackButtonThemeIsBasedOnTheHandedInStyleWithAMargin()
    {
        var normal = new ControlTheme(typeof(Button));
        var dictionary = Populated(new ResourceDictionary { ["NavigationBackButtonNormalStyle"] = normal }, AppParent);
        var theme = Assert.IsType<ControlTheme>(dictionary["NavigationBackButtonTheme"]);
        Assert.Equal(typeof(Button), theme.TargetType);
        Assert.Same(normal, theme.BasedOn);
        var margin = Assert.IsType<Setter>(Assert.Single(theme.Setters));
        // The margin of 4, 2, 0, 2 is the only setter the back button theme adds on top of its
        // base.
        Assert.Equal((Layoutable.MarginProperty, new Thickness(4, 2, 0, 2)), (margin.Property, margin.Value));
        // A second lookup returns the same instance, so this theme is built once and then kept,
        // unlike the checkmark icon below.
        Assert.Same(theme, dictionary["NavigationBackButtonTheme"]);
    }

    [AvaloniaFact]
    public void ExpanderToggleThemeIsBasedOnTheAppsToggleThemeAndShowsItsChevronGlyph()
    {
        // Returns null for a key the app lacks, so the IsType assertion below fails with a type
        // message instead of a lookup throwing.
        object? App(string key) => Application.Current!.TryGetResource(key, null, out var value) ? value : null;
        var theme = Assert.IsType<ControlTheme>(Populated(new ResourceDictionary(), AppParent)["ExpanderToggleTheme"]);
        Assert.Equal(typeof(ToggleButton), theme.TargetType);
        Assert.Same(Assert.IsType<ControlTheme>(App("ExpanderToggleButtonTheme")), theme.BasedOn);
        var chevron = Assert.IsType<Style>(Assert.Single(theme.Children));
        // The single nested style reaches, through the themed toggle's own template, the TextBlock
        // named ExpandCollapseChevron.
        Assert.Equal("^ /template/ TextBlock#ExpandCollapseChevron", chevron.Selector!.ToString());
        var text = Assert.IsType<Setter>(Assert.Single(chevron.Setters));
        Assert.Equal((TextBlock.TextProperty, App("ExpanderChevronRightGlyph")), (text.Property, text.Value));
    }

    [Fact]
    public void CheckmarkIconIsANewSymbolIconAtEachLookup()
    {
        var dictionary = Populated(new ResourceDictionary());
        var icon = Assert.IsType<FASymbolIconSource>(dictionary["CheckmarkIcon"]);
        Assert.Equal(FASymbol.Checkmark, icon.Symbol);
        // Each lookup yields a new icon source, so two lookups give two distinct objects.
        Assert.NotSame(icon, dictionary["CheckmarkIcon"]);
    }

    [Fact]
    public void PanelTemplateBuildsANewVirtualizingStackPanelEachTime()
    {
        var template = Assert.IsType<ItemsPanelTemplate>(Populated(new ResourceDictionary())["VirtualizingStackPanel"]);
        var panel = Assert.IsType<VirtualizingStackPanel>(template.Build());
        // Build creates a new panel on every call, so two builds never share one panel.
        Assert.NotSame(panel, template.Build());
    }

    [Fact]
    public void ThemesThrowWhenTheBaseResourceIsMissingOrNotAControlTheme()
    {
        var empty = Populated(new ResourceDictionary());
        // With no parent and no base key in the dictionary, the lookup itself throws
        // KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => empty["NavigationBackButtonTheme"]);
        Assert.Throws<KeyNotFoundException>(() => empty["ExpanderToggleTheme"]);
        // Strings stored under the base keys make the cast to ControlTheme fail when the themes
        // are looked up.
        var wrong = Populated(new ResourceDictionary { ["NavigationBackButtonNormalStyle"] = "x", ["ExpanderToggleButtonTheme"] = "y" });
        Assert.Throws<InvalidCastException>(() => wrong["NavigationBackButtonTheme"]);
        Assert.Throws<InvalidCastException>(() => wrong["ExpanderToggleTheme"]);
    }
}
