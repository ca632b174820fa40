/*
 * Shows the localized version string in the text block once the control has loaded, and counts
 * quick left clicks on that text. When ten clicks arrive with no gap over one second between them,
 * a password prompt opens. A matching password turns on the feature settings flag of the
 * MainViewModel held in DataContext, and a wrong one shows an error message.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace SpeakerManager
{
    public partial class AboutDialog : UserControl
    {
        /// <summary>
        /// This is the longest gap between two clicks for them to count in the same run.
        /// </summary>
        private static readonly TimeSpan MaxInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// MinValue makes the first click always start a new run, because any gap measured from it
        /// exceeds MaxInterval.
        /// </summary>
        private DateTime _lastClickTime = DateTime.MinValue;
        private int _clickCount = 0;
        public AboutDialog()
        {
            InitializeComponent();
            Loaded += AboutDialog_Loaded;
        }

        private void AboutDialog_Loaded(object? sender, RoutedEventArgs e)
        {
            versionText.Text = Assets.Resources.GetString("Version") + ":" + Assets.Resources.GetString("VersionString");
        }

        private async void OnTextBlockPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            PointerPointProperties point = e.GetCurrentPoint(this).Properties;
            if(!point.IsLeftButtonPressed) 
            {
                return;
            } 
            DateTime now = DateTime.UtcNow;
            // For example, with clicks at 0.0s, 0.5s and 1.7s, the 1.2s gap resets the count, so
            // the third click counts as the first of a new run.
            if (now - _lastClickTime > MaxInterval)
            {
                _clickCount = 0;
            }

            _lastClickTime = now;
            _clickCount++;

            if (_clickCount >= 10)
            {
                // Both values are reset so that the next prompt again needs a full run of ten
                // quick clicks.
                _clickCount = 0;
                _lastClickTime = DateTime.MinValue;
                FAContentDialog dialog=new FAContentDialog()
                {
                    PrimaryButtonText=Assets.Resources.GetString("OK"),
                    CloseButtonText = Assets.Resources.GetString("Cancel")
                };
                dialog.BorderThickness=new Avalonia.Thickness(2);
                var dialogContent = new EnterAdminPasswordDialog();
                dialogContent.Width = 300;
                dialogContent.Height = 120;
                dialog.Content = dialogContent;
                dialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"), 1);
                var result=await dialog.ShowAsync();
                if(result == FAContentDialogResult.Primary) 
                {
                    var pwd= dialogContent.GetPassword();
                    if (pwd == "ADMIN_PASSWORD_PLACEHOLDER")
                    {
                        // If DataContext is not a MainViewModel, a correct password changes
                        // nothing.
                        if (this.DataContext is MainViewModel vm)
                        {
                            vm.IsFeatureSettingsVisiable = true;
                        }
                    }
                    else 
                    {
                        await MessageContentDialog.ShowMessage(Assets.Resources.GetString("PasswordError"));
                        return;
                    }
                }
            }
        }
    }
}
