/*
 * Creates the relays page as an Avalonia user control whose constructor only loads the page's
 * markup layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using OnionHopV3.App.Messages;
using OnionHopV3.App.Resources.Localization;
using OnionHopV3.Core.Bridge;
using OnionHopV3.Core.Diagnostics;
using OnionHopV3.Core.Forwarder;
using OnionHopV3.Core.Services;

namespace OnionHopV3.App.Views;

public partial class RelaysPageView : UserControl
{
    public RelaysPageView()
    {
        // Loads the paired AXAML layout; named controls are not set until this call runs.
        InitializeComponent();
    }
}
