/*
 * Draws a scrollable weather time series from a list of GraphDisplay items, in one of two modes
 * chosen on every Draw: a numeric table when any display is numeric, otherwise a chart with bars,
 * smooth lines, colour and direction banners, value scales and a time axis. Touch events from an
 * XTouchView are routed by type: drags scroll the table or pan the visible start/end window,
 * pinches zoom that window around its middle, and taps select the nearest data step and raise
 * TimeChanged. Margins, banner height, column width and header height are measured while drawing
 * and only take effect on the next frame. Any change to them sets isAnimationRunning, and
 * LaunchAnime then schedules another Invalidate 20 ms later until they settle. isTextMode and
 * lastRect are written by Draw, so touch handling follows whatever the last frame drew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NControl.Abstractions;
using SquidShared;
using NGraphics;
using Point = NGraphics.Point;
using Color = NGraphics.Color;
using Brush = NGraphics.Brush;

namespace GaldeMex
{
	public class GraphView : NControlView
	{
		public delegate void TimeChangeDelegate(DateTime newDate);
		/// <summary>
		/// Raised only by a tap in chart mode, with the data step closest to the tapped position,
		/// or the previous selection if no step is found.
		/// </summary>
		public event TimeChangeDelegate TimeChanged;
		List<GraphDisplay> displays;

		public GraphView(List<GraphDisplay> inDisplays)
		{
			FastTextDraw.Reset();
			displays = inDisplays;
			// The sorted step list gives the table its rows and the chart its initial window;
			// origStart/origEnd keep that full range so CheckTimeFrame can clamp pans and zooms
			// against it.
			allTimes = SquidMultipleFiles.Instance.AllAvailableGRIDSteps.OrderBy(t => t).ToList();
			start = allTimes.First();
			end = allTimes.Last();
			origStart = start;
			origEnd = end;
			// Falls back to the current UTC time when no step is selected yet, so the selection
			// marker may lie outside the data range.
			selected = SquidMultipleFiles.Instance.CurrentStep.HasValue ? SquidMultipleFiles.Instance.CurrentStep.Value :
				DateTime.UtcNow;
			// Every size below is in density-independent units multiplied by this factor; the
			// compound assignments scale the field defaults once, so the constructor must run
			// before any drawing uses them.
			screenFactor = GaldeMex.Droid.DeviceInfo.Density;
			font = 14 * screenFactor;
			labelFont = 12 * screenFactor;
			bottomTimeZone *= screenFactor;
			hourSpacing *= screenFactor;
			topZone *= screenFactor;
			thinGridPen = new Pen(new Color(0.2, 0.8), 1 * screenFactor);
			ultraThinGridPen = new Pen(new Color(0.6, 0.6), 1 * screenFactor);
			todayPen = new Pen(new Color("#357AB7").WithAlpha(0.8), 2 * screenFactor);
			lightText = new Pen(new Color("#357AB7"), 1 * screenFactor);
			darkText = new Pen(Colors.Black, 1 * screenFactor);
			// The touch view fills the control and reports taps, drags and pinches to HandleTouch;
			// the drawing itself happens in Draw on this control.
			var view = new XTouch.XTouchView(new List<XTouch.XTouchType>() { XTouch.XTouchType.Tap,
					XTouch.XTouchType.Drag, XTouch.XTouchType.Pinch }, HandleTouch);
			view.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
			view.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
			this.Content = view;
			SizeChanged += (sender, e) =>
			{
				Invalidate();
			};
		}

		/// <summary>
		/// Dispatches on touchType and casts to the matching event subclass; other types are
		/// ignored.
		/// </summary>
		public void HandleTouch(XTouch.XTouchEvent inTouch)
		{
			switch (inTouch.touchType)
			{
				case XTouch.XTouchType.Tap:
					HandleTap((XTouch.XTouchTapEvent)inTouch);
					break;
				case XTouch.XTouchType.Pinch:
					HandlePinch((XTouch.XTouchPinchEvent)inTouch);
					break;
				case XTouch.XTouchType.Drag:
					HandleDrag((XTouch.XTouchDragEvent)inTouch);
					break;
				default:
					break;
			}
		}

		void HandleDrag(XTouch.XTouchDragEvent inDrag)
		{
			if (isTextMode)
			{
				// A drag event carries its fixed start point (X, Y) and current end point; a start
				// point different from the stored one marks a new gesture, so the current scroll
				// offsets are snapshotted as the base that this gesture's displacement is added
				// to.
				if(inDrag.X != refX || inDrag.Y != refY)
				{
					//restart
					refX = inDrag.X;
					refY = inDrag.Y;
					refColumnInit = columnInit;
					refRowInit = rowInit;
				}
				columnInit = refColumnInit + inDrag.XEnd - inDrag.X;
				rowInit = refRowInit + inDrag.YEnd - inDrag.Y;

				// Clamps the scroll so at least one row and one column stay visible and the
				// content never moves past its top-left origin; for example 10 rows of height 40
				// give rowInit a range of -360 to 0.
				var rowsHeight = allTimes.Count * rowHeight;
				var columnsWidth = displays.Where(t => t.vstyle == VisualStyle.numeric).Count() * this.columnWidth;
				if(rowInit < -rowsHeight + rowHeight)
				{
					rowInit = -rowsHeight + rowHeight;
				}
				if (columnInit < -columnsWidth + this.columnWidth)
				{
					columnInit = -columnsWidth + this.columnWidth;
				}
				if(columnInit > 0)
				{
					columnInit = 0;
				}
				if (rowInit > 0)
				{
					rowInit = 0;
				}
			}
			else {
				if (inDrag.X != refX || inDrag.Y != refY)
				{
					//restart
					refX = inDrag.X;
					refY = inDrag.Y;
					refStart = start;
				}
				// Converts the horizontal drag into hours: dragging right moves the window
				// earlier. With a 50-unit drag, screenFactor 2 and hourThickness 10, the offset is
				// -10 hours, and the window length is kept unchanged.
				var offset = -(inDrag.XEnd - inDrag.X) * screenFactor / hourThickness;
				var inter = end - start;
				start = refStart.AddHours(offset);
				end = refStart.AddHours(offset).Add(inter);
				CheckTimeFrame();
			}
			Invalidate();
		}

		/// <summary>
		/// Limits the visible window to at most 1.5 times the original span and keeps it within a
		/// quarter of that span beyond either original end. For a 100-hour data range, the window
		/// is at most 150 hours, starts no earlier than origStart - 25 h and ends no later than
		/// origEnd + 25 h. Because the length is capped first, the second shift cannot push start
		/// below the first limit.
		/// </summary>
		void CheckTimeFrame()
		{
			var inter = (end - start).TotalHours;
			var origInter = (origEnd - origStart).TotalHours;
			if (inter > origInter * 1.5)
			{
				inter = origInter * 1.5;
			}
			if (start < origStart.AddHours(-origInter * 0.25))
			{
				start = origStart.AddHours(-origInter * 0.25);
			}
			if (start.AddHours(inter) > origEnd.AddHours(origInter * 0.25))
			{
				// Shifts the window back so it ends exactly on the right limit, keeping its
				// length.
				start = origEnd.AddHours(origInter * 0.25 - inter);
			}
			end = start.AddHours(inter);
		}

		void HandleTap(XTouch.XTouchTapEvent inTouch)
		{
			if (!isTextMode)
			{
				// Tap X is mapped through the last drawn rect and current window to a date, which
				// SquidMultipleFiles snaps to the closest available step.
				var closerStep = SquidMultipleFiles.Instance.GetCloserGRIBStep(GetPositionDate(inTouch.X * screenFactor, lastRect));
				selected = closerStep.HasValue ? closerStep.Value : selected;
				TimeChanged?.Invoke(selected);
				Invalidate();
			}
		}

		void HandlePinch(XTouch.XTouchPinchEvent inPinch)
		{
			if (!isTextMode)
			{
				// refPinch holds half the window length and refPinchDate its midpoint for the
				// whole gesture, so each event scales from the same base rather than compounding;
				// a first event with factor 1 is ignored so no base is captured before any zoom.
				if (refPinch == null)
				{
					if (inPinch.Factor == 1)
					{
						return;
					}
					double time = (end - start).TotalHours;
					refPinch = (time / 2);
					refPinchDate = start.AddHours(refPinch.Value);
				}
				// A factor of 2 halves the window around the original midpoint; a factor of 0.5
				// doubles it before CheckTimeFrame clamps it.
				start = refPinchDate.AddHours(-refPinch.Value / inPinch.Factor);
				end = refPinchDate.AddHours(refPinch.Value / inPinch.Factor);
				if (inPinch.Done)
				{
					refPinch = null;
				}
				CheckTimeFrame();
				Invalidate();
			}
		}

		#region Computed Properties
		List<DateTime> allTimes;
		/// <summary>
		/// Widths of the left and right value-scale columns measured on the previous chart frame;
		/// the plot area lies between them.
		/// </summary>
		double leftMargin;
		double rightMargin;
		/// <summary>
		/// Canvas units per hour for the current window, computed in DrawTimeScale and used by
		/// every date-to-x conversion and by drag offsets.
		/// </summary>
		double hourThickness;
		/// <summary>
		/// Vertical fraction of the plot height, counted from the bottom, where the shared zero
		/// line sits; 0 means no shared zero and plain linear scaling.
		/// </summary>
		double zeroPosition;
		double font;
		double labelFont;
		/// <summary>
		/// Set whenever a frame measured a layout value different from the one it drew with, or a
		/// bar or line is still growing; LaunchAnime turns it into one more redraw.
		/// </summary>
		bool isAnimationRunning;
		DateTime selected;
		DateTime start;
		DateTime end;
		DateTime origStart;
		DateTime origEnd;
		Pen thinGridPen;
		Pen ultraThinGridPen;
		Pen todayPen;
		Pen lightText;
		Pen darkText;
		/// <summary>
		/// Start point of the drag gesture currently in progress, used to detect when a new gesture
		/// begins.
		/// </summary>
		float refX;
		float refY;
		DateTime refStart;
		double refColumnInit;
		double refRowInit;
		double? refPinch;
		DateTime refPinchDate;
		/// <summary>
		/// Rect of the last Draw, kept so taps can be converted to dates outside the draw call.
		/// </summary>
		Rect lastRect;
		bool isTextMode;
		#endregion

		#region Text Sheet Variables

		//Element initial position
		double columnInit;
		double rowInit;

		//variables for drawing
		double columnStart;
		/// <summary>
		/// Height of the column title area, grown to fit the tallest column title; the previous*
		/// fields detect changes between frames so another frame is requested.
		/// </summary>
		double mainHeader;
		double previousMainHeader;
		/// <summary>
		/// One width shared by all columns; it only grows within a set of columns and is reset to
		/// 30 when the number of numeric displays changes.
		/// </summary>
		double columnWidth;
		double previousColumnWidth;
		Int32 previousItms;

		//Dimensions
		double rowHeight = 40;
		double headerWidth = 120;
		/// <summary>
		/// True while a delayed redraw is pending, so only one is scheduled at a time.
		/// </summary>
		bool isExpected;

		#endregion

		#region TextSheet

		public override void Draw(ICanvas canvas, Rect rect)
        {
			lastRect = rect;
			// Text mode wins whenever any display is numeric; the mode flag is stored after
			// drawing for the touch handlers.
			if (displays.Where(t=>t.vstyle == VisualStyle.numeric).Count() > 0)
			{
				DrawData(canvas, rect);
				// Time headers are drawn after the columns so their white band covers columns
				// scrolled under it.
				DrawTimeHeaders(canvas, rect);

				isTextMode = true;
			}
			else {
				DrawBox(canvas, rect);
				// DrawTimeScale must run first in chart mode because it computes hourThickness,
				// which all later x positions use.
				DrawTimeScale(canvas, rect);

				// zeroPosition must be set before bars and plots call GetYAxis.
				ComputeZero(canvas, rect);
				DrawBars(canvas, rect);
				DrawPlots(canvas, rect);
				// Banners are drawn after the plots but set topZone for the next frame; scales
				// then paint white over their margins and store tick positions that DrawTicks
				// reads.
				DrawBanners(canvas, rect);
				DrawScales(canvas, rect);
				DrawTicks(canvas, rect);
				isTextMode = false;
			}

			LaunchAnime();
		}

		/// <summary>
		/// Resets measured sizes when the set of numeric columns changes, draws every column left
		/// to right from the scroll offset, and requests another frame if the header height or
		/// column width grew while drawing.
		/// </summary>
		void DrawData(ICanvas canvas, Rect rect)
		{
			columnStart = columnInit;

			var numericDisplays = displays.Where(t => t.vstyle == VisualStyle.numeric).ToList();
			if (numericDisplays.Count != previousItms)
			{
				previousItms = numericDisplays.Count;
				mainHeader = 0;
				previousMainHeader = 0;
				columnWidth = 30;
				previousColumnWidth = 0;
			}

			foreach (var itm in numericDisplays)
			{
				DrawColumn(itm, canvas, rect);
			}
			if (previousMainHeader != mainHeader)
			{
				previousMainHeader = mainHeader;
				isAnimationRunning = true;
			}
			if (previousColumnWidth != columnWidth)
			{
				previousColumnWidth = columnWidth;
				isAnimationRunning = true;
			}
		}

		void DrawColumn(GraphDisplay itm, ICanvas canvas, Rect rect)
		{
			// Rows start below the header and move with the scroll; a row is drawn if it is at
			// most one row above the header line, so a partly covered row still shows, and stops
			// once below the bottom.
			var y = rowInit + mainHeader;
			var unit = "";
			foreach (var tm in allTimes)
			{
				if (y * screenFactor >= (mainHeader - rowHeight) * screenFactor && y * screenFactor < rect.Height)
				{
					var item = itm.meteo.MeteogramList.Where(t => t.Step == tm).FirstOrDefault();
					if (item != null && item.IsDefined)
					{
						var val = UserPreferencesConvertedValues.ConvertToPreferred(itm.info.vari.Unit,
							item.Value, out unit);
						// Keeps one decimal unless the text exceeds four characters; for example
						// 123.45 gives "123.5", which is five characters, so it is redrawn as
						// "123".
						var str = Math.Round(val, 1).ToString();
						if (str.Length > 4)
						{
							str = Math.Round(val, 0).ToString();
						}
						string dir = null;
						if (itm.info.vari.HasTwoParam)
						{
							// Directions for variables shown as currents use the "deg inv"
							// conversion key instead of "deg".
							string dirKey = "deg";
							if (itm.info.vari.Representations.Contains(VariableRepresentation.Current))
							{
								dirKey = "deg inv";
							}
							var dirUnit = "";
							var dirValue = UserPreferencesConvertedValues.ConvertToPreferred(dirKey,item.Direction, out dirUnit);
							dir = " " + Math.Round(dirValue).ToString() + "°";
						}
						var size = FastTextDraw.GetSize(canvas, str, font);
						// Column width grows to fit the widest value text plus 30 units of room
						// for the colour dot or arrow.
						var tempWidth = size.Width / screenFactor+30;
						if (tempWidth > columnWidth)
						{
							columnWidth = tempWidth;
						}
						var color = (Color?)null;
						var isArrow = false;
						// A failed colour lookup is treated as no colour; direction-type variables
						// without a colour then get a black arrow instead of a dot.
						try
						{
							color = OverlayHelper.GetColor(itm.info.vari, item.Value);
						}
						catch { }
						if(color == null && (itm.info.vari.HasTwoParam || itm.info.vari.Unit == "deg"))
						{
							color = Colors.Black;
							isArrow = true;
						}
						if (color != null)
						{
							if (!isArrow)
							{
								
								canvas.DrawEllipse(new Rect((headerWidth + columnStart + 3) * screenFactor,
									(y + rowHeight / 2 - 5) * screenFactor, 10 * screenFactor,
									10 * screenFactor), new Pen(color.Value, 1),
									new SolidBrush(color.Value));
							}
							else {
								ComputeAndDrawDirectionArrow(canvas, (headerWidth + columnStart + 9) * screenFactor,
									(y + rowHeight / 2) * screenFactor, itm, tm, 8 * screenFactor, new Pen(color.Value, 1));
							}
						}
						// With a direction, the value sits in the upper part of the row and the
						// direction below it in the smaller blue font; otherwise the value is
						// vertically centred.
						if(dir != null)
						{
							FastTextDraw.TextOnPoint(canvas, (headerWidth + columnStart + columnWidth / 2 +5) * screenFactor,
								(y + rowHeight / 3 + 5) * screenFactor,
								str, font, Pens.Black);
							FastTextDraw.TextOnPoint(canvas, (headerWidth + columnStart + columnWidth / 2 + 5) * screenFactor,
								(y + rowHeight * 2.2/ 3 + 5) * screenFactor,
								dir, labelFont, todayPen);

						}
						else {
							FastTextDraw.TextOnPoint(canvas, (headerWidth + columnStart + columnWidth / 2 + 5) * screenFactor,
								(y + rowHeight / 2 + 5) * screenFactor,
								str, font, Pens.Black);
						}
					}
				}
				y += rowHeight;
			}
			// White fill behind this column's title so scrolled rows do not show through the
			// header.
			canvas.DrawRectangle(new Rect((headerWidth + columnStart+2) * screenFactor,
					0, (headerWidth + columnStart+ columnWidth-2) * screenFactor,
					mainHeader * screenFactor),
					null, Brushes.White);
			// Splits the name into words, appends the source in parentheses, then greedily joins
			// neighbours while the joined line is at most two characters longer than the longest
			// single piece. For "Sea level pressure", the longest is 8, "Sea level" (9) is joined,
			// and "Sea level pressure" (18) is not. The i-- retries the same line with its new
			// neighbour.
			var titleLines = itm.info.vari.CleanName.Split(' ').Select(t => t.Trim()).ToList();
			titleLines.Add("(" + itm.info.sourceName + ")");

			var maxLength = titleLines.Select(t => t.Length).Max();
			for (var i = 0; i < titleLines.Count - 1; i++)
			{
				if (titleLines[i].Length + 1 + titleLines[i + 1].Length <= maxLength+2)
				{
					titleLines[i] = titleLines[i] + " " + titleLines[i + 1];
					titleLines.RemoveAt(i + 1);
					i--;
				}
			}
			// The unit line comes from the last value converted in this column and is empty when
			// no row was visible.
			titleLines.Add(unit);


			// Titles are stacked upward from the header bottom, but never above 10. With 4 lines
			// and mainHeader 0, they run from 10 to 90 and mainHeader becomes 90. On the next
			// frame they start at 10 again, so the header settles at 10 + 20 × the largest line
			// count.
			var tmpMainHeader = Math.Max(10, mainHeader - titleLines.Count * 20);
			foreach (var titleLine in titleLines)
			{
				var size = FastTextDraw.GetSize(canvas, titleLine, labelFont);
				var tempWidth = size.Width / screenFactor + 10;
				if (tempWidth > columnWidth)
				{
					columnWidth = tempWidth;
				}

				FastTextDraw.TextOnPoint(canvas, (headerWidth + columnStart + columnWidth / 2) * screenFactor,
								(tmpMainHeader + 10) * screenFactor, titleLine, labelFont, todayPen);
				tmpMainHeader += 20;
			}

			canvas.DrawLine((headerWidth + columnStart + columnWidth) * screenFactor, 0, 
				 (headerWidth + columnStart + columnWidth) * screenFactor, rect.Height,
				 Colors.Black.WithAlpha(0.5), 1 * screenFactor);
			// Advances the running x so the next column starts at this column's right edge.
			columnStart += columnWidth;
			if (tmpMainHeader > mainHeader)
			{
				mainHeader = tmpMainHeader;
			}
		}

		void DrawTimeHeaders(ICanvas canvas, Rect rect)
		{
			var last = DateTime.MinValue;
			// White band behind the time column covers table cells scrolled beneath it.
			canvas.DrawRectangle(new Rect(0,
					0, headerWidth * screenFactor,
					rect.Height),
					null, Brushes.White);
			canvas.DrawLine(headerWidth * screenFactor, 0,
			 headerWidth * screenFactor, rect.Height,
			 Colors.Black.WithAlpha(0.5), 1 * screenFactor);
			canvas.DrawLine(0, mainHeader * screenFactor,
					rect.Width, mainHeader * screenFactor,
					Colors.Black, 2 * screenFactor);
			// Sizes differ between phones and other devices; setting them here affects the rows
			// drawn below and the next frame's DrawData.
			var x = Xamarin.Forms.Device.Idiom != Xamarin.Forms.TargetIdiom.Phone ? 20 : 15;
			rowHeight = Xamarin.Forms.Device.Idiom != Xamarin.Forms.TargetIdiom.Phone ? 40 : 32;
			headerWidth = Xamarin.Forms.Device.Idiom != Xamarin.Forms.TargetIdiom.Phone ? 120 : 90;

			var y = rowInit + mainHeader;
			foreach (var tm in allTimes)
			{
				if (y * screenFactor >= mainHeader * screenFactor && y * screenFactor < rect.Height)
				{
					// The first visible row and the first row of each new day get the date above
					// the time and a blue separator; other rows show only the time, centred.
					if (tm.Date != last.Date)
					{
						last = tm;
						FastTextDraw.TextNextToPoint(canvas, x * screenFactor,
									(y + rowHeight / 4) * screenFactor,
									tm.ToString("ddd d MMM"),
									labelFont, todayPen, false);
						FastTextDraw.TextNextToPoint(canvas, x * screenFactor,
									(y + rowHeight * 3 / 4) * screenFactor,
									tm.ToString("HH:mm"),
									font, Pens.Black, false);
						canvas.DrawLine(0, y * screenFactor,
					  rect.Width, y * screenFactor,
					  todayPen.Color, 1 * screenFactor);
					}
					else
					{
						canvas.DrawLine(0, y * screenFactor,
					  rect.Width, y * screenFactor,
					  Colors.Black.WithAlpha(0.5), 1 * screenFactor);
						FastTextDraw.TextNextToPoint(canvas, x * screenFactor,
									(y + rowHeight / 2) * screenFactor,
									tm.ToString("HH:mm"),
									font, Pens.Black, false);
					}
				}
				y += rowHeight;
			}
		}

		#endregion

		#region GraphMode

		#region Scales

		/// <summary>
		/// For each distinct line or bar scale with a zero value, real is the fraction of its range
		/// below zero. higher collects the largest share below zero and lower the largest share
		/// above it, with a floor of 0.1. For scales -10..30 and 0..20 with zero 0, higher is 0.25
		/// and lower is 1, so zeroPosition is 0.2. Without any zero it stays 0.
		/// </summary>
		void ComputeZero(ICanvas canvas, Rect rect)
		{
			var higher = 0.0;
			var lower = 0.1;
			// Check in scales if there are nan
			foreach (var scale in displays.Where(t => t.vstyle == VisualStyle.line ||
							t.vstyle == VisualStyle.bar)
							.Select(t => t.scale).Distinct().ToList())
			{
				if (!double.IsNaN(scale.zero))
				{
					var real = 0.0;
					if (scale.max != scale.min)
					{
						real = (scale.zero - scale.min) / (scale.max - scale.min);
					}
					higher = Math.Max(higher, real);
					lower = Math.Max(lower, 1 - real);
				}
			}
			zeroPosition = higher / (higher + lower);
		}

		void DrawScales(ICanvas canvas, Rect rect)
        {
			// White rectangles at the previous margins hide plot parts that run past the edges,
			// before the scales are drawn on top.
			canvas.DrawRectangle(new Rect(0, 0, this.leftMargin, rect.Height - bottomTimeZone + 3),
					null, Brushes.White);
			canvas.DrawRectangle(new Rect(rect.Width - this.rightMargin, 0, this.rightMargin,
					rect.Height - bottomTimeZone + 3), null, Brushes.White);
			var leftMargin = 0.0;
			var rightMargin = 0.0;
			var left = true;
			// Distinct scales other than degrees alternate between left and right, starting on the
			// left, and each side's margin grows by every axis drawn on it.
			foreach (var scale in displays.Where(t => t.vstyle == VisualStyle.line ||
							t.vstyle == VisualStyle.bar).Where(t => t.info.vari.Unit != "deg")
							.Select(t => t.scale).Distinct().ToList())
			{
				if (left)
				{
					leftMargin += DrawScale(canvas, rect, scale, leftMargin, true);
				}
				else {
					rightMargin += DrawScale(canvas, rect, scale, rightMargin, false);
				}
				left = !left;
			}
			if (this.leftMargin != leftMargin)
			{
				isAnimationRunning = true;
				this.leftMargin = leftMargin;
			}
			if (this.rightMargin != rightMargin)
			{
				isAnimationRunning = true;
				this.rightMargin = rightMargin;
			}
		}

		/// <summary>
		/// Draws one value axis and returns its width, or 0 when the scale has no range yet. It
		/// picks the smallest preset step covering the range divided by the number of 40-unit gaps.
		/// For example, 3.2..17.8 over 10 gaps gives 1.46, so the step is 1.5. Truncating 3.2/1.5
		/// to 2 starts the labels at 3, and they run 3, 4.5 … 16.5.
		/// </summary>
		double DrawScale(ICanvas canvas, Rect rect, Scale scale, double margin, bool isLeft)
		{
			if (double.IsNaN(scale.min) || double.IsNaN(scale.max))
			{
				return 0;
			}
			var numberLines = Math.Floor((rect.Height - bottomTimeZone - topZone) / hourSpacing);
			string unit;
			var min = UserPreferencesConvertedValues.ConvertToPreferred(scale.unit, 
				                                             scale.min,
				                                             out unit);
			var max = UserPreferencesConvertedValues.ConvertToPreferred(scale.unit,
														 scale.max,
														 out unit);
			var stepLength = (max - min) / numberLines;
			var stepWidth = stepwidths.Where(t => t >= stepLength).Min();
			var nMin = (Int32)(min / stepWidth) * stepWidth;
			var allValues = new List<double>();
			// At least two labels are produced even when the range is smaller than one step.
			while (nMin <= max || allValues.Count < 2)
			{
				allValues.Add(nMin);
				nMin += stepWidth;
			}

			var width = allValues.Select(t => FastTextDraw.GetSize(canvas, t.ToString(), labelFont).Width).Max() + 20 * screenFactor;
			var lines = new List<PathOp>();
			// The axis line sits at the inner edge of this scale's column, and labels and ticks
			// extend outward from it, left or right.
			var x = isLeft ? margin + width : rect.Width - (margin + width);
			var factor = isLeft ? -10 * screenFactor : 10 * screenFactor;
			var factor2 = isLeft ? -7 * screenFactor : 7 * screenFactor;
			lines.Add(new MoveTo(x, topZone));
			var height = rect.Height - bottomTimeZone - topZone;
			lines.Add(new LineTo(x, height + topZone));
			FastTextDraw.TextNextToPoint(canvas, x + factor, 
				                         Math.Max(20, topZone - 20 * screenFactor),
				                         unit, labelFont, todayPen, isLeft);
			foreach (var val in allValues)
			{
				// Each label value is mapped back proportionally into the scale's own range so it
				// goes through the same GetYAxis mapping as the plotted data; labels below the
				// plot or within 10 units of the top are skipped.
				var valueY = topZone + height - height * GetYAxis((val-min) / (max-min) * (scale.max - scale.min) + scale.min, scale);
				if (valueY <= height + topZone && valueY > 10)
				{
					FastTextDraw.TextNextToPoint(canvas, x + factor, valueY, val.ToString(), labelFont, thinGridPen, isLeft);
					lines.Add(new MoveTo(x + factor2, valueY));
					lines.Add(new LineTo(x, valueY));
				}
			}
			// Stores where this scale's axis is, so TickVariable can mark the selected value
			// beside it.
			scale.tickStart = x;
			scale.tickEnd = x + factor * 1.5;
			canvas.DrawPath(lines, thinGridPen);
			return width;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Schedules a single redraw 20 ms later on the UI synchronization context when a frame
		/// requested one; that frame may request again, giving a short animation loop that stops
		/// once nothing changes.
		/// </summary>
		void LaunchAnime()
		{
			if (isAnimationRunning && !isExpected)
			{
				isExpected = true;
				System.Threading.Tasks.Task.Delay(20).ContinueWith(t =>
				{
					isAnimationRunning = false;
					isExpected = false;
					Invalidate();
				}, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// Stacks banners from the top in display order and sets topZone to their total height, so
		/// plots and scales begin below them on the next frame.
		/// </summary>
		void DrawBanners(ICanvas canvas, Rect rect)
		{
			var y = 0.0;
			foreach(var itm in displays)
			{
				switch (itm.vstyle)
				{
					case VisualStyle.plot:
						if (itm.info.vari.Unit == "deg" || itm.info.vari.HasTwoParam)
						{
							y += DirectionBannerVariable(canvas, rect, itm, y);
						}
						break;
					case VisualStyle.colors:
						y += ColorBannerVariable(canvas, rect, itm, y);
						break;
					default:
						break;
				}
			}
			if (y != topZone)
			{
				isAnimationRunning = true;
				topZone = y;
			}
		}

		/// <summary>
		/// Bar displays are numbered so each takes its own slice of the one-hour slot around a
		/// step.
		/// </summary>
		void DrawBars(ICanvas canvas, Rect rect)
		{
			var count = displays.Where(t=>t.vstyle == VisualStyle.bar).Count();
			var ind = 0;
			foreach(var itm in displays)
			{
				if(itm.vstyle == VisualStyle.bar)
				{
					BarVariable(canvas, rect, itm, ind++, count);
				}
			}
		}

		void DrawPlots(ICanvas canvas, Rect rect)
		{
			foreach (var itm in displays)
			{
				if (itm.vstyle == VisualStyle.line && itm.info.vari.Unit != "deg")
				{
					PlotVariable(canvas, rect, itm);
				}
			}
		}

		/// <summary>
		/// Only line and bar displays have value scales, so only they get a marker for the selected
		/// step.
		/// </summary>
		void DrawTicks(ICanvas canvas, Rect rect)
		{
			foreach (var itm in displays)
			{
				switch (itm.vstyle)
				{
					case VisualStyle.line:
					case VisualStyle.bar:
						TickVariable(canvas, rect, itm);
						break;
					default:
						break;
				}
			}
		}

        #endregion

        #region Utils

        /// <summary>
        /// Maps a value to a 0–1 height fraction. Without a shared zero it scales linearly between
        /// min and max. With one, zero goes to zeroPosition and the smaller of the above-zero and
        /// below-zero factors is used so both ends fit. For -10..30, zero 0 and zeroPosition 0.2,
        /// the factor is min(0.8/30, 0.2/10) = 0.02, so 30 maps to 0.8 and -10 to 0.
        /// </summary>
        double GetYAxis(double value, Scale scale)
		{
			if (double.IsNaN(scale.zero) || zeroPosition == 0)
			{
				return (value - scale.min) / (scale.max - scale.min);
			}
			var mult1 = (1 - zeroPosition)/(scale.max - scale.zero);
			// With no range below zero, the below-zero factor is effectively unlimited so only the
			// above-zero factor applies.
			var mult2 = 1e100;
			if (scale.zero - scale.min > 0)
			{
				mult2 = zeroPosition / (scale.zero - scale.min);
			}
			var real = Math.Min(mult1, mult2);
			return (value - scale.zero) * real + zeroPosition;
		}

		void TickVariable(ICanvas canvas, Rect rect, GraphDisplay disp)
		{
			// Any failure, such as no value at the selected step or no display colour, just skips
			// the marker.
			try
			{
				var pen = new Pen(new Color(disp.info.myColor.Value.R, disp.info.myColor.Value.G, disp.info.myColor.Value.B), 3 * screenFactor);
				var lines = new List<PathOp>();
				var height = rect.Height - bottomTimeZone - topZone;
				var yPosition = topZone + height - height * GetYAxis(disp.meteo.MeteogramList.Where(t=>t.Step == selected).First().Value, disp.scale);
				lines.Add(new MoveTo(disp.scale.tickStart, yPosition));
				lines.Add(new LineTo(disp.scale.tickEnd, yPosition));
				canvas.DrawPath(lines, pen);
			}
			catch
			{
			}
		}

		/// <summary>
		/// For each pair of consecutive defined steps, the left half of the gap is filled with the
		/// first value's colour and the right half with the second's. A translucent white layer and
		/// a border then cover the banner. Value labels are assumed to be 100 units wide and are
		/// skipped when they would overlap the previous one.
		/// </summary>
		double ColorBannerVariable(ICanvas canvas, Rect rect, GraphDisplay disp, double topZone)
		{
			var height = 30 * screenFactor;
			var allDates = disp.meteo.MeteogramList.Where(t => t.IsDefined).Select(t => t.Step).OrderBy(t => t).ToList();
			for (var i = 0; i < allDates.Count-1; i++)
			{
				var x1 = GetDatePosition(allDates[i], rect);
				var width = GetDatePosition(allDates[i + 1], rect) - x1;
				var firstValue = disp.meteo.MeteogramList.Where(t => t.Step == allDates[i]).First().Value;
				var secondValue = disp.meteo.MeteogramList.Where(t => t.Step == allDates[i + 1]).First().Value;
				var firstColor = OverlayHelper.GetColor(disp.info.vari, firstValue);
				var secondColor = OverlayHelper.GetColor(disp.info.vari, secondValue);
				var firstRect = new Rect(x1, topZone, width / 2, height);
				var secondRect = new Rect(x1 + width / 2, topZone, width / 2, height);
				canvas.DrawRectangle(firstRect, new Pen(firstColor.Value, screenFactor), new SolidBrush(firstColor.Value));
				canvas.DrawRectangle(secondRect, new Pen(secondColor.Value, screenFactor), new SolidBrush(secondColor.Value));
			}
			canvas.DrawRectangle(new Rect(leftMargin, topZone, rect.Width - leftMargin - rightMargin, height),
				Pens.Black, new SolidBrush(new Color(1, 0.2)));
			var max = -1e100;
			for (var i = 0; i < allDates.Count; i++)
			{
				var x1 = GetDatePosition(allDates[i], rect);
				var width = 100;
				if (x1 - width / 2 > max)
				{
					var value = disp.meteo.MeteogramList.Where(t => t.Step == allDates[i]).First().Value;
					var unit = "";
					var str = Math.Round(UserPreferencesConvertedValues.ConvertToPreferred(disp.scale.unit, 
						value, out unit), 1).ToString() + " " + unit;
					max = x1 + width / 2;
					FastTextDraw.TextOnPoint(canvas, x1, topZone + height - 10 * screenFactor, str, labelFont, Pens.Black);
				}
			}
			return height;
		}

		/// <summary>
		/// Draws a direction arrow for each defined step in a fixed-height banner, skipping steps
		/// closer than three arrow sizes to the last drawn one; with size 20, arrows are at least
		/// 60 units apart.
		/// </summary>
		double DirectionBannerVariable(ICanvas canvas, Rect rect, GraphDisplay disp, double topZone)
		{
			var height = 30 * screenFactor;
			var previousMax = -1e100;
			var size = 10 * screenFactor;
			var myPen = new Pen(new Color(disp.info.myColor.Value.R, disp.info.myColor.Value.G, disp.info.myColor.Value.B), screenFactor);
			var allDates = disp.meteo.MeteogramList.Where(t => t.IsDefined).Select(t => t.Step).OrderBy(t => t).ToList();
			canvas.DrawRectangle(new Rect(leftMargin, topZone, rect.Width - leftMargin - rightMargin, height),
				Pens.Black, new SolidBrush(new Color(1, 0.5)));
			foreach (var date in allDates)
			{
				var x = GetDatePosition(date, rect);
				if (x - size * 2 > previousMax + size)
				{
					previousMax = x;
					ComputeAndDrawDirectionArrow(canvas, x, topZone + height / 2, disp, date, size, myPen);
				}
			}
			return height;
		}

		void ComputeAndDrawDirectionArrow(ICanvas canvas, double x, double y, GraphDisplay disp,
		                                  DateTime date, double length, Pen myPen)
        {
			// Degree variables take their value directly, two-parameter ones take their converted
			// direction, and anything else draws with direction 0.
			var value = 0.0;
			if(disp.info.vari.Unit == "deg")
			{
				value = disp.meteo.MeteogramList.Where(t => t.Step == date).First().Value;
			}
			else {
				var unit = "";
				if (disp.info.vari.HasTwoParam)
				{
					string dirKey = "deg";
					if (disp.info.vari.Representations.Contains(VariableRepresentation.Current))
					{
						dirKey = "deg inv";
					}
					value = UserPreferencesConvertedValues.ConvertToPreferred(dirKey, disp.meteo.MeteogramList
										.Where(t => t.Step == date).First().Direction, out unit);
				}
			}
			var isArrow = false;
			try
			{
				// Barb representation flips the arrow by 180 degrees; a failed representation
				// lookup leaves it unflipped.
				if (disp.info.vari.Representations.Contains(VariableRepresentation.Barb))
				{
					isArrow = true;
				}
			}
			catch { }
			DrawDirectionArrow(canvas, x, y, value, length, myPen, isArrow);
        }

		void DrawDirectionArrow(ICanvas canvas, double x, double y, double direction, double length, Pen myPen, bool isInverted)
		{
			var lines = new List<PathOp>();
			// Subtracting 90 makes 0 degrees point up on the y-down canvas and 90 point right. The
			// shaft runs length units each side of the centre, and the head's two strokes start at
			// the middle of the front half, 0.3 × length either side, and meet at the tip.
			double angle = ((isInverted ? (direction + 180) % 360 : direction) - 90) / 180 * Math.PI;
			var x1 = Math.Cos(angle) * length;
			var y1 = Math.Sin(angle) * length;
			var x2 = Math.Cos(angle + Math.PI / 2) * length * 0.3;
			var y2 = Math.Sin(angle + Math.PI / 2) * length * 0.3;
			lines.Add(new MoveTo(x - x1, y - y1));
			lines.Add(new LineTo(x + x1, y + y1));
			lines.Add(new MoveTo(x + x1 / 2 - x2, y + y1 / 2 - y2));
			lines.Add(new LineTo(x + x1, y + y1));
			lines.Add(new LineTo(x + x1 / 2 + x2, y + y1 / 2 + y2));
			canvas.DrawPath(lines, myPen);
		}

		void BarVariable(ICanvas canvas, Rect rect, GraphDisplay disp, double index, double count)
        {
			var mainColor = new Color(disp.info.myColor.Value.R, disp.info.myColor.Value.G, disp.info.myColor.Value.B);
			var pen = (Pen)null;
			var brush = new SolidBrush(mainColor.WithAlpha(0.7));
			// Growth factor for the one-second entry animation: seconds since the display changed,
			// capped at 1 and squared, so at 0.5 s bars and lines are drawn at 25% of their
			// height.
			disp.percent = Math.Min((DateTime.Now - disp.changeDate).TotalSeconds,1);
			disp.percent = disp.percent * disp.percent;
			var height = rect.Height - bottomTimeZone - topZone;
			var sp = hourThickness;
			// With hourThickness 12 and 3 bar displays, each bar is 4 wide, placed at offsets 0, 4
			// and 8 from half an hour before the step.
			var width = sp / count;
			var widthOffset = index * width;
			foreach (var date in disp.meteo.MeteogramList.Where(t => t.IsDefined).Select(t => t.Step).OrderBy(t => t).ToList())
            {
				var x = GetDatePosition(date, rect) - sp/2 + widthOffset;
				var localHeight = topZone + height-height * disp.percent * GetYAxis(disp.meteo.MeteogramList.Where(t => {return t.Step == date; }).First().Value, disp.scale);
				// Bars grow from the zero line, so values below zero give a negative height
				// extending downward.
				var zeroHeight = topZone + height - height * zeroPosition;
                canvas.DrawRectangle(new Rect(x, localHeight, width, zeroHeight - localHeight), pen, brush);
            }
			if(disp.percent < 1)
			{
				this.isAnimationRunning = true;
			}
		}

		/// <summary>
		/// Connects defined steps in time order with cubic curves whose control points sit halfway
		/// between neighbours at each end's height, giving horizontal tangents at every data point,
		/// and marks each point with a dot.
		/// </summary>
		void PlotVariable(ICanvas canvas, Rect rect, GraphDisplay disp)
		{
			var isFirst = true;
			double xold = 0, yold = 0;
			var mainColor = new Color(disp.info.myColor.Value.R, disp.info.myColor.Value.G, disp.info.myColor.Value.B);
			var pen = new Pen(mainColor, 2 * screenFactor);
			var brush = new SolidBrush(mainColor);
			var values = new List<PathOp>();
			disp.percent = Math.Min((DateTime.Now - disp.changeDate).TotalSeconds, 1);
			disp.percent = disp.percent * disp.percent;
			var height = rect.Height - bottomTimeZone - topZone;
			foreach (var date in disp.meteo.MeteogramList.Where(t => t.IsDefined).Select(t => t.Step).OrderBy(t => t).ToList())
			{
				var x = GetDatePosition(date, rect);
				var y = topZone + height-height * disp.percent * GetYAxis(disp.meteo.MeteogramList.Where(t => { return t.Step == date; }).First().Value, disp.scale);
				if (isFirst)
				{
					isFirst = false;
					values.Add(new MoveTo(x, y));
					xold = x;
					yold = y;
				}
				else
				{
					var width = Math.Abs(x - xold)*0.5;
					values.Add(new CurveTo(new Point(xold+width, yold),
						new Point(x-width, y), new Point(x, y)));
					xold = x;
					yold = y;
				}
				canvas.DrawEllipse(new Rect(x - 3*screenFactor, y - 3*screenFactor, 6*screenFactor, 6*screenFactor), 
				                   null, brush);
			}
			canvas.DrawPath(values, pen);
			if(disp.percent < 1)
			{
				this.isAnimationRunning = true;
			}
		}

		/// <summary>
		/// Draws the plot frame inside the margins and, when a shared zero exists, a horizontal
		/// line at zeroPosition measured from the bottom of the plot area.
		/// </summary>
		void DrawBox(ICanvas canvas, Rect rect)
		{
			var lines = new List<PathOp>();
			lines.Add(new MoveTo(leftMargin, rect.Height - bottomTimeZone));
			lines.Add(new LineTo(rect.Width - rightMargin, rect.Height - bottomTimeZone));
			lines.Add(new MoveTo(leftMargin, 0));
			lines.Add(new LineTo(leftMargin, rect.Height - bottomTimeZone));
			lines.Add(new MoveTo(rect.Width - rightMargin, 0));
			lines.Add(new LineTo(rect.Width - rightMargin, rect.Height - bottomTimeZone));
			if (zeroPosition != 0)
			{
				lines.Add(new MoveTo(leftMargin, topZone + (rect.Height - bottomTimeZone - topZone)  * (1 - zeroPosition)));
				lines.Add(new LineTo(rect.Width - rightMargin, topZone + (rect.Height - bottomTimeZone - topZone) * (1 - zeroPosition)));
			}
			canvas.DrawPath(lines, thinGridPen);
		}

		/// <summary>
		/// Inverse of GetPositionDate: x is the hours since start times hourThickness, shifted by
		/// the left margin.
		/// </summary>
		double GetDatePosition(DateTime inDate, Rect rect)
		{
			var inter = (inDate - start).TotalHours;
			return inter * hourThickness + leftMargin;
		}

		DateTime GetPositionDate(double x, Rect rect)
		{
			var inter = (x - leftMargin) / hourThickness;
			return start.AddHours(inter);
		}

		void DrawTimeScale(ICanvas canvas, Rect rect)
		{
			var inter = (end - start).TotalHours;
			// Grid spacing in hours is the number of hours fitting in hourSpacing, rounded up to
			// the next preset. With hourSpacing 80 and hourThickness 15, 5.33 truncates to 5 and
			// becomes 6. Above the largest preset, FirstOrDefault gives 0 and the raw count is
			// kept.
			hourThickness = (rect.Width - leftMargin - rightMargin) / inter;
			timeSpacing = (Int32)Math.Max(1, hourSpacing / hourThickness);
			var standardSpacing = timeSpacingVals.Where(t => timeSpacing <= t).FirstOrDefault();
			timeSpacing = Math.Max(timeSpacing, standardSpacing);
			var asked = timeSpacing * 2;
			var hourFloat = (start - start.Date).TotalHours;
			// Finds the x of the last grid hour at or before start, aligned to a multiple of
			// timeSpacing within the day. For a 07:30 start with 6-hour spacing, it goes back 0.5
			// + 1 hours to 06:00.
			var startHour = -(hourFloat - Math.Floor(hourFloat)) * hourThickness - hourThickness * (start.Hour % timeSpacing) + leftMargin;
			var currentHour = start.Date.AddHours(start.Hour - start.Hour % timeSpacing);
			var lines = new List<PathOp>();
			var lastDate = DateTime.MinValue;
			var lastLabel = DateTime.MinValue;
			for (var xx = startHour; xx < rect.Width - rightMargin; xx += hourThickness * timeSpacing)
			{
				if (xx >= leftMargin)
				{
					lines.Add(new MoveTo(xx, 0));
					lines.Add(new LineTo(xx, rect.Height - bottomTimeZone));
					// Label colour alternates with the day-of-year parity so neighbouring days are
					// told apart.
					var myPen = currentHour.DayOfYear % 2 == 0 ? darkText : lightText;
					var pos = 17;
					if (timeSpacing < 24)
					{
						FastTextDraw.TextOnPoint(canvas, xx, rect.Height - bottomTimeZone + pos * screenFactor, currentHour.Hour.ToString(), font, myPen);
						pos += 17;
					}
					// A date label is placed at midnight of each new day, but only if the last one
					// is more than two grid steps earlier, and only when midnight falls inside the
					// plot; the year is stripped in either slash or dash form.
					if (lastDate != currentHour.Date && (lastLabel.AddHours(asked) < currentHour.Date))
					{
						lastDate = currentHour.Date;
						lastLabel = currentHour.Date;
						var pos2 = GetDatePosition(lastDate, rect);
						if (pos2 >= leftMargin && pos2 < rect.Width - rightMargin)
						{
							var str = lastDate.ToShortDateString();
							var year = lastDate.Year.ToString();
							str = str.Replace("/" + year, "").Replace(year + "/", "").Replace("-" + year, "").Replace(year + "-", "");
							FastTextDraw.TextOnPoint(canvas, pos2, rect.Height - bottomTimeZone + pos * screenFactor, str, font, myPen);
						}
					}
				}
				currentHour = currentHour.AddHours(timeSpacing);
			}
			canvas.DrawPath(lines, this.ultraThinGridPen);
			// The selected step gets a vertical line and, after a 90-degree rotation, a label
			// running down beside it, 10 units right of the line.
			if (selected >= start && selected <= end)
			{
				lines.Clear();
				var posx = GetDatePosition(selected, rect);
				lines.Add(new MoveTo(posx, topZone));
				lines.Add(new LineTo(posx, rect.Height - bottomTimeZone));
				canvas.DrawPath(lines, todayPen);
				canvas.SaveState();
				canvas.Rotate(90);
				var txt = ConversionUnits.GetDateTimeString(selected);
				canvas.DrawText(txt, new Rect(topZone + 10, -posx - 10, 100, 100),
					new Font("ArialMT", labelFont), NGraphics.TextAlignment.Left, todayPen, new SolidBrush(todayPen.Color));
				canvas.RestoreState();
			}
		}

		#endregion

		/// <summary>
		/// Minimum gap in scaled units between time grid lines and between value-scale labels.
		/// </summary>
		double hourSpacing = 40;
		double bottomTimeZone = 40;
		double topZone = 50;
		/// <summary>
		/// Allowed hour spacings for time grid lines; the first one not below the computed minimum
		/// is used.
		/// </summary>
		List<int> timeSpacingVals = new List<int> { 1, 2, 3, 4, 6, 8, 12, 24, 48, 72, 96 };
		int timeSpacing = 1;
		double screenFactor = 1;
		#endregion

		/// <summary>
		/// Candidate label steps for value scales; the smallest one not below the needed step is
		/// used.
		/// </summary>
		List<Double> stepwidths = new List<Double>{ 0.1, 0.2, 0.5, 1, 1.5, 2, 5, 10, 15, 20, 25, 30, 50, 100, 200, 500,
			1000, 2000, 5000, 10000, 20000, 50000, 100000};
	}
}
