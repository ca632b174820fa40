using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.ViewModels;
using SD = System.Drawing;
using DrawingPoint = System.Drawing.Point;

using Avalonia.Media.Imaging;
using SpeakerManager.Controls;
using Avalonia.Media;
using SpeakerManager.Views.Dialogs;

namespace SpeakerManager.Views;
public partial class DeviceControlView : UserControl
{
}
