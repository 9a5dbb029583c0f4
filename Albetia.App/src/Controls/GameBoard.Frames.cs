namespace Albetia.App.Controls;

using System.Globalization;

using Avalonia.Controls;
using Avalonia.Threading;

using Albetia.Engine.Presentation;

using Albetia.App.Startup;

public sealed partial class GameBoard
{
    /// <summary>How far the slide has gone, from 0 as it starts to 1 once it has landed, eased to slow down as it lands.</summary>
    private double FlightProgress()
    {
        double linear = Math.Clamp(_flightClock.Elapsed.TotalMilliseconds / SlideTime.TotalMilliseconds, 0, 1);
        return 1 - (1 - linear) * (1 - linear);
    }

    /// <summary>
    /// Reports the first rendered frame once, as the Sudoku board does: put off while the viewport
    /// height is still zero, for at most two more frames.
    /// </summary>
    private void ReportFirstFrame(BoardLayout layout)
    {
        if (_reportedFirstFrame)
        {
            return;
        }

        _renderCount++;
        if (ViewportHeight <= 0 && _renderCount < 3)
        {
            Dispatcher.UIThread.Post(Redraw, DispatcherPriority.Background);
            return;
        }

        _reportedFirstFrame = true;
        TopLevel? topLevel = TopLevel.GetTopLevel(this);
        string json = string.Create(CultureInfo.InvariantCulture,
            $"{{\"game\":\"{Session?.Game.Variant.Id}\",\"card\":{layout.CardWidth:F1},\"indexFont\":{layout.Cards.IndexFontSize:F1},"
            + $"\"meetsTarget\":{(layout.Cards.MeetsTarget ? "true" : "false")},\"tableauRows\":{layout.TableauRows},"
            + $"\"print\":\"{PrintLevel}\",\"boardWidth\":{Bounds.Width:F0},\"viewportHeight\":{ViewportHeight:F0},"
            + $"\"renderScaling\":{topLevel?.RenderScaling ?? 1:F2}}}");
        if (topLevel is not null)
        {
            topLevel.RequestAnimationFrame(_ => StartupProbe.Report("board-rendered", json));
        }
        else
        {
            StartupProbe.Report("board-rendered", json);
        }
    }
}
