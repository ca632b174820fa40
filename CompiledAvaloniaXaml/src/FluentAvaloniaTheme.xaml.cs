/*
 * Builds an Avalonia control theme for Button that inherits from the theme stored under a static
 * resource key and adds a margin setter. The root theme is pushed as the parent context while the
 * base theme is resolved, then popped before it is returned.
 */
namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class ResourceDictionaryBuilder
    {
        partial class CheckmarkIconClosure
        {
            public static object BuildNavigationBackButtonTheme(global::System.IServiceProvider ctx)
            {
            var __context = CreateContext(ctx);
            var __root = new global::Avalonia.Styling.ControlTheme();
            // Stays pushed until the PopParent call, so resource lookup and setters run with the
            // theme as parent.
            __context.PushParent(__root);
            __root.TargetType = typeof(global::Avalonia.Controls.Button);
            // The cast throws if the resource is not a ControlTheme.
            __root.BasedOn = (global::Avalonia.Styling.ControlTheme)new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(@"NavigationBackButtonNormalStyle").ProvideValue(__context);
            __root.Setters.Add(
                    new global::Avalonia.Styling.Setter {
                    // Thickness order is left, top, right, bottom: 4 left, 2 top and bottom, none
                    // right.
                    Property = global::Avalonia.Layout.Layoutable.MarginProperty,
                    Value = new global::Avalonia.Thickness(4.0, 2.0, 0.0, 2.0)
                });
            __context.PopParent();
                return __root;
                
            }
        }
    }
}
