/*
 * Draws a scrollable table with one row per placemark time of a SquidRoutingFile and one column
 * per entry of columnTypes, plus a fixed left strip of date and time labels and a top band of
 * column titles. Drag gestures move the columnInit and rowInit offsets within limits and call
 * Invalidate. Draw then paints the data columns first, widening columnWidths and raising
 * mainHeader so text fits, and paints the time strip and header lines over them. LaunchAnime
 * schedules one more redraw when the header height changed, so rows are laid out again below the
 * taller header. The static GetRBValue, GetRBName and GetRBUnit format a cell value, a label and a
 * unit for an InfoType without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NControl.Abstractions;
using NGraphics;
using SquidShared;
using Xamarin.Forms;
using Rect = NGraphics.Rect;
using Color = NGraphics.Color;
using XTouch;

namespace GaldeMex
{
    public class RoadBookView : NControlView
    {
        /// <summary>
        /// Horizontal scroll offset in unscaled units; HandleDrag keeps it between minus the total
        /// column width and 0.
        /// </summary>
        double columnInit;
        /// <summary>
        /// Vertical scroll offset in unscaled units; HandleDrag keeps it at or below 0, so rows
        /// only move up from their start position.
        /// </summary>
        double rowInit;
        /// <summary>
        /// Running left edge of the next column during DrawData; each DrawColumn call advances it
        /// by that column's width.
        /// </summary>
        double columnStart;
        /// <summary>
        /// Height of the title band in unscaled units; DrawColumn only ever raises it, to the
        /// bottom of the lowest title line.
        /// </summary>
        double mainHeader;
        /// <summary>
        /// Value of mainHeader at the end of the previous DrawData pass, used to tell whether the
        /// header grew during this pass.
        /// </summary>
        double previousMainHeader;

        private double bottomTimeZone = 40;
        private double hourSpacing = 40;
        /// <summary>
        /// True while a delayed redraw from LaunchAnime is pending, so at most one is queued at a
        /// time.
        /// </summary>
        bool isExpected;
        private double topZone = 50;
        /// <summary>
        /// Column order on screen, left to right; columnWidths is indexed in parallel with this
        /// array.
        /// </summary>
        private InfoType[] columnTypes = new InfoType[]{InfoType.WP,
            InfoType.Lat,
            InfoType.Lng,
            InfoType.TTG,
            InfoType.Dist,
            InfoType.DistEnd,
            InfoType.COG,
            InfoType.SOG,
            InfoType.TWS, InfoType.AWS,
            InfoType.TWD, InfoType.TWA, InfoType.AWA};
        /// <summary>
        /// Placemark dates in ascending order, one row each; duplicate dates are kept and give
        /// separate rows.
        /// </summary>
        private List<DateTime> allTimes;
        /// <summary>
        /// Column widths in unscaled units, starting at 0 and widened by DrawColumn to fit the
        /// measured text; they never shrink.
        /// </summary>
        private double[] columnWidths;
        /// <summary>
        /// Multiplier from unscaled layout units to canvas pixels; positions are computed unscaled
        /// and multiplied just before drawing.
        /// </summary>
        private double screenFactor = 1;
        private double font;
        private double labelFont;
        private double rowHeight = 40;
        /// <summary>
        /// Reset on every DrawTimeHeaders call, so DrawData, which runs first, uses the value left
        /// by the previous frame.
        /// </summary>
        private double headerWidth = 120;
        private DateTime selected;
        /// <summary>
        /// Starts true so the first Draw queues a follow-up redraw once mainHeader has been
        /// measured.
        /// </summary>
        private bool isAnimationRunning = true;
        private Pen todayPen;
        SquidRoutingFile file;

        public RoadBookView(SquidRoutingFile inFile)
        {
            FastTextDraw.Reset();
            columnWidths = new double[columnTypes.Count()];
            file = inFile;
            allTimes = inFile.marks.Select(t => t.date).OrderBy(t => t).ToList();
            // A file without an effective date (MinValue) highlights the current UTC time instead,
            // which usually matches no row.
            selected = inFile.effectiveDate > DateTime.MinValue ? inFile.effectiveDate : DateTime.UtcNow;
            rowHeight = Device.Idiom == TargetIdiom.Phone ? 32 : 40;
            // Scrolls so the selected row is the first below the header, e.g. index 3 with
            // rowHeight 40 gives rowInit -120; only an exact date match moves it.
            if (allTimes.Contains(selected))
                rowInit = -allTimes.IndexOf(selected) * rowHeight;

            screenFactor = GaldeMex.Droid.DeviceInfo.Density;
            font = 14 * screenFactor;
            labelFont = 12 * screenFactor;
            // These zone sizes are the only fields here turned into pixels up front; most other
            // sizes stay unscaled until drawing.
            bottomTimeZone *= screenFactor;
            hourSpacing *= screenFactor;
            topZone *= screenFactor;
            todayPen = new Pen(new Color("#357AB7").WithAlpha(0.8), 2 * screenFactor);

            // A full-size XTouchView becomes the content so every tap, drag and pinch on the
            // control reaches HandleTouch.
            var gesture = new XTouchView(new List<XTouchType>
                                    {XTouchType.Tap,
                                        XTouchType.Drag,
                                        XTouchType.Pinch},
                                    HandleTouch);
            gesture.HorizontalOptions = LayoutOptions.FillAndExpand;
            gesture.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = gesture;
            // A resize changes rect.Height, which decides which rows are visible, so the view is
            // redrawn.
            SizeChanged += delegate
            {
                Invalidate();
            };
        }

        /// <summary>
        /// Sends taps and drags to their handlers; any other touch type, pinch included, is
        /// ignored.
        /// </summary>
        public void HandleTouch(XTouchEvent inTouch)
        {
            switch (inTouch.touchType)
            {
                case XTouchType.Tap:
                    HandleTap((XTouchTapEvent) inTouch);
                    return;
                case XTouchType.Drag:
                    HandleDrag((XTouchDragEvent) inTouch);
                    return;
            }
        }

        /// <summary>
        /// Start point and scroll offsets captured when a drag begins, so each drag event is
        /// applied relative to the start rather than added up.
        /// </summary>
        private float refX;
        private float refY;
        private double refColumnInit;
        private double refRowInit;
        /// <summary>
        /// Each drag event carries its start point (X, Y) and current point (XEnd, YEnd). A start
        /// point that differs from the stored one marks a new gesture, so the offsets at that
        /// moment are saved. The new offset is the saved offset plus the displacement: with
        /// refRowInit -40, Y 100 and YEnd 60, rowInit becomes -80. The result is then clamped and
        /// the view redrawn.
        /// </summary>
        private void HandleDrag(XTouchDragEvent inDrag)
        {
            if (inDrag.X != refX || inDrag.Y != refY)
            {
                refX = inDrag.X;
                refY = inDrag.Y;
                refColumnInit = columnInit;
                refRowInit = rowInit;
            }
            columnInit = refColumnInit + inDrag.XEnd - inDrag.X;
            rowInit = refRowInit + inDrag.YEnd - inDrag.Y;

            var totalHeight = allTimes.Count * rowHeight;
            var totalWidth = columnWidths.Sum();
            // Lets scrolling go until only the last row is left at the top: with 10 rows of 40 the
            // lower bound is -360.
            if (rowInit < -totalHeight + rowHeight)
                rowInit = -totalHeight + rowHeight;

            if (columnInit < -totalWidth)
                columnInit = -totalWidth;
            if (columnInit > 0)
                columnInit = 0;

            // Checked after the lower bound, so with no rows, where the lower bound is +rowHeight,
            // rowInit still ends at 0.
            if (rowInit > 0)
                rowInit = 0;
            Invalidate();
        }

        private void HandleTap(XTouchTapEvent inTouch)
        {
        }

        /// <summary>
        /// The order matters: columns are drawn first, and the time strip is painted over them so
        /// columns scrolled left disappear under the labels. LaunchAnime comes last so it sees the
        /// flag DrawData may have set.
        /// </summary>
        public override void Draw(ICanvas canvas, Rect rect)
        {
            DrawData(canvas, rect);
            DrawTimeHeaders(canvas, rect);
            canvas.DrawLine(0, 0, rect.Width, 0, Colors.Black, 2);
            LaunchAnime();
        }

        private void DrawData(ICanvas canvas, Rect rect)
        {
            // Columns are laid out from the horizontal scroll offset; headerWidth is added later
            // inside DrawColumn.
            columnStart = columnInit;
            for (int i = 0; i < columnTypes.Count(); i++)
                DrawColumn(i, canvas, rect);
            // When a column's titles pushed the header lower, the rows of the columns already
            // drawn used the old height, so another redraw is requested.
            if (previousMainHeader != mainHeader)
            {
                previousMainHeader = mainHeader;
                isAnimationRunning = true;
            }
        }

        /// <summary>
        /// Builds the display string of one table cell or summary item. Per-row values use the
        /// first placemark whose date equals date exactly, while file-wide items use the first and
        /// last marks. Any exception, including a date with no placemark or a missing "10v" or
        /// "10u" entry, yields "" instead of an error.
        /// </summary>
        public static string GetRBValue(SquidRoutingFile inFile, DateTime date, InfoType inType, bool isTable)
        {
            string unit = "";
            Placemark p = inFile.marks.Where(t => t.date == date).FirstOrDefault();
            try
            {
                switch (inType)
                {
                    case InfoType.Polar:
                        return inFile.Polar + " " + string.Format(Translate.PolarLimited, (inFile.PolarFactor * 100).ToString("0"));
                    case InfoType.Models:
                        return inFile.Models;
                    case InfoType.Departure:
                        // File-wide items read the first and last placemark, so they only make
                        // sense when marks is in time order.
                        return ConversionUnits.GetShortDateTimeString(inFile.marks.First().date);
                    case InfoType.ETA:
                        return ConversionUnits.GetShortDateTimeString(inFile.marks.Last().date);
                    case InfoType.Duration:
                        // Shown as zero-padded days, hours and minutes, e.g. 1 day 2 h 5 min gives
                        // "01d 02h 05m".
                        TimeSpan ts = inFile.marks.Last().date - inFile.marks.First().date;
                        return ts.Days.ToString("00") + "d " + ts.Hours.ToString("00") +
                            "h " + ts.Minutes.ToString("00") + "m";
                    case InfoType.DistTot:
                        return UserPreferencesConvertedValues.ConvertToPreferred("m", inFile.marks.Last().totalDist, out unit)
                            .ToString("0.0");
                    case InfoType.FileName:
                        return inFile.Name;
                    case InfoType.WP:
                        return p.name;
                    case InfoType.Lat:
                        // Takes the part of the formatted coordinate before the first '-' as
                        // latitude; the Lng case takes the part after the last '-'.
                        return UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(p.lat, p.lng)
                            .Split('-')[0].Trim();
                    case InfoType.Lng:
                        return UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(p.lat, p.lng)
                            .Split('-').Last().Trim();
                    case InfoType.TTG:
                        // Time from this row to the final mark as dd:hh:mm, e.g. 26 h 5 min gives
                        // "01:02:05".
                        TimeSpan tts = inFile.marks.Last().date - date;
                        return tts.Days.ToString("00") + ":" + tts.Hours.ToString("00") + ":" + tts.Minutes.ToString("00");
                    case InfoType.Dist:
                        return UserPreferencesConvertedValues.ConvertToPreferred("m", p.totalDist, out unit)
                            .ToString("0.0");
                    case InfoType.DistEnd:
                        // Distance still to go: the final mark's cumulative distance minus this
                        // mark's.
                        return UserPreferencesConvertedValues.ConvertToPreferred("m", inFile.marks.Last().totalDist - p.totalDist, out unit)
                            .ToString("0.0");
                    case InfoType.COG:
                        return p.cog.ToString("0");
                    case InfoType.SOG:
                        // Speed is distance over time since the previous mark; a zero interval
                        // gives an empty cell rather than a division.
                        if (p.deltaTime == 0)
                            return "";
                        return UserPreferencesConvertedValues.ConvertToPreferred("m/s", p.deltaTotalDist / p.deltaTime, out unit)
                            .ToString("0.0");
                    case InfoType.TWS:
                        var speed = DorroZaGrib.GetSpeed(p.Vars["10v"], p.Vars["10u"]);
                        return UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", speed, out unit)
                            .ToString("0.0");
                    case InfoType.TWD:
                        var direction = DorroZaGrib.GetDirection(p.Vars["10v"], p.Vars["10u"]);
                        return direction.ToString("0");
                    case InfoType.TWA:
                        // Side-relative angle of the wind direction to the course, formatted by
                        // DirectionToBoatAngle.
                        return DirectionToBoatAngle(DorroZaGrib.GetDirection(p.Vars["10v"], p.Vars["10u"]), p.cog);
                    case InfoType.AWA:
                        // Combines the wind vector with the boat's speed and course through
                        // Apparent, then expresses the result relative to the course.
                        return DirectionToBoatAngle(
                            Apparent(
                                DorroZaGrib.GetSpeed(p.Vars["10v"], p.Vars["10u"]),
                                DorroZaGrib.GetDirection(p.Vars["10v"], p.Vars["10u"]),
                                p.deltaTotalDist / p.deltaTime, p.cog, "D"), p.cog);
                    case InfoType.AWD:
                        return
                            Apparent(
                                DorroZaGrib.GetSpeed(p.Vars["10v"], p.Vars["10u"]),
                                DorroZaGrib.GetDirection(p.Vars["10v"], p.Vars["10u"]),
                                p.deltaTotalDist / p.deltaTime, p.cog, "D")
                            .ToString("0");
                    case InfoType.AWS:
                        var awSpeed = Apparent(
                            DorroZaGrib.GetSpeed(p.Vars["10v"], p.Vars["10u"]),
                                DorroZaGrib.GetDirection(p.Vars["10v"], p.Vars["10u"]),
                                p.deltaTotalDist / p.deltaTime, p.cog, "S");
                        return UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", awSpeed, out unit)
                            .ToString("0.0");
                }
                return "";
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Turns the difference between two headings into a side letter and an angle of 0 to 180.
        /// One +360 brings the difference into 0 to 360 when both inputs are in that range. Wind 30
        /// with course 300 gives -270, then 90, so "S90". Wind 300 with course 30 gives 270, so
        /// "P90".
        /// </summary>
        private static string DirectionToBoatAngle(double windDirection, double boatDirection)
        {
            double angle = windDirection - boatDirection;
            if (angle < 0)
                angle += 360;
            if (angle > 180)
                return "P" + (360 - angle).ToString("0");
            else
                return "S" + angle.ToString("0");
        }
        /// <summary>
        /// Adds two polar vectors, each a speed and a direction in degrees, by converting both to
        /// cos/sin components. "S" returns the length of the sum and "D" returns its angle in
        /// degrees, from 0 up to but not including 360. Any other typeVal throws. Example: 10 at 0°
        /// plus 10 at 90° sums to (10, 10), giving length 14.14 and angle 45.
        /// </summary>
        private static double Apparent(double windSpeed, double windDir, double boatSpeed, double boatDir, string typeVal)
        {
            double twa = 0;
            double vtw = 0;

            // convertion en rad
            double vDir = EditablePathOverlay.deg2rad(windDir);
            double bDir = EditablePathOverlay.deg2rad(boatDir);

            // calcul des composantes u et v
            double wu = windSpeed * Math.Cos(vDir);
            double wv = windSpeed * Math.Sin(vDir);
            double bu = boatSpeed * Math.Cos(bDir);
            double bv = boatSpeed * Math.Sin(bDir);

            // calcul de Vtw et Twa
            double twu = wu + bu;
            double twv = wv + bv;
            vtw = Math.Sqrt(twu * twu + twv * twv);
            // A zero-length sum has no direction, so the angle stays 0.
            if (vtw != 0)
            {
                // Acos only yields 0 to 180, so a negative second component is mirrored to 360
                // minus that angle to reach the lower half-turn.
                twa = EditablePathOverlay.rad2deg(Math.Acos(twu / vtw));
                if (twv < 0)
                {
                    twa = 360 - EditablePathOverlay.rad2deg(Math.Acos(twu / vtw));
                }
                if (twa < 0)
                {
                    twa = twa + 360;
                }
                twa = twa % 360;
                if (double.IsNaN(vtw)){ throw new Exception("No speed given"); }
                if (double.IsNaN(twa)){ throw new Exception("No speed given"); }
            }
            switch (typeVal)
            {
                case "S":
                    return vtw;
                case "D":
                    return twa;
                default:
                    throw new Exception("Wrong typeVal: S=Speed, D=direction");
            }
        }

        /// <summary>
        /// Instance shortcut to GetRBValue for this view's file.
        /// </summary>
        private string GetText(DateTime date, InfoType inType, bool isTable)
        {
            return GetRBValue(this.file, date, inType, isTable);
        }

        /// <summary>
        /// Column or summary label for an InfoType; isToolbox picks shorter labels for Duration and
        /// DistTot, and unknown types show "?".
        /// </summary>
        public static string GetRBName(InfoType inType, bool isToolbox)
        {
            switch (inType)
            {
                case InfoType.Polar:
                    return Translate.Polar;
                case InfoType.Models:
                    return Translate.Models;
                case InfoType.Departure:
                    return Translate.Departure;
                case InfoType.FileName:
                    return Translate.Path;
                case InfoType.ETA:
                    return "ETA";
                case InfoType.Duration:
                    if (isToolbox)
                        return "Dur.";
                    return "Total Dur.";
                case InfoType.DistTot:
                    if (isToolbox)
                        return "Total";
                    return "Total Dist.";
                case InfoType.WP:
                    return "WP";
                case InfoType.Lat:
                    return "Lat";
                case InfoType.Lng:
                    return "Lng";
                case InfoType.TTG:
                    return "TTG";
                case InfoType.Dist:
                    return "Dist.";
                case InfoType.DistEnd:
                    return "Dist.End";
                case InfoType.COG:
                    return "COG";
                case InfoType.SOG:
                    return "SOG";
                case InfoType.TWS:
                    return "TWS";
                case InfoType.TWD:
                    return "TWD";
                case InfoType.TWA:
                    return "TWA";
                case InfoType.AWA:
                    return "AWA";
                case InfoType.AWD:
                    return "AWD";
                case InfoType.AWS:
                    return "AWS";
                default:
                    return "?";
            }
        }

        /// <summary>
        /// Unit label for an InfoType. Converted quantities convert a dummy value of 1 only to read
        /// back the user's preferred unit string. isShort blanks the units of Lat, Lng, TTG and
        /// Duration, and types with no case return "".
        /// </summary>
        public static string GetRBUnit(InfoType inType, bool isShort = false)
        {
            string outUnit = "";
            switch (inType)
            {
                case InfoType.DistTot:
                    UserPreferencesConvertedValues.ConvertToPreferred("m", 1, out outUnit);
                    return outUnit;
                case InfoType.Lat:
                    if (isShort)
                        return "";
                    return "°";
                case InfoType.Lng:
                    if (isShort)
                        return "";
                    return "°";
                case InfoType.TTG:
                    if (isShort)
                        return "";
                    return "d:h:m";
                case InfoType.Duration:
                    if (isShort)
                        return "";
                    return "d:h:m";
                case InfoType.Dist:
                case InfoType.DistEnd:
                    UserPreferencesConvertedValues.ConvertToPreferred("m", 1, out outUnit);
                    return outUnit;
                case InfoType.COG:
                    return "°";
                case InfoType.SOG:
                    UserPreferencesConvertedValues.ConvertToPreferred("m/s", 1, out outUnit);
                    return outUnit;
                case InfoType.TWS:
                    UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", 1, out outUnit);
                    return outUnit;
                case InfoType.TWD:
                    return "°";
                case InfoType.TWA:
                    return "°";
                case InfoType.AWA:
                    return "°";
                case InfoType.AWD:
                    return "°";
                case InfoType.AWS:
                    UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", 1, out outUnit);
                    return outUnit;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds a column title: a unit U gives "(U) Dist.", a degree unit gives "COG °", and no
        /// unit gives just the name.
        /// </summary>
        private string GetTitle(InfoType inType)
        {
            string unit = GetRBUnit(inType);
            string name = GetRBName(inType, false);
            if (unit != "" && unit != "°")
                name = "(" + unit + ") " + name;
            if (unit == "°")
                name += " °";
            return name;
        }

        /// <summary>
        /// Draws one column at columnStart: the visible cells with the selected row highlighted,
        /// then the header background, the wrapped title and the right separator. Along the way it
        /// widens columnWidths[idx] to fit the longest cell and each title line, and raises
        /// mainHeader if the title ends below it. It must run in index order because each call
        /// advances columnStart for the next.
        /// </summary>
        private void DrawColumn(int idx, ICanvas canvas, Rect rect)
        {

            double width = columnWidths[idx];

            // Top of the first row in unscaled units, below the header band and moved by the
            // vertical scroll.
            double row = rowInit + mainHeader;
            int maxLength = 0;
            string textMax = "";
            foreach (var item in allTimes)
            {
                // Draws rows from one row above the header bottom down to the canvas bottom, so a
                // row half under the header is still drawn and is then covered by the header
                // background.
                if (row * screenFactor >= (mainHeader - rowHeight) * screenFactor && row * screenFactor < rect.Height)
                {
                    if (item == selected)
                    {
                        canvas.DrawRectangle(new Rect(
                            (headerWidth + columnStart) * screenFactor,
                                         row * screenFactor,
                                         width * screenFactor,
                                         rowHeight * screenFactor),
                                         null, Brushes.LightGray);
                    }
                    string txt = GetText(item, columnTypes[idx], true);
                    FastTextDraw.TextOnPoint(
                        canvas,
                        (headerWidth + columnStart + width / 2) * screenFactor,
                        (row + rowHeight / 2 + 5) * screenFactor, txt, font, Pens.Black);
                    // The longest string is picked by character count, not measured width, before
                    // it is measured below.
                    if (txt.Length > maxLength)
                    {
                        maxLength = txt.Length;
                        textMax = txt;
                    }
                }
                row += rowHeight;
            }
            // Measured pixel width turned back into unscaled units plus 20 of padding; a column
            // only ever grows.
            double w = (FastTextDraw.GetSize(canvas, textMax, labelFont).Width / screenFactor) + 20;
            if (w > width)
            {
                columnWidths[idx] = w;
                width = w;
            }
            // White fill over this column's header band hides cell text that has scrolled up
            // beneath it.
            canvas.DrawRectangle(new Rect(
                                         (headerWidth + columnStart + 2) * screenFactor,
                                         0,
                                         (headerWidth + columnStart + width - 2) * screenFactor,
                                         (mainHeader) * screenFactor),
                                 null, Brushes.White);
            // Greedy word wrap: neighbouring words merge while the joined length is at most the
            // longest word plus 2, and i-- retries the same slot with the next word. For "(d:h:m)
            // TTG", 7+1+3 = 11 exceeds 9, so it stays on two lines; "COG °" gives 3+1+1 = 5,
            // within 5, so it joins.
            List<string> wordSplit = GetTitle(columnTypes[idx]).Split(' ').ToList();
            int max = wordSplit.Select(t => t.Length).Max();
            for (int i = 0; i < wordSplit.Count - 1; i++)
            {
                if (wordSplit[i].Length + 1 + wordSplit[i + 1].Length <= (max + 2))
                {
                    wordSplit[i] = wordSplit[i] + " " + wordSplit[i + 1];
                    wordSplit.RemoveAt(i + 1);
                    i--;
                }
            }

            // Lines are 20 apart and bottom-aligned to mainHeader, starting no higher than 10.
            // With mainHeader 0 and two lines, titleY starts at 10 and ends at 50, so mainHeader
            // becomes 50; the next pass starts at max(10, 10) and also ends at 50, so the height
            // settles.
            double titleY = Math.Max(10, (mainHeader) - (wordSplit.Count) * 20);
            foreach (var item in wordSplit)
            {
                // Each title line also sets a minimum width, with 10 of padding.
                double w2 = (FastTextDraw.GetSize(canvas, item, labelFont).Width / screenFactor) + 10;
                if (w2 > width)
                {
                    columnWidths[idx] = w2;
                    width = w2;
                }
                FastTextDraw.TextOnPoint(
                    canvas,
                    (headerWidth + columnStart + width / 2) * screenFactor,
                    (titleY + 10) * screenFactor, item, labelFont, todayPen);
                titleY += 20;
            }
            canvas.DrawLine((headerWidth + columnStart + width) * screenFactor, 0,
                        (headerWidth + columnStart + width) * screenFactor, rect.Height,
                        Colors.Black.WithAlpha(0.5), 1 * screenFactor);
            // Moves the left edge for the next column; columns are packed with no gaps.
            columnStart += width;
            if (titleY > mainHeader)
                mainHeader = titleY;
        }

        /// <summary>
        /// Paints the fixed left strip over any scrolled columns, the lines that frame it and the
        /// header band, then one label per visible row. The first visible row of each calendar day
        /// gets the day name above the time and a coloured separator, and later rows of the same
        /// day get only the time.
        /// </summary>
        private void DrawTimeHeaders(ICanvas canvas, Rect rect)
        {
            DateTime lastTime = DateTime.MinValue;
            canvas.DrawRectangle(new Rect(0,
                                 0, (headerWidth) * screenFactor, rect.Height),
                                 null, Brushes.White);
            canvas.DrawLine((headerWidth) * screenFactor, 0,
                        (headerWidth) * screenFactor, rect.Height,
                        Colors.Black.WithAlpha(0.5), 1 * screenFactor);
            canvas.DrawLine(0, (mainHeader) * screenFactor,
                        rect.Width, (mainHeader) * screenFactor,
                        Colors.Black, 2 * screenFactor);
            // Sizes are reset from the device idiom on every draw, overriding the constructor's
            // rowHeight.
            double left = Device.Idiom == TargetIdiom.Phone ? 15 : 20;
            rowHeight = Device.Idiom == TargetIdiom.Phone ? 32 : 40;
            headerWidth = Device.Idiom == TargetIdiom.Phone ? 90 : 120;
            double row = rowInit + mainHeader;

            foreach (var item in allTimes)
            {


                DateTime dt = item.ConvertUTCDateToView();
                // Stricter than DrawColumn: only rows starting at or below the header bottom get a
                // label, so none overlap the title band.
                if (row * screenFactor >= mainHeader * screenFactor && row * screenFactor < rect.Height)
                {
                    // lastTime only changes for visible rows, so the topmost visible row always
                    // shows its date even when its day began above the screen.
                    if (dt.Date != lastTime.Date)
                    {
                        lastTime = dt;
                        FastTextDraw.TextNextToPoint(canvas, left * screenFactor, (row + rowHeight / 4) * screenFactor, dt.ToString("ddd d MMM"), labelFont, todayPen, false);
                        FastTextDraw.TextNextToPoint(canvas, left * screenFactor, (row + rowHeight * 3 / 4) * screenFactor, dt.ToString("HH:mm"), font, Pens.Black, false);
                        canvas.DrawLine(0, row * screenFactor, rect.Width, row * screenFactor, todayPen.Color, 1 * screenFactor);
                    }
                    else
                    {
                        canvas.DrawLine(0, row * screenFactor, rect.Width, row * screenFactor,
                        Colors.Black.WithAlpha(0.5), 1 * screenFactor);
                        FastTextDraw.TextNextToPoint(canvas, left * screenFactor, (row + rowHeight / 2) * screenFactor, dt.ToString("HH:mm"), font, Pens.Black, false);
                    }
                }
                row += rowHeight;
            }
        }

        /// <summary>
        /// When DrawData flagged a header change and no redraw is pending, waits 20 ms and then, on
        /// the synchronization context of the Draw call, clears both flags and invalidates. That
        /// next Draw only queues another redraw if mainHeader grows again, so redraws stop once the
        /// header height is stable.
        /// </summary>
        private void LaunchAnime()
        {
            if (isAnimationRunning && !isExpected)
            {
                isExpected = true;
                Task.Delay(20)
                  .ContinueWith(t =>
                  {
                      // Force to update UI after a delay
                      isAnimationRunning = false;
                      isExpected = false;
                      Invalidate();
                  },
                  TaskScheduler.FromCurrentSynchronizationContext());

            }
        }
    }
}
