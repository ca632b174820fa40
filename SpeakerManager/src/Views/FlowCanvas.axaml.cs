/*
 * Draws two dark rounded panels with one colored horizontal line per input row and per output row,
 * then connects them with a line for each enabled routing switch. When the DataContext becomes a
 * MixerViewModel, every switch's Enable value is subscribed so that any change invalidates the
 * control and Render runs again. StartPoint/EndPoint and StartColPoint/EndColPoint place the input
 * and output line groups, and the padding properties space their rows. Render fills the endpoint
 * lists first and then reads them for the routing lines, so those two phases must stay in order.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using SpeakerManager.ViewModels;
using System;
using System.Collections.Generic;

namespace SpeakerManager.Views;

public class FlowCanvas : Control
{
    public static readonly StyledProperty<int> InputRowCountProperty = AvaloniaProperty.Register<FlowCanvas, int>(nameof(InputRowCount), 0);
    public static readonly StyledProperty<int> OutputRowCountProperty = AvaloniaProperty.Register<FlowCanvas, int>(nameof(OutputRowCount), 0);
    public static readonly StyledProperty<int> InputColumnCountProperty = AvaloniaProperty.Register<FlowCanvas, int>("InputColumn", 11);
    public static readonly StyledProperty<int> OutputColumnCountProperty = AvaloniaProperty.Register<FlowCanvas, int>("OutputColumn", 10);

    /// <summary>
    /// Holds one brush per row index, shared by the row lines and the routing lines, so a routing
    /// line has the color of its input row.
    /// </summary>
    private List<Brush> _brushes;

    public double InLinePadding { get; set; } = 10;
    public double OutLinePadding { get; set; } = 10;

    public int InputRowCount
    {
        get { return GetValue(InputRowCountProperty); }
        set { SetValue(InputRowCountProperty, value); }
    }

    public int OutputRowCount
    {
        get { return GetValue(OutputRowCountProperty); }
        set { SetValue(OutputRowCountProperty, value); }
    }

    public int InputColumnCount
    {
        get { return GetValue(InputColumnCountProperty); }
        set { SetValue(InputColumnCountProperty, value); }
    }

    public int OutputColumnCount
    {
        get { return GetValue(OutputColumnCountProperty); }
        set { SetValue(OutputColumnCountProperty, value); }
    }

    public Point StartPoint { get; set; }
    public Point EndPoint { get; set; }

    public Point StartColPoint { get; set; }
    public Point EndColPoint { get; set; }

    /// <summary>
    /// Only this many brushes exist, so InputRowCount, OutputRowCount and the switch count per
    /// channel must stay at or below 16, or a brush lookup goes out of range.
    /// </summary>
    private readonly int MaxRow = 16;
    /// <summary>
    /// Rebuilt on every Render: input rows record their right end, output rows their left end.
    /// </summary>
    private List<Point> _inputEndPoints = new List<Point>();
    private List<Point> _outputEndPoints = new List<Point>();
    private MixerViewModel? _subscribedContext;
    public FlowCanvas()
    {
        _brushes = new List<Brush>();

        var r = (byte)255;
        var g = (byte)0;
        var b = (byte)0;

        // Each pass adds 127 (127.5f truncated to a byte) to one channel, rotating g, b, r by i %
        // 3, so byte additions wrap past 255.
        for (int i = 0; i < MaxRow; i++)
        {
            var c = 127.5f;

            // For example, i = 0 gives (255, 127, 0) and i = 1 gives (255, 127, 127).
            if ((i %3) == 0)
            {
                g += (byte)c;
            }

            if ((i %3) == 1)
            {
                b += (byte)c;
            }

            if ((i %3) == 2)
            {
                r += (byte)c;
            }

            var color = new Color(255, r , g, b );
            _brushes.Add(new SolidColorBrush(color, 1.0));
        }

        this.DataContextChanged += FlowCanvas_DataContextChanged;
    }

    /// <summary>
    /// Only the switches present when the DataContext is set are subscribed here.
    /// </summary>
    private void FlowCanvas_DataContextChanged(object? sender, EventArgs e)
    {
        if (_subscribedContext != null)
        {
            foreach (var input in _subscribedContext.InputMixerViewModelCollection)
            {
                foreach (var model in input.MixerModelCollection)
                {
                    model.Enable.PropertyChanged -= MixerViewModel_PropertyChanged;
                }
            }
        }

        var context = this.DataContext as MixerViewModel;
        _subscribedContext = context;

        if (context != null)
        {
            foreach (var input in context.InputMixerViewModelCollection)
            {
                foreach (var model in input.MixerModelCollection)
                {
                    model.Enable.PropertyChanged += MixerViewModel_PropertyChanged;
                }
            }
        }

    }

    private void MixerViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        InvalidateVisual(); // 강제로 Control을 redraw
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var RectWidth = 74;
        // The result is 466 px, the fixed height of both panels.
        var RectHeight = 30 * 15 + 16;

        // Width is EndPoint.X - StartPoint.X + 21, because RectWidth/2 is integer 37; for example,
        // X values 100 and 300 give 221.
        var rect = new Rect(0 + 2, StartPoint.Y - 26 - 30, (EndPoint.X - StartPoint.X + RectWidth/2 - 20 + 4), RectHeight);

        context.DrawRectangle(new SolidColorBrush(Color.Parse("#1C262Fff")), null, rect, 8, 8);

        var rect2 = new Rect(StartColPoint.X - 20, StartColPoint.Y - 26 - 30, (EndColPoint.X - StartColPoint.X + RectWidth/2 - 20 + 4), RectHeight);
        context.DrawRectangle(new SolidColorBrush(Color.Parse("#1C262Fff")), null, rect2, 8, 8);

        _inputEndPoints.Clear();
        _outputEndPoints.Clear();
        // Each row is offset downward by padding × index; with padding 10, row 3 sits 30 px below
        // the first.
        for (int i = 0; i < InputRowCount; i++)
        {
            var inputStart = new Point(StartPoint.X, StartPoint.Y + InLinePadding * i)  ;
            var inputEnd = new Point(EndPoint.X , EndPoint.Y + InLinePadding * i);

            context.DrawLine(new Pen(_brushes[i], 2), inputStart, inputEnd);
            _inputEndPoints.Add(inputEnd);
        }

        for (int i = 0; i < OutputRowCount; i++)
        {
            var outputStart = new Point(StartColPoint.X, StartColPoint.Y + OutLinePadding * i);
            var outputEnd = new Point(EndColPoint.X, EndColPoint.Y + OutLinePadding * i);

            context.DrawLine(new Pen(_brushes[i], 2), outputStart, outputEnd);
            _outputEndPoints.Add(outputStart);
        }

        var context1 = this.DataContext as MixerViewModel;

        if (context1 != null)
        {
            // Row i takes InputMixerViewModelCollection[i], so that collection needs at least
            // OutputRowCount items, and switch j joins input row j's end to output row i's start.
            for (int i = 0; i < OutputRowCount; i++)
            {
                var inputMixer = context1.InputMixerViewModelCollection[i];

                for (int j = 0; j < inputMixer.MixerModelCollection.Count; j++)
                {
                    if (inputMixer.MixerModelCollection[j].Enable.Value == true)
                    {
                        context.DrawLine(new Pen(_brushes[j], 2), _inputEndPoints[j], _outputEndPoints[i]);
                    }
                }
            }
        }
    }
}
