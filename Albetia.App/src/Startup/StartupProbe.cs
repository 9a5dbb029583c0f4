namespace Albetia.App.Startup;

/// <summary>
/// A place for the app to say why it did not start, supplied by the
/// platform. The application wires it in; until then nothing is said.
/// </summary>
public static class StartupProbe
{
    /// <summary>Receives a line of start-up text: how far the shell got, and
    /// any exception it raised on the way.</summary>
    public static Action<string, string>? Sink { get; set; }

    /// <summary>Says a line, dropping anything when no sink is wired.</summary>
    public static void Report(string stage, string exception) => Sink?.Invoke(stage, exception);
}
