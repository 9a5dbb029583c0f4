using Albetia.Engine.Play;

namespace Albetia.Engine.Presentation;

/// <summary>What a board layout is computed for: the game's variant and table, the viewport, the print size and the most tableau rows allowed.</summary>
public sealed record BoardLayoutRequest(
    Variant Variant,
    GameState State,
    double ViewportWidth,
    double ViewportHeight,
    PrintLevel PrintLevel,
    int MaxTableauRows);
