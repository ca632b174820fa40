/*
 * Builds an icon source set to the checkmark symbol, as a factory that takes a service provider
 * and returns the result typed as object.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;


namespace CompiledAvaloniaXaml
{
    public partial class ResourceDictionaryBuilder
    {

        private partial class CheckmarkIconClosure
        {
            /// <summary>
            /// Each call returns a new instance, so no two callers share one icon source.
            /// </summary>
            public static object BuildCheckmarkIcon(global::System.IServiceProvider serviceProvider)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles?> context = CreateContext(serviceProvider);
                return new global::FluentAvalonia.UI.Controls.FASymbolIconSource
                {
                    // Only the symbol is set here, so every other property keeps its default
                    // value.
                    @Symbol = global::FluentAvalonia.UI.Controls.FASymbol.Checkmark,
                };
            }
        }
    }
}
