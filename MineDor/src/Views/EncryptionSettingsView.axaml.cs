/*
 * Avalonia user control whose constructor builds its interface from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MineDor.ViewModels;

namespace MineDor.Views
{
    public partial class EncryptionSettingsView : UserControl
    {
        public EncryptionSettingsView()
        {
            // Controls named in the markup exist only after this call.
            InitializeComponent();
        }
    }
} 
