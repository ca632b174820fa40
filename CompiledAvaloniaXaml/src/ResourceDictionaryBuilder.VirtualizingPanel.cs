/*
 * Creates an Avalonia VirtualizingStackPanel, records it as the context's intermediate root, and
 * runs an empty initialization pass before returning it.
 */
namespace CompiledAvaloniaXaml
{
    using System;

    public partial class ResourceDictionaryBuilder
    {
        partial class VirtualizingPanelBuilder
        {
            public static object BuildVirtualizingStackPanel(global::System.IServiceProvider serviceProvider)
            {
                var ctx = CreateContext(serviceProvider);
                ctx.IntermediateRoot = new global::Avalonia.Controls.VirtualizingStackPanel();
                var panel = ctx.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)(panel)).BeginInit();
                ((global::System.ComponentModel.ISupportInitialize)(panel)).EndInit();
                // No properties are set between BeginInit and EndInit, so the panel keeps its
                // default values.
                return panel;
            }
        }
    }
}
