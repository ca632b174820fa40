/*
 * Builds a ToggleButton control theme that inherits from a theme resolved by resource key and
 * overrides the text of a chevron TextBlock in its template; both resource lookups go through the
 * passed service provider when the theme is built.
 */
using global::System;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Markup.Xaml.MarkupExtensions;
using global::Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class ResourceDictionaryBuilder
    {
        private partial class CheckmarkIconClosure
        {
            public static object BuildToggleButtonTheme(IServiceProvider serviceProvider)
            {
                var theme = new ControlTheme
                {
                    TargetType = typeof(ToggleButton)
                };
                // The cast throws if the resolved resource is not a ControlTheme.
                theme.BasedOn = (ControlTheme)new StaticResourceExtension("ExpanderToggleButtonTheme").ProvideValue(serviceProvider);

                // Equivalent to "^ /template/ TextBlock#ExpandCollapseChevron": the nesting
                // selector stands for the control the theme is applied to.
                var chevronStyle = new Style
                {
                    Selector = Selectors.Name(
                        Selectors.OfType(Selectors.Template(Selectors.Nesting(null)), typeof(TextBlock)),
                        "ExpandCollapseChevron")
                };

                var chevronTextSetter = new Setter
                {
                    Property = TextBlock.TextProperty,
                    Value = new StaticResourceExtension("ExpanderChevronRightGlyph").ProvideValue(serviceProvider)
                };

                chevronStyle.Add(chevronTextSetter);
                theme.Add(chevronStyle);
                return theme;
            }
        }
    }
}
