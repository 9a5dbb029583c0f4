using Albetia.Engine.Play;

namespace Albetia.Engine.Presentation;

/// <summary>A pile and the index of the card in it under a point, or -1 for the empty pile's slot.</summary>
public readonly record struct PileHit(PileId Pile, int CardIndex);
