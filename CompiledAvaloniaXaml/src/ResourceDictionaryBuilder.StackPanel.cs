/*
 * Creates a VirtualizingStackPanel, stores it as the context's intermediate root, runs its
 * initialization pass and returns it.
 */
#nullable enable
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CompiledAvaloniaXaml
{
    public partial class ResourceDictionaryBuilder
    {
        private partial class CheckmarkIconClosure
        {
            public static object BuildStackPanel(global::System.IServiceProvider serviceProvider)
            {
                XamlIlContext.Context<Avalonia.Styling.Styles> parent_ctx = CreateContext(serviceProvider);
                parent_ctx.IntermediateRoot = new global::Avalonia.Controls.VirtualizingStackPanel();
                object obj = parent_ctx.IntermediateRoot;
                global::System.ComponentModel.ISupportInitialize i = (global::System.ComponentModel.ISupportInitialize)obj;
                // No properties are set between BeginInit and EndInit, so the panel is returned
                // with default values.
                i.BeginInit();
                i.EndInit();
                return obj;
            }
        }
    }
}
