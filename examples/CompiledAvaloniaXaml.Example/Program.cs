// Puts the 003 builders into a dictionary whose base resources come from FluentAvaloniaTheme
// (in a headless application) and prints what each key resolves to.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using CompiledAvaloniaXaml;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Controls;

// Sets up the headless platform without starting it and loads the theme into the application's
// styles before the dictionary is filled. It then reads the two control themes, casting each entry
// to its expected type, and checks that the icon and panel entries give distinct instances on
// repeated lookup or build.
AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).SetupWithoutStarting();
Application.Current!.Styles.Add(new FluentAvaloniaTheme());
var dictionary = new ResourceDictionary();
ResourceDictionaryBuilder.Populate(dictionary, XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null!));

foreach (var key in new[] { "NavigationBackButtonTheme", "ExpanderToggleTheme" })
{
    var theme = (ControlTheme)dictionary[key]!;
    // The first setter comes from the theme itself or, when it has none, from its first nested
    // child, which is cast to Style.
    var setter = (Setter)(theme.Setters.Count > 0 ? theme.Setters[0] : ((Style)theme.Children[0]).Setters[0]);
    Console.WriteLine($"{key}: ControlTheme for {theme.TargetType!.Name}, BasedOn a theme for {theme.BasedOn?.TargetType?.Name}, {setter.Property!.Name} = {Show(setter.Value)}");
}
var icon = (FASymbolIconSource)dictionary["CheckmarkIcon"]!;
// The second lookup is compared by reference with the first, so True means each lookup yields a
// distinct object.
Console.WriteLine($"CheckmarkIcon: {icon.GetType().Name}, Symbol = {icon.Symbol}, new at each lookup: {!ReferenceEquals(icon, dictionary["CheckmarkIcon"])}");
var template = (ItemsPanelTemplate)dictionary["VirtualizingStackPanel"]!;
var panel = template.Build();
Console.WriteLine($"VirtualizingStackPanel: {template.GetType().Name} builds a {panel.GetType().Name}, new at each call: {!ReferenceEquals(panel, template.Build())}");

// Strings print as their UTF-16 code units, e.g. "ab" gives "U+0061 U+0062"; other values use
// default formatting, with null printing as empty.
static string Show(object? value) => value is string s ? string.Join(" ", s.Select(c => $"U+{(int)c:X4}")) : $"{value}";
