using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

namespace Albetia.App.Controls;

// Bold labels are drawn on every render. Caching the formatted text avoids
// allocating it again each frame. This is safe because the text has no
// maximum-width constraint and drawing never changes it.
public static class BoardText
{

	// Both typefaces are resolved once.
	static readonly Typeface Bold = new(new FontFamily("fonts:Atkinson#Atkinson Hyperlegible"), weight: FontWeight.Bold);
	static readonly Typeface Regular = new(new FontFamily("fonts:Atkinson#Atkinson Hyperlegible"));
	static readonly Dictionary<(string Text, double Size, IBrush Brush, bool IsBold), FormattedText> Cache = [];

	public static FormattedText Get(string text, double size, IBrush brush, bool isBold = true)
	{
		// Size is rounded to two decimals so sizes differing only by float noise share one cache
		// entry; the rounded value is also the size actually laid out.
		var key = (text, Size: Math.Round(size, 2), brush, isBold);
		if (!Cache.TryGetValue(key, out var formatted))
		{
			// Once more than 600 layouts are held the whole cache is dropped rather than evicted
			// piecemeal, bounding memory when many distinct sizes pass through.
			if (Cache.Count > 600)
				Cache.Clear();
			formatted = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture,
				FlowDirection.LeftToRight, isBold ? Bold : Regular, key.Size, brush);
			Cache[key] = formatted;
		}
		return formatted;
	}

	// Draws text centred on bounds, shrinking it horizontally only if it would
	// otherwise overflow the surface.
	public static void DrawCentred(DrawingContext context, string text, Rect bounds, double size, IBrush brush, bool isBold = true)
	{
		var formatted = Get(text, size, brush, isBold);
		// Text wider than 92% of the bounds is squeezed to fit, e.g. 184 wide in 100 gives scale
		// 92/184 = 0.5; narrower text keeps scale 1 and is never enlarged.
		var scale = formatted.Width > bounds.Width * 0.92 ? (bounds.Width * 0.92) / formatted.Width : 1.0;
		// Centring uses the scaled width, since the transform below shrinks only the x axis;
		// height is left unscaled.
		var x = bounds.X + (bounds.Width - formatted.Width * scale) / 2;
		var y = bounds.Y + (bounds.Height - formatted.Height) / 2;
		using (context.PushTransform(Matrix.CreateScale(scale, 1) * Matrix.CreateTranslation(x, y)))
			context.DrawText(formatted, new Point(0, 0));
	}
}
