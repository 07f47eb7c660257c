/*
 * Draws a polar as a scrollable grid with wind angles as rows and wind speeds as columns. Each
 * cell shows origKTS[twa][tws]. A drag scrolls the grid by changing the offsets columnInit and
 * rowInit, which are held at zero or below. A tap selects a cell and calls the page's update
 * callback, and a double tap selects a cell and then calls modify. Draw paints the data columns
 * first and then the row headers and corner cell, whose white fills hide cells scrolled beneath
 * them. Layout values are kept unscaled and multiplied by screenFactor only when drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NControl.Abstractions;
using NGraphics;
using XTouch;
using Xamarin.Forms;
using Rect = NGraphics.Rect;

namespace GaldeMex
{
	public class PolarTableView : NControlView
	{
		double angleSpacing = 40;
		double font;
		double labelFont;
		Polar polar;
		double screenFactor = 1;
		double rowHeight = 40;
		double columnWidthBase = 60;
		double headerWidth = 100;
		Action updatePage;
		Action modify;

		public PolarTableView(Polar inPolar, Action inUpdate, Action inModify)
		{
			// Fonts are created at sizes scaled by density, and FastTextDraw needs its
			// dictionaries in place before the first draw.
			FastTextDraw.Reset();
			polar = inPolar;
			updatePage = inUpdate;
			modify = inModify;
			// With a density of 2, font becomes 28 and labelFont becomes 24, and every drawn
			// coordinate is doubled.
			screenFactor = GaldeMex.Droid.DeviceInfo.Density;
			font = 14 * screenFactor;
			labelFont = 12 * screenFactor;
			angleSpacing = angleSpacing * screenFactor;

			// Pinch is requested, but HandleTouch has no case for it, so pinch events do nothing.
			var touch = new XTouchView(new List<XTouchType> { XTouchType.Tap, XTouchType.Drag, XTouchType.Pinch, XTouchType.DoubleRepeatTap }, HandleTouch);
			touch.HorizontalOptions = LayoutOptions.FillAndExpand;
			touch.VerticalOptions = LayoutOptions.FillAndExpand;
			Content = touch;

			SizeChanged += (sender, e) => { 
				// change in size means rotation of the screen on android
				this.Invalidate();
			};
		}

		public void HandleTouch(XTouchEvent inTouch) 
		{
			switch (inTouch.touchType) 
			{
				case XTouchType.Tap:
					HandleTap(inTouch as XTouchTapEvent);
					break;

				case XTouchType.Drag:
					HandleDrag(inTouch as XTouchDragEvent);
					break;

				case XTouchType.DoubleRepeatTap:
					HandleDoubleTap(inTouch as XTouchDoubleRepeatTapEvent);
					break;
			}
		}

		/// <summary>
		/// refX and refY hold where the current drag began, and the ref*Init fields hold the
		/// offsets at that moment. columnStart, header and columnWidth are set by DrawData and read
		/// by DrawColumn and Select, so Select needs at least one draw to have run.
		/// </summary>
		float refX = 0;
		float refY = 0;
		double refColumnInit = 0;
		double refRowInit = 0;
		double columnInit = 0;
		double rowInit = 0;
		double columnStart;
		double header;
		double columnWidth;

		private void HandleDrag(XTouchDragEvent inDrag) 
		{
			// A new start point means a new drag, so the current offsets become its base. Later
			// events add the total displacement to that base instead of adding up steps; with a
			// base of -50 and a drag from 200 to 170, columnInit becomes -80.
			if (inDrag.X != refX || inDrag.Y != refY) 
			{
				refX = inDrag.X;
				refY = inDrag.Y;
				refColumnInit = columnInit;
				refRowInit = rowInit;
			}

			columnInit = refColumnInit + inDrag.XEnd - inDrag.X;
			rowInit = refRowInit + inDrag.YEnd - inDrag.Y;

			var tableHeight = polar.origwindAngle.Count * rowHeight;
			var tableWidth = polar.origKTS.Values.First().Keys.Count * columnWidthBase;

			// Lower bounds are applied before the upper bound of 0, so 0 wins for a short table.
			// With 10 angles and a row height of 40, rowInit stays at -360 or above, which leaves
			// one row visible.
			if (rowInit < -tableHeight + rowHeight) rowInit = -tableHeight + rowHeight;
			if (columnInit < -tableWidth) columnInit = -tableWidth;
			if (columnInit > 0) columnInit = 0;
			if (rowInit > 0) rowInit = 0;

			Invalidate();
		}

		private void HandleDoubleTap(XTouchDoubleRepeatTapEvent inTouch) 
		{
			Select(inTouch.X, inTouch.Y);
			modify();
			Invalidate();
		}

		private void HandleTap(XTouchTapEvent inTouch) 
		{
			Select(inTouch.X, inTouch.Y);
			updatePage();
			Invalidate();
		}

		private void Select(double x, double y) 
		{
			// With x = 230, headerWidth = 100, columnInit = -60 and columnWidth = 60, the result
			// is floor(190 / 60) = 3. Touches in the header column or row give negative indices.
			var col = (int)Math.Floor((x - headerWidth - columnInit) / columnWidth);
			var row = (int)Math.Floor((y - header - rowInit) / rowHeight);

			try 
			{
				// ElementAt throws for an index out of range, and the catch turns that into -1,
				// meaning no selection on this axis.
				polar.selectedTWA = polar.origwindAngle.ElementAt(row);
			}
			catch
			{
				polar.selectedTWA = -1;
			}

			try 
			{
				polar.selectedTWS = polar.origwindSpeedsKTS.ElementAt(col);
			}
			catch
			{
				polar.selectedTWS = -1;
			}
		}

		public override void Draw(ICanvas canvas, Rect rect)
		{
			// The row height is chosen per device idiom on each draw, and the headers are drawn
			// after the data so they cover cells scrolled under them.
			rowHeight = Device.Idiom == TargetIdiom.Phone ? 32 : 40;
			DrawData(canvas, rect);
			DrawHeaders(canvas, rect);
		}

		private void DrawData(ICanvas canvas, Rect rect) 
		{
			// The header row is one row tall.
			columnStart = columnInit;
			columnWidth = columnWidthBase;
			header = rowHeight;

			for (int a = 0; a < polar.origwindSpeedsKTS.Count; a++) 
			{
				// The loop stops at the first column past the right edge; columns scrolled fully
				// off the left are skipped but still move columnStart along.
				if (columnStart > rect.Width) break;
				if (columnStart + columnWidth > 0) DrawColumn(a, canvas, rect);
				columnStart += columnWidth;
			}
		}

		void DrawColumn(int idx, ICanvas canvas, Rect rect) 
		{
			var rowStart = rowInit + header;
			var tws = polar.origwindSpeedsKTS.ElementAt(idx);
			Pen pen;

			// The selected column uses red, and within every column the selected row is red too.
			if (tws == polar.selectedTWS) pen = Pens.Red;
			else pen = Pens.Black;

			foreach (var twa in polar.origwindAngle)
			{
				// Only rows whose bottom lies below the header line and inside the view get text.
				if (rowStart + rowHeight >= header && (rowStart + rowHeight) * screenFactor < rect.Height) 
				{
					var strval = polar.origKTS[twa][tws].ToString("0.0");
					Pen pen2;

					if (twa == polar.selectedTWA) pen2 = Pens.Red;
					else pen2 = pen;

					// TextOnPoint treats y as the top of the text, so the top is placed 5 units
					// below the row's middle.
					FastTextDraw.TextOnPoint(canvas, (headerWidth + columnStart + columnWidth / 2) * screenFactor, (rowStart + rowHeight / 2 + 5) * screenFactor, strval, font, pen2);
				}
				rowStart += rowHeight;
			}

			// A white fill over this column's header cell hides values scrolled up under the
			// header row before the speed label is drawn.
			canvas.DrawRectangle(new Rect((headerWidth + columnStart + 2) * screenFactor, 0, (headerWidth + columnStart + columnWidth - 2) * screenFactor, header * screenFactor), null, Brushes.White);

			var strtws = tws.ToString("0.0");
			FastTextDraw.TextOnPoint(canvas, (headerWidth + columnStart + columnWidth / 2) * screenFactor, rowHeight / 2 * screenFactor, strtws, labelFont, Pens.Black);
			canvas.DrawLine((headerWidth + columnStart + columnWidth) * screenFactor, 0, (headerWidth + columnStart + columnWidth) * screenFactor, rect.Height, Colors.Black.WithAlpha(0.5), 1 * screenFactor);
		}

		void DrawHeaders(ICanvas canvas, Rect rect) 
		{		
			// Blanks the header column over any data drawn beneath it.
			canvas.DrawRectangle(new Rect(0, 0, headerWidth * screenFactor, rect.Height), null, Brushes.White);
			var textOffset = Device.Idiom == TargetIdiom.Phone ? 15 : 20;

			var rowStart = rowInit + header;

			foreach (var twa in polar.origwindAngle)
			{
				if (rowStart * screenFactor > rect.Height) break;
				// Grid lines are drawn only for rows starting below the header row.
				if (rowStart > header) canvas.DrawLine(0, rowStart * screenFactor, rect.Width, rowStart * screenFactor, Colors.Black.WithAlpha(0.5), 1 * screenFactor);

				if ((rowStart + rowHeight) * screenFactor >= header * screenFactor && (rowStart + rowHeight) * screenFactor < rect.Height) 
				{
					FastTextDraw.TextNextToPoint(canvas, textOffset * screenFactor, (rowStart + rowHeight / 2) * screenFactor, twa.ToString("0") + "°", font, Pens.Black, false);
				}

				rowStart += rowHeight;
			}
			
			// The corner cell is painted last so it covers angle labels scrolled up into it,
			// followed by the thicker line under the header.
			canvas.DrawRectangle(new Rect(0, 0, headerWidth * screenFactor, header * screenFactor), null, Brushes.White);
			FastTextDraw.TextOnPoint(canvas, headerWidth * screenFactor / 2, rowHeight / 2 * screenFactor, "TWA/TWS", font, Pens.Black);
			canvas.DrawLine(headerWidth * screenFactor, 0, headerWidth * screenFactor, rect.Height, Colors.Black.WithAlpha(0.5), 1 * screenFactor);
			canvas.DrawLine(0, header * screenFactor, rect.Width, header * screenFactor, Colors.Black, 2 * screenFactor);
		}
	}
}
