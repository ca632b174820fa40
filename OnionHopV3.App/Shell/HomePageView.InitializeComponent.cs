namespace OnionHopV3.App.Views;

// HomePageView has no .axaml: its tree is built in code by BuildLayout.
public partial class HomePageView
{
    private void InitializeComponent() => BuildLayout(this);
}
