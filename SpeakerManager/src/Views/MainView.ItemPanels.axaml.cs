/*
 * The item panels and templates that InitializeComponent (MainView.InitializeComponent.axaml.cs)
 * and BuildDeviceCard (MainView.xaml.cs) ask for, joined to the builders of the other pieces: the
 * device card, ListTemplates input and output panels, LinkCheckBoxes link panels and check boxes,
 * MeterTemplates meter panels and templates.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace SpeakerManager.Views;

public partial class MainView
{
    private Control BuildDeviceItem() => BuildDeviceCard();
    private Panel BuildInputLinkPanel() => (Panel)BuildItemsPanel();
    private Panel BuildOutputLinkPanel() => (Panel)BuildItemsPanel();
    private Control BuildInputLinkItem() => BuildItemCheckBox();
    private Control BuildOutputLinkItem() => BuildItemCheckBox();
    private Panel BuildInputsPanel() => CreateInputsPanelTemplate().Build();
    private Panel BuildOutputsPanel() => CreateOutputsPanelTemplate().Build();
    private ITemplate<Panel?> BuildMeterItemsPanel() => CreateMeterItemsPanel();
    private IDataTemplate BuildMeterItemTemplate() => CreateMeterItemTemplate("2");
    private ITemplate<Panel?> BuildIndicatorItemsPanel() => CreateMeterItemsPanel();
    private IDataTemplate BuildIndicatorItemTemplate() => CreateMeterItemTemplate("3");
}
