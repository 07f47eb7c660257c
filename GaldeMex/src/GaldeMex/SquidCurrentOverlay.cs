/*
 * Draws one arrow per grid item, each twice: a wide dark underlay, then a thinner arrow on top.
 * The arrow's angle comes from the item's direction, or from its value when the variable has one
 * parameter in direction-only mode. Unless the overlay is direction-only, the arrow's length
 * scales with the value's percentile. The top arrow uses the gradient color when coloring is on
 * and the item is detailed. If the gradient cannot be loaded, the overlay falls back to uncolored,
 * direction-only arrows.
 */
using System;
using NGraphics;
using SquidShared;

namespace GaldeMex
{
	public class SquidCurrentOverlay : SquidRegularGridOverlay, IMultipleIdenticalOverlay
	{
		float ArrowLength = 40f;
		Color colorLight = new Color(1, 1);

		Color bottomDark = new Color(0, 0.8);

		Color bottomLight = new Color(0.8, 0.8);

		bool isDirectionOnly;

		bool isColored;

		bool isValueDirection;

		protected Brush brush;

		public SquidCurrentOverlay(FormatedDataValues inValues, bool inDirectionOnly, bool inUseColor) : base(inValues)
		{
			isDirectionOnly = inDirectionOnly;
			isColored = inUseColor;
			brush = new SolidBrush(colorLight);
			if (!inDirectionOnly)
			{
				isValueDirection = false;
				try
				{
					OverlayHelper.LoadGradient(inValues.Variable);
				}
				catch
				{
					this.isDirectionOnly = true;
					this.isColored = false;
				}
			}
			else
				isValueDirection = !inValues.Variable.HasTwoParam;
		}

		/// <summary>
		/// Replaces the default color used for uncolored or non-detailed arrows.
		/// </summary>
		public void SetMultipleIdentical(Color inColor)
		{
			colorLight = inColor;
		}

		public override void DrawItem(FormatedDataItem value, double x, double y, ICanvas canvas, bool isDetailed)
		{
			var col = colorLight;
			if (!isDirectionOnly && isColored && isDetailed)
			{
				col = OverlayHelper.GetColor(values.Variable, value.Value).Value;
			}
				
			DrawArrow(value, x, y, canvas, bottomDark, 5, 2);
			DrawArrow(value, x, y, canvas, col, 3, 0);
		}

		void DrawArrow(FormatedDataItem value, double x, double y, ICanvas canvas, Color inColor, double baseThickness, double topThickness)
		{
			// Degrees to radians.
			var dir = value.Direction * Math.PI / 180;
			if (isValueDirection)
				dir = value.Value * Math.PI / 180;


			var alpha = 1.0;
			if (!isDirectionOnly)
			{
				var pc = OverlayHelper.GetPercentile(values.Variable, value.Value).Value / 100.0;
				// Length factor from the percentile: 0 gives 0.3, 25 gives 0.7 × 0.5 + 0.3 = 0.65,
				// and 100 gives 1.
				alpha = 0.7 * Math.Sqrt(pc) + 0.3;
			}

			// At 90° the tip lies at (−40, 0) for full length.
			var x1 = -ArrowLength * Math.Sin(dir) * alpha;
			var y1 = ArrowLength * Math.Cos(dir) * alpha;

			// The shaft runs from the item to 40% of the length. The filled head spans from the
			// tip back to that point, with half-width 25% of the length at right angles to it.
			var x2 = x1 * 0.4;
			var y2 = y1 * 0.4;

			var xt = y1 * 0.25;
			var yt = -x1 * 0.25;

			var pen = new Pen(inColor, baseThickness);

			DrawLine(canvas, x, y, x + x2, y + y2, pen);
			DrawTriangle(canvas, x + x1, y + y1, x + x2 + xt, y + y2 + yt, x + x2 - xt, y + y2 - yt, inColor, topThickness);


		}

		protected void DrawTriangle(ICanvas canvas, double x1, double y1, double x2, double y2, double x3, double y3, Color inColor, double inThickness)
		{
			var p = new PathOp[]
			{
			new MoveTo(x1, y1), 
			new LineTo(x2, y2), 
			new LineTo(x3, y3), 
			new LineTo(x1, y1)};

			var pen = new Pen(inColor, inThickness);
			var brush = new SolidBrush(inColor);

			canvas.DrawPath(p, pen, brush);
		}
	}
}
