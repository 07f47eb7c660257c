/*
 * Paints a translucent color raster over a map tile, built by sampling a function that maps each
 * pixel's world coordinates to an optional color. The grid size, pixel buffer and timing average
 * are static, so every instance shares and overwrites them. SetTime folds durations into a running
 * average, and DynamicPrecision reads it to double or halve the grid between 32 and 256 before
 * resetting it. Draw fills the shared RGBA buffer one pixel at a time and draws it at 0.7 opacity.
 */
using System;
using GLWorldView;
using NGraphics;
using NGraphicsExt;

namespace GaldeMex
{
    public class GradientTileOverlay : BoxedTileOverlay, IDynamicOverlay
    {
		static int internalSize = 32;
		/// <summary>
		/// Running average of durations passed to SetTime; 0 means no sample since the last reset.
		/// </summary>
		static double refTime = 0;

		protected Func<double, double, Color?> Get;
		/// <summary>
		/// Four bytes per pixel, reallocated whenever internalSize changes; its length must stay
		/// internalSize² × 4 or Draw's loop runs past the end.
		/// </summary>
		static byte[] internalData = new byte[internalSize * internalSize * 4];

		protected GradientTileOverlay() : base()
		{}

		public GradientTileOverlay(Func<double, double, Color?> getFunc, double inMinLat, double inMinLng, double inMaxLat, double inMaxLng) : base(inMinLat, inMinLng, inMaxLat, inMaxLng)
		{
			this.Get = getFunc;
		}

		public virtual void SetTime(long duration)
		{
			if (duration > 0)
			{
				if (refTime == 0)
				{
					GradientTileOverlay.refTime = duration;
				}
				else
				{
					// Weights each new sample 1/100: refTime 10 and duration 110 give (990 + 110)
					// / 100 = 11.
					GradientTileOverlay.refTime = (refTime * 99 + duration) / 100;
				}
			}
		}

		public virtual bool DynamicPrecision()
		{
			Console.WriteLine("Gradient was at " + refTime + " " + GradientTileOverlay.internalSize);
			if (refTime == 0)
				return false;
			// Below 5 the grid doubles (32 → 64 quadruples the buffer), up to 256; above 20 it
			// halves, down to 32. Each path resets the average so the next decision uses fresh
			// samples, and returns true only when the size changed.
			if (refTime < 5 && internalSize < 256)
			{
				internalSize *= 2;
				internalData = new byte[internalSize * internalSize * 4];
				Console.WriteLine("Upgraded to " + internalSize);
				refTime = 0;
				return true;
			}
			else if (refTime > 20 && internalSize > 32)
			{
				internalSize /= 2;
				internalData = new byte[internalSize * internalSize * 4];
				Console.WriteLine("Upgraded to " + internalSize);
				refTime = 0;
				return true;
			}

			refTime = 0;
			return false;
		}

		public override int GetOrder()
		{
			return 0;
		}

		public override bool CoversArea(TileDescription description)
		{
			// Tiles with z below 2 are never covered.
			if (description.z < 2)
				return false;
			
			return base.CoversArea(description);
		}

		public override void Draw(ICanvas canvas, Rect area, TileDescription description)
        {
			try
			{
				for (int i = 0; i < internalSize * internalSize * 4; i += 4)
				{
					// Column and row are divided by size − 1, so both edges map to 0 and 1; with
					// size 32, i = 124 is column 31 and gives 124 / 124 = 1.
					double x = (double)(i % (GradientTileOverlay.internalSize * 4)) / (double)((GradientTileOverlay.internalSize - 1) * 4);
					double y = (double)(i / (GradientTileOverlay.internalSize * 4)) / (double)(GradientTileOverlay.internalSize - 1);

					var geo = WorldProjection.TextureToWorld(description, x, y);
					var col = Get(geo.Item1, geo.Item2);
					// No color leaves a fully transparent pixel.
					if (col != null)
					{
						internalData[i] = col.Value.R;
						internalData[i + 1] = col.Value.G;
						internalData[i + 2] = col.Value.B;
						internalData[i + 3] = col.Value.A;
					}
					else
					{
						internalData[i] = 0;
						internalData[i + 1] = 0;
						internalData[i + 2] = 0;
						internalData[i + 3] = 0;
					}
				}

                var image = NGraphicsHelper.CanvasFromArray(new Size(GradientTileOverlay.internalSize, GradientTileOverlay.internalSize), internalData);
                canvas.DrawImage(image.GetImage(), area, 0.7);
                image = null;
			}
			catch (Exception e)
			{
				Console.WriteLine("Problem with Gradient Overlay : " + e.Message);
			}
        }
    }
}
