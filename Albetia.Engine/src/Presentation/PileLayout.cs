using Albetia.Engine.Play;

namespace Albetia.Engine.Presentation;

/// <summary>
/// Where one pile sits and how its cards spread: the slot of its bottom card, how many cards fan out
/// and how far apart, how far down a tap still lands on it, and whether its empty outline is drawn.
/// </summary>
public sealed record PileLayout(PileId Id, BoxRect Slot, Fan Fan, int FanLimit, double FanStep, double HitBottom, bool Anchors);
