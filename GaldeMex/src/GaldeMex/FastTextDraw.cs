/*
 * Caches one Font and the measured text sizes for each font size, so labels that repeat are not
 * measured again on every redraw. Reset must run before GetSize, because the two dictionaries are
 * null until it does. PolarTableView calls it in its constructor. The two draw helpers take the
 * cached size, place a rectangle relative to the given point, and draw the text centred in it with
 * the cached font.
 */
using System;
using System.Collections.Generic;
using NGraphics;

namespace GaldeMex
{
	public static class FastTextDraw
	{
		static Dictionary<double, Dictionary<string, Size>> textSizes;
		static Dictionary<double, Font> fonts;

		public static void Reset() 
		{
			textSizes = new Dictionary<double, Dictionary<string, Size>>();
			fonts = new Dictionary<double, Font>();
		}

		public static Size GetSize(ICanvas canvas, string inText, double inFontSize) 
		{
			// The font entry and the size map for a font size are added together, so checking
			// fonts alone shows that textSizes has the key as well.
			if (!fonts.ContainsKey(inFontSize)) 
			{
				fonts.Add(inFontSize, new Font("ArialMT", inFontSize));
				textSizes.Add(inFontSize, new Dictionary<string, Size>());
			}

			if (!textSizes[inFontSize].ContainsKey(inText)) 
			{
				// Sizes are cached per text and font size only, so the size measured on the first
				// canvas is reused for any later canvas.
				textSizes[inFontSize].Add(inText, canvas.MeasureText(inText, fonts[inFontSize]));
			}

			return textSizes[inFontSize][inText];
		}

		public static void TextNextToPoint(ICanvas canvas, double x, double y, string inText, double inFontSize, Pen inPen, bool isLeft) 
		{
			var size = GetSize(canvas, inText, inFontSize);

			Rect rect;
			// The rectangle's top sits half the text height below y; with a height of 20 and y of
			// 100, the top is at 110.
			var offY = Math.Abs(size.Height / 2);

			if (isLeft) 
			{
				// When isLeft is true the text ends at x; otherwise it starts at x.
				rect = new Rect(x - size.Width , y + offY, size.Width, size.Height);
			}
			else 
			{
				rect = new Rect(x, y + offY, size.Width, size.Height);
			}

			canvas.DrawText(inText, rect, fonts[inFontSize], TextAlignment.Center, inPen, new SolidBrush(inPen.Color));
		}

		public static void TextOnPoint(ICanvas canvas, double x, double y, string inText, double inFontSize, Pen inPen) 
		{
			var size = GetSize(canvas, inText, inFontSize);

			// Centres the text horizontally on x, with its top edge at y.
			var rect = new Rect(x - size.Width / 2, y, size.Width, size.Height);
			canvas.DrawText(inText, rect, fonts[inFontSize], TextAlignment.Center, inPen, new SolidBrush(inPen.Color));
		}
	}
}
