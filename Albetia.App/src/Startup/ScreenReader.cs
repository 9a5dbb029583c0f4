using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Input;

namespace Albetia.App.Startup;

/// <summary>
/// Says things to a screen reader: an announcement the app has chosen to
/// make, and the name and kind of a button, option or box the focus moves to.
/// </summary>
/// <remarks>
/// Nothing here talks to a platform API itself; a frontend wires in
/// <see cref="Announce"/>. Until one is wired in, everything here does
/// nothing.
/// </remarks>
public static class ScreenReader
{
    /// <summary>Says a line.</summary>
    public static Action<string>? Announce { get; set; }

    /// <summary>True when something is listening.</summary>
    public static bool Available => Announce is not null;

    /// <summary>Says a line; an empty or blank line is not said.</summary>
    public static void Say(string? line)
    {
        if (!string.IsNullOrWhiteSpace(line))
        {
            Announce?.Invoke(line);
        }
    }

    /// <summary>
    /// Announces the name, kind and state of every button, checkbox and box
    /// the focus is put on.
    /// </summary>
    public static void SayFocusedControls()
    {
        InputElement.GotFocusEvent.AddClassHandler<Control>((control, _) =>
        {
            // The board is left out of focus announcements; its changes are spoken through the
            // session instead.
            if (Available && control is not Albetia.App.Controls.GameBoard)
            {
                Say(Describe(control));
            }
        });
    }

    /// <summary>
    /// The line a screen reader is given for a control: its name, then its
    /// kind. Null for anything that is not a button, checkbox or box.
    /// </summary>
    private static string? Describe(Control control)
    {
        var peer = ControlAutomationPeer.CreatePeerForElement(control);
        // Only these control types are spoken; any other type gives a null kind and nothing is
        // said.
        var kind = peer.GetAutomationControlType() switch
        {
            AutomationControlType.Button => "button",
            AutomationControlType.CheckBox => "check box",
            AutomationControlType.RadioButton => "option",
            AutomationControlType.Edit => "edit",
            AutomationControlType.Hyperlink => "link",
            AutomationControlType.MenuItem => "menu item",
            AutomationControlType.ListItem => "list item",
            _ => null,
        };
        var name = peer.GetName();
        if (kind is null || string.IsNullOrWhiteSpace(name))
        {
            return null;
        }
        // Toggle controls add their state, for example "Notes, check box, checked".
        var state = peer is IToggleProvider toggle
            ? toggle.ToggleState == ToggleState.On ? ", checked" : ", not checked"
            : string.Empty;
        // A disabled control gains ", unavailable" at the end of its line.
        return name + ", " + kind + state + (peer.IsEnabled() ? string.Empty : ", unavailable");
    }
}
