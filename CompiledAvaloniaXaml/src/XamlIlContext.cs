// Own code, written from the builders' calls: the context, helpers and entry point that Avalonia's
// XAML compiler would emit into IL for an assembly with .axaml files. This library has none, so
// these are the only CompiledAvaloniaXaml.XamlIlContext/XamlIlHelpers in it.
using Avalonia.Controls;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class ResourceDictionaryBuilder
    {
        internal static XamlIlContext.Context<Styles?> CreateContext(IServiceProvider? sp) => new(sp);

        /// <summary>
        /// Adds the builders to <paramref name="dictionary"/> as deferred resources. Their base
        /// resources are looked up, when a key is first resolved, in the dictionary and then in
        /// the parent stack of <paramref name="parent"/> (for an application:
        /// <c>XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null)</c>).
        /// </summary>
        public static void Populate(ResourceDictionary dictionary, IServiceProvider? parent = null)
        {
            var ctx = CreateContext(parent);
            ctx.PushParent(dictionary);
            Deferred Of(Func<IServiceProvider, object> build) => new(XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<object>(build, ctx));
            dictionary.AddDeferred("NavigationBackButtonTheme", Of(CheckmarkIconClosure.BuildNavigationBackButtonTheme));
            dictionary.AddDeferred("ExpanderToggleTheme", Of(ToggleButtonThemeBuilder.BuildExpanderToggleTheme));
            dictionary.AddNotSharedDeferred("CheckmarkIcon", Of(CheckmarkIconClosure.BuildCheckmarkIcon));
            dictionary["VirtualizingStackPanel"] = new ItemsPanelTemplate { Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(VirtualizingPanelBuilder.BuildVirtualizingStackPanel, ctx) };
            ctx.PopParent();
        }

        private sealed class Deferred(Func<IServiceProvider, object> build) : IDeferredContent
        {
            public object? Build(IServiceProvider? sp) => build(sp!);
        }
    }

    internal static class XamlIlContext
    {
        /// <summary>Parent stack, target and root of one build, over the provider it was made from.</summary>
        public class Context<TTarget>(IServiceProvider? parent) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget, IRootObjectProvider
        {
            private readonly List<object> _parents = new(); // innermost first
            public object IntermediateRoot { get; set; } = null!;
            public object? ProvideTargetProperty { get; set; }
            public void PushParent(object o) => _parents.Insert(0, o);
            public void PopParent() => _parents.RemoveAt(0);
            public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : parent?.GetService(serviceType);
            public IEnumerable<object> Parents => _parents.Concat(parent?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) is IAvaloniaXamlIlParentStackProvider p ? p.Parents : []);
            public object TargetObject => _parents.FirstOrDefault()!;
            public object TargetProperty => ProvideTargetProperty!;
            public object RootObject => (parent?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject!;
            public object IntermediateRootObject => IntermediateRoot;
        }
    }

    internal static class XamlIlHelpers
    {
        // The target properties of ThemeInclude's two StaticResource lookups.
        public static IPropertyInfo ControlThemeBasedOnProperty() => new ReflectionClrPropertyInfo(typeof(ControlTheme).GetProperty(nameof(ControlTheme.BasedOn))!);
        public static IPropertyInfo SetterValueProperty() => new ReflectionClrPropertyInfo(typeof(Setter).GetProperty(nameof(Setter.Value))!);
    }
}
