/*
 * Builds the main window with its content drawn into the title bar and passes its MainView to
 * App.MainView. It ends the process as soon as closing begins.
 */
using System;
using Avalonia;
using Avalonia.Reactive;
using SpeakerManager.ViewModels;
using FluentAvalonia.UI.Windowing;

namespace  SpeakerManager.Views;

public partial class MainWindow : FAAppWindow
{
    public MainWindow()
    {

        InitializeComponent();
        TitleBar.ExtendsContentIntoTitleBar = true;
#if KEPT_OUT_OF_BUILD // FluentAvalonia 3 has no hit-test type; the title bar passes input through itself
        TitleBar.TitleBarHitTestType = TitleBarHitTestType.Complex;
#endif
        App.MainView = MainView;

        this.Closing += MainWindow_Closing;
    }



    private void MainWindow_Closing(object sender, Avalonia.Controls.WindowClosingEventArgs e)
    {
        // Every close attempt ends the process here with exit code 0.
        System.Environment.Exit(0);
    } 

    private void MainWindow_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Only mouse presses start a window drag, so touch and pen presses do nothing here.
        if (e.Pointer.Type == Avalonia.Input.PointerType.Mouse)
            BeginMoveDrag(e);
    }
}
