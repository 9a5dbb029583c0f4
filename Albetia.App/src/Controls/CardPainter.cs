/*
 * Draws playing cards, card backs and empty slots as vector shapes on an Avalonia DrawingContext,
 * sizing nearly everything as a fraction of the target rectangle's width. CardPalette supplies the
 * brushes: a caller picks one of four shared palettes by high-contrast and four-colour flags and
 * passes it to every CardPainter call. Suit symbols are paths laid out in a 100-unit box and
 * scaled to the requested rectangle. Text is built through a small cache keyed on the string, the
 * rounded size and the brush.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;

using Albetia.Engine.Cards;
using Albetia.Engine.Presentation;

namespace Albetia.App.Controls;

public sealed class CardPalette
{
	/// <summary>
	/// Returns one of four static instances, so repeated calls allocate nothing and hand back the
	/// same palette object.
	/// </summary>
	public static CardPalette Get(bool highContrast, bool fourColor)
	{
		if (!highContrast)
			return fourColor ? StandardFourColor : Standard;
		return fourColor ? HighContrastFourColor : HighContrastTwoColor;
	}

	static readonly CardPalette Standard = new(
		felt: "#1E5E3A", cardBorder: "#5A5A5A", cardBorderRatio: 0.012, slotOutline: "#A8D5BA",
		spades: "#1A1A1A", hearts: "#B00020", diamonds: "#B00020", clubs: "#1A1A1A",
		back: "#2D5BA3", backPattern: "#DCE6F5", backBorder: "#1B3A6B", cursor: "#66CCFF");

	static readonly CardPalette StandardFourColor = new(
		felt: "#1E5E3A", cardBorder: "#5A5A5A", cardBorderRatio: 0.012, slotOutline: "#A8D5BA",
		spades: "#1A1A1A", hearts: "#B00020", diamonds: "#0047AB", clubs: "#00663A",
		back: "#2D5BA3", backPattern: "#DCE6F5", backBorder: "#1B3A6B", cursor: "#66CCFF");

	static readonly CardPalette HighContrastTwoColor = new(
		felt: "#000000", cardBorder: "#000000", cardBorderRatio: 0.03, slotOutline: "#FFD60A",
		spades: "#000000", hearts: "#9E0000", diamonds: "#9E0000", clubs: "#000000",
		back: "#0033A0", backPattern: "#FFFFFF", backBorder: "#FFFFFF", cursor: "#00E5FF");

	static readonly CardPalette HighContrastFourColor = new(
		felt: "#000000", cardBorder: "#000000", cardBorderRatio: 0.03, slotOutline: "#FFD60A",
		spades: "#000000", hearts: "#9E0000", diamonds: "#0033A0", clubs: "#005A2B",
		back: "#0033A0", backPattern: "#FFFFFF", backBorder: "#FFFFFF", cursor: "#00E5FF");

	/// <summary>
	/// The card face is white in every palette. Only the colours passed in here differ between the
	/// four palettes.
	/// </summary>
	CardPalette(string felt, string cardBorder, double cardBorderRatio, string slotOutline,
		string spades, string hearts, string diamonds, string clubs,
		string back, string backPattern, string backBorder, string cursor)
	{
		Felt = Brush(felt);
		CardFace = Brush("#FFFFFF");
		CardBorderBrush = Brush(cardBorder);
		CardBorderRatio = cardBorderRatio;
		SlotOutline = Brush(slotOutline);
		Spades = Brush(spades);
		Hearts = Brush(hearts);
		Diamonds = Brush(diamonds);
		Clubs = Brush(clubs);
		Back = Brush(back);
		BackPattern = Brush(backPattern);
		BackBorder = Brush(backBorder);
		Cursor = Brush(cursor);
	}

	public IBrush Felt { get; }
	public IBrush CardFace { get; }
	public IBrush CardBorderBrush { get; }
	public double CardBorderRatio { get; }
	/// <summary>
	/// These three brushes come from property initialisers rather than constructor arguments, so
	/// they are the same colour in all four palettes.
	/// </summary>
	public IBrush SelectedFace { get; } = Brush("#FFF3B0");
	public IBrush SelectedOutline { get; } = Brush("#FFB300");
	public IBrush SlotOutline { get; }
	public IBrush TargetOutline { get; } = Brush("#FFFFFF");
	public IBrush Spades { get; }
	public IBrush Hearts { get; }
	public IBrush Diamonds { get; }
	public IBrush Clubs { get; }
	public IBrush Back { get; }
	public IBrush BackPattern { get; }
	public IBrush BackBorder { get; }
	public IBrush Cursor { get; }

	/// <summary>
	/// Any suit value other than the three named ones gets the clubs brush.
	/// </summary>
	public IBrush ForSuit(Suit suit) => suit switch
	{
		Suit.Spades => Spades,
		Suit.Hearts => Hearts,
		Suit.Diamonds => Diamonds,
		_ => Clubs,
	};

	static IBrush Brush(string hex) => new ImmutableSolidColorBrush(Color.Parse(hex));
}

// Draws cards and slots as vector geometry rather than bitmaps.
public static class CardPainter
{
	static readonly Typeface IndexTypeface = new(new FontFamily("fonts:Atkinson#Atkinson Hyperlegible"), weight: FontWeight.Bold);
	static readonly Dictionary<(string Text, double Size, IBrush Brush), FormattedText> TextCache = [];

	/// <summary>
	/// Draws in three steps: the rounded face, then the corner index (rank text followed by a small
	/// suit pip), then the centre art below the fan offset.
	/// </summary>
	public static void DrawCard(DrawingContext context, Card card, Rect bounds, TableauLayout layout, CardPalette palette, bool isSelected = false)
	{
		var width = bounds.Width;
		var radius = width * 0.07;
		// A selected card gets a thicker border of at least 3. For example, a width of 80 gives
		// Max(3, 4) = 4.
		var border = isSelected
			? new Pen(palette.SelectedOutline, Math.Max(3, width * 0.05))
			: new Pen(palette.CardBorderBrush, Math.Max(1, width * palette.CardBorderRatio));
		context.DrawRectangle(isSelected ? palette.SelectedFace : palette.CardFace, border, bounds, radius, radius);
		var suitBrush = palette.ForSuit(card.Suit);

		var indexSize = layout.IndexFontSize;
		var indexPad = width * 0.07;
		// Uses the layout's card width rather than the bounds width, so the index's vertical
		// offset follows the layout even if these bounds differ.
		var cornerHalf = layout.CardWidth * 0.07 / 2;
		var rank = Text(card.RankLabel, indexSize, suitBrush);
		var pip = indexSize * 0.8;
		var cornerGap = width * 0.04;
		// This is the room left for the rank after padding on both sides, the gap and the pip. For
		// example, width 80 and index size 20 give 80 − 11.2 − 3.2 − 16 = 49.6. Max(1) keeps the
		// limit positive on tiny cards, so the scale never reaches zero or goes negative.
		var rankLimit = Math.Max(1, width - 2 * indexPad - cornerGap - pip);
		var rankScale = rank.Width > rankLimit ? rankLimit / rank.Width : 1.0;
		using (context.PushTransform(Matrix.CreateScale(rankScale, 1) * Matrix.CreateTranslation(bounds.X + indexPad, bounds.Y + cornerHalf)))
			context.DrawText(rank, new Point(0, 0));
		// The pip is centred on a point 0.35 of the font size above the rank's baseline.
		var indexCentreY = bounds.Y + cornerHalf + rank.Baseline - indexSize * 0.35;
		// Uses the scaled rank width, so the pip stays beside a squeezed rank instead of leaving a
		// gap.
		var pipX = bounds.X + indexPad + rank.Width * rankScale + cornerGap;
		DrawSuit(context, card.Suit, new Rect(pipX, indexCentreY - pip / 2, pip, pip), suitBrush);

		// The centre area runs from FanOffset below the top edge to the bottom. If it is shorter
		// than a fifth of the width, the method returns with only the corner index drawn.
		var centerTop = bounds.Y + layout.FanOffset;
		var center = new Rect(bounds.X, centerTop, width, Math.Max(0, bounds.Bottom - centerTop));
		if (center.Height < width * 0.2)
			return;
		switch (card.Rank)
		{
			case Rank.Jack:
			case Rank.Queen:
			case Rank.King:
				// Court ranks show a large rank label above a suit symbol, with the pair centred
				// vertically. The font is capped at 55% of the area height and 60% of the width.
				var courtRank = Text(card.RankLabel, Math.Min(center.Height * 0.55, width * 0.6), suitBrush);
				var courtSuitSize = Math.Min(center.Height, width) * 0.28;
				var courtBlockHeight = courtRank.Height + courtSuitSize;
				var courtTop = center.Y + (center.Height - courtBlockHeight) / 2;
				context.DrawText(courtRank, new Point(center.X + (width - courtRank.Width) / 2, courtTop));
				DrawSuit(context, card.Suit,
					new Rect(center.X + (width - courtSuitSize) / 2, courtTop + courtRank.Height, courtSuitSize, courtSuitSize), suitBrush);
				break;
			default:
				// Every other rank gets a single centred pip, at most 60% of the width and 62% of
				// the height.
				var pipSize = Math.Min(center.Width * 0.6, center.Height * 0.62);
				DrawSuit(context, card.Suit,
					new Rect(center.X + (width - pipSize) / 2, center.Y + (center.Height - pipSize) / 2, pipSize, pipSize), suitBrush);
				break;
		}
	}

	/// <summary>
	/// The back border is 1.5 times the palette's card border ratio. An inner frame, inset by 9% of
	/// the width, is drawn only while it stays larger than 4 by 4.
	/// </summary>
	public static void DrawBack(DrawingContext context, Rect bounds, CardPalette palette)
	{
		var radius = bounds.Width * 0.07;
		context.DrawRectangle(palette.Back,
			new Pen(palette.BackBorder, Math.Max(1, bounds.Width * palette.CardBorderRatio * 1.5)),
			bounds, radius, radius);
		var inset = bounds.Width * 0.09;
		var inner = bounds.Deflate(inset);
		if (inner.Width > 4 && inner.Height > 4)
			context.DrawRectangle(null,
				new Pen(palette.BackPattern, Math.Max(1.5, bounds.Width * 0.025)),
				inner, radius * 0.6, radius * 0.6);
	}

	public static void DrawBackLabel(DrawingContext context, Rect bounds, string label, double fontSize, CardPalette palette)
	{
		var text = Text(label, fontSize, palette.BackPattern);
		var pad = fontSize * 0.25;
		// The label sits on a patch of the back colour, padded horizontally by a quarter of the
		// font size, which hides the frame lines beneath the text.
		var labelRect = new Rect(bounds.Center.X - text.Width / 2 - pad, bounds.Center.Y - text.Height / 2, text.Width + 2 * pad, text.Height);
		context.DrawRectangle(palette.Back, null, labelRect, pad, pad);
		context.DrawText(text, labelRect.TopLeft + new Vector(pad, 0));
	}

	public static void DrawSuit(DrawingContext context, Suit suit, Rect bounds, IBrush brush)
	{
		// The paths live in a 100-unit box. Scaling by the smaller side keeps the symbol square
		// and anchored at the top-left, so non-square bounds leave slack on the right or bottom.
		var scale = Math.Min(bounds.Width, bounds.Height) / 100.0;
		var geometry = suit switch
		{
			Suit.Hearts => Heart,
			Suit.Diamonds => Diamond,
			Suit.Spades => Spade,
			_ => null,
		};
		using (context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(bounds.X, bounds.Y)))
		{
			// Clubs have no single path. They are drawn as three circles plus the stem geometry,
			// and any unmatched suit also falls through to this branch.
			if (geometry is not null)
			{
				context.DrawGeometry(brush, null, geometry);
				return;
			}
			context.DrawEllipse(brush, null, new Point(50, 28), 21, 21);
			context.DrawEllipse(brush, null, new Point(28, 57), 21, 21);
			context.DrawEllipse(brush, null, new Point(72, 57), 21, 21);
			context.DrawGeometry(brush, null, ClubStem);
		}
	}

	public static void DrawSlot(DrawingContext context, Rect bounds, CardPalette palette, string? accept, double labelSize)
	{
		var width = bounds.Width;
		var pen = new Pen(palette.SlotOutline, Math.Max(2, width * 0.025));
		var radius = width * 0.07;
		// Deflating by half the pen thickness keeps the stroke inside the bounds instead of
		// letting half of it spill outside.
		context.DrawRectangle(null, pen, bounds.Deflate(pen.Thickness / 2), radius, radius);
		// A null or empty accept label draws the outline alone.
		if (!string.IsNullOrEmpty(accept))
		{
			var text = Text(accept, labelSize, palette.SlotOutline);
			context.DrawText(text, new Point(bounds.X + (width - text.Width) / 2, bounds.Y + (bounds.Height - text.Height) / 2));
		}
	}

	public static void DrawRecycleSlot(DrawingContext context, Rect bounds, CardPalette palette)
	{
		DrawSlot(context, bounds, palette, null, 0);
		// The recycle ring's radius is 28% of the smaller side of the slot.
		var radius = Math.Min(bounds.Width, bounds.Height) * 0.28;
		context.DrawEllipse(null,
			new Pen(palette.SlotOutline, Math.Max(3, bounds.Width * 0.06)),
			bounds.Center, radius, radius);
	}

	static FormattedText Text(string text, double size, IBrush brush)
	{
		// Rounding the size to two decimals lets nearly equal sizes share one entry. For example,
		// 13.333 and 13.3349 both key as 13.33.
		var key = (text, Size: Math.Round(size, 2), brush);
		if (!TextCache.TryGetValue(key, out var formatted))
		{
			// Once the cache holds more than 400 entries, it is emptied completely, and the
			// following calls rebuild entries as needed.
			if (TextCache.Count > 400)
				TextCache.Clear();
			formatted = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture,
				FlowDirection.LeftToRight, IndexTypeface, key.Size, brush);
			TextCache[key] = formatted;
		}
		return formatted;
	}

	/// <summary>
	/// Each suit path is drawn in the same 100 by 100 space that DrawSuit scales from.
	/// </summary>
	static readonly Geometry Heart = Geometry.Parse("M50,92 C50,92 6,62 6,34 C6,18 18,8 31,8 C40,8 47,13 50,21 C53,13 60,8 69,8 C82,8 94,18 94,34 C94,62 50,92 50,92 Z");
	static readonly Geometry Diamond = Geometry.Parse("M50,4 Q66,30 90,50 Q66,70 50,96 Q34,70 10,50 Q34,30 50,4 Z");
	static readonly Geometry Spade = Geometry.Parse("M50,4 C50,4 94,36 94,58 C94,72 84,80 72,80 C64,80 57,76 53,70 C54,80 58,89 67,96 L33,96 C42,89 46,80 47,70 C43,76 36,80 28,80 C16,80 6,72 6,58 C6,36 50,4 50,4 Z");
	static readonly Geometry ClubStem = Geometry.Parse("M50,30 L34,60 L66,60 Z M46,55 L54,55 C54,75 58,86 68,96 L32,96 C42,86 46,75 46,55 Z");
}
