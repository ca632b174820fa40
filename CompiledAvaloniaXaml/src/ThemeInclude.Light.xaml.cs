/*
 * Builds a control theme for ToggleButton that inherits from the "ExpanderToggleButtonTheme"
 * resource and adds one style, which sets the Text of the chevron TextBlock in the toggle's
 * template from the "ExpanderChevronRightGlyph" resource. The context from CreateContext keeps a
 * parent stack: the theme, style and setter are each pushed before their members are filled in and
 * popped once finished, so resource lookups run with that chain in place.
 */
namespace CompiledAvaloniaXaml
{
    public partial class ResourceDictionaryBuilder
    {
        private class ToggleButtonThemeBuilder
        {
            public static object BuildExpanderToggleTheme(global::System.IServiceProvider param)
            {
                var __avares_1 = CreateContext(param);
                var __ctx_8_1 = __avares_1;
                var __ctx_8_2 = __avares_1;
                var __avares_3 = new global::Avalonia.Styling.ControlTheme();
                // The three pushes (theme, style, setter) are matched by the three PopParent calls
                // near the end, in reverse order.
                __ctx_8_1.PushParent(__avares_3);
                __avares_3.TargetType = typeof(global::Avalonia.Controls.Primitives.ToggleButton);
                var __ctx_9_3 = __avares_3;
                var __ctx_9_4 = __avares_3;
                var __avares_5 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension((object)"ExpanderToggleButtonTheme");
                var __ctx_10_6 = __ctx_8_1;
                // Marks BasedOn as the property being resolved, only for this ProvideValue call;
                // it is cleared right after so later lookups do not see it.
                __ctx_8_1.ProvideTargetProperty = XamlIlHelpers.ControlThemeBasedOnProperty();
                var __avares_4 = __avares_5.ProvideValue((global::System.IServiceProvider)__ctx_10_6);
                __ctx_8_1.ProvideTargetProperty = null;
                // An explicit cast, so a resource that is not a ControlTheme throws
                // InvalidCastException here.
                __ctx_9_4.BasedOn = (global::Avalonia.Styling.ControlTheme)__avares_4;
                var __avares_7 = new global::Avalonia.Styling.Style();
                __ctx_8_1.PushParent(__avares_7);
                // Read inside out: the themed ToggleButton itself, then its template, then a
                // TextBlock named ExpandCollapseChevron.
                __avares_7.Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting((global::Avalonia.Styling.Selector)null)), typeof(global::Avalonia.Controls.TextBlock)), "ExpandCollapseChevron");
                var __ctx_11_7 = __avares_7;
                var __ctx_11_8 = __avares_7;
                var __avares_9 = new global::Avalonia.Styling.Setter();
                __ctx_8_1.PushParent(__avares_9);
                __avares_9.Property = (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.TextBlock.TextProperty;
                var __ctx_12_9 = __avares_9;
                var __ctx_12_10 = __avares_9;
                var __avares_11 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension((object)"ExpanderChevronRightGlyph");
                var __ctx_13_12 = __ctx_8_1;
                __ctx_8_1.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                var __avares_10 = __avares_11.ProvideValue((global::System.IServiceProvider)__ctx_13_12);
                __ctx_8_1.ProvideTargetProperty = null;
                __ctx_12_10.Value = __avares_10;
                // The setter is popped before it is added to its style, and the style likewise
                // before it joins the theme.
                __ctx_8_2.PopParent();
                ((global::Avalonia.Styling.StyleBase)__ctx_11_7).Add((global::Avalonia.Styling.SetterBase)__ctx_12_9);
                __ctx_8_2.PopParent();
                ((global::Avalonia.Styling.StyleBase)__ctx_9_3).Add((global::Avalonia.Styling.IStyle)__ctx_11_8);
                __ctx_8_2.PopParent();
                return __ctx_9_3;
            }
        }
    }
}
