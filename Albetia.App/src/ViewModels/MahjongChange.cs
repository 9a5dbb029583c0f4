using System.Collections.Generic;
using Albetia.Engine.Mahjong;

namespace Albetia.App.ViewModels;

/// <summary>Which tiles the last removal took off.</summary>
public sealed record MahjongChange(IReadOnlyList<(int Position, MahjongTile Tile)> Removed);
