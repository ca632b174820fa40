/*
 * Gives the nested relay row builder a static factory method that returns an
 * OptionDisplayConverter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using OnionHopV3.App.Converters;
using OnionHopV3.App.Helpers;
using OnionHopV3.App.ViewModels;
using OnionHopV3.Core.Models;
using Material.Icons;

namespace OnionHopV3.App.Views;

public partial class RelaysPageView : UserControl
{
    private partial class RelayRowBuilder
    {
        public static object BuildOptionDisplayConverter(IServiceProvider serviceProvider)
        {
            // Each call builds a new converter, so no two callers share one instance.
            return new OptionDisplayConverter();
        }
    }
}
