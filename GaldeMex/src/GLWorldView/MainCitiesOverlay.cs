/*
 * Builds a fixed list of world cities as map labels, optionally keeping only capitals, and draws
 * every label's symbol as the same small dark red dot. The constructor sets the filter flag first,
 * then passes each city through AddCity, which appends to the inherited Labels collection only
 * when the filter lets it through. DrawSymbol and GetSymbolWidth both ignore the id, so every
 * label gets an identical symbol.
 */
using System;
using NGraphics;

namespace GLWorldView
{
    public partial class MainCitiesOverlay : LabelOverlay
    {
        /// <summary>
        /// AddCity reads this flag only during construction, so changing it afterwards does not add
        /// or remove labels that were already built.
        /// </summary>
        bool isCapitalOnly = false;
        /// <summary>
        /// The pen and brush are created once per overlay and shared by every symbol drawn.
        /// </summary>
        Pen pen = new Pen(Colors.DarkRed, 1);
        Brush brush = new SolidBrush(Colors.DarkRed);

        public MainCitiesOverlay(bool inIsCapitalOnly)
        {
            // This must be assigned before the AddCity calls below, because each call reads it;
            // otherwise the default false would admit every city.
            isCapitalOnly = inIsCapitalOnly;
            // Arguments are latitude then longitude in degrees, with south and west negative, then
            // the capital flag; with the filter on, a city such as New York (false) is skipped
            // while London (true) is kept.
            AddCity("London", 51.507, -0.128, true);
            AddCity("Paris", 48.857, 2.352, true);
            AddCity("New York", 40.713, -74.006, false);
            AddCity("Tokyo", 35.690, 139.692, true);
            AddCity("Beijing", 39.904, 116.407, true);
            AddCity("Moscow", 55.756, 37.617, true);
            AddCity("Washington", 38.907, -77.037, true);
            AddCity("Sydney", -33.869, 151.209, false);
            AddCity("Rio de Janeiro", -22.907, -43.173, false);
            AddCity("Cairo", 30.044, 31.236, true);
            AddCity("Mumbai", 19.076, 72.878, false);
            AddCity("Singapore", 1.352, 103.820, true);
            AddCity("Cape Town", -33.925, 18.424, false);
            AddCity("Buenos Aires", -34.604, -58.382, true);
            AddCity("Los Angeles", 34.052, -118.244, false);
            AddCity("Hong Kong", 22.319, 114.169, false);
            AddCity("Istanbul", 41.008, 28.978, false);
            AddCity("Madrid", 40.417, -3.704, true);
            AddCity("Rome", 41.903, 12.496, true);
            AddCity("Berlin", 52.520, 13.405, true);
            AddCity("Mexico City", 19.433, -99.133, true);
            AddCity("Lagos", 6.524, 3.379, false);
            AddCity("Jakarta", -6.208, 106.846, true);
            AddCity("New Delhi", 28.614, 77.209, true);
            AddCity("Bangkok", 13.756, 100.502, true);
            AddCity("Shanghai", 31.230, 121.474, false);
            AddCity("Seoul", 37.567, 126.978, true);
            AddCity("Lima", -12.046, -77.043, true);
            AddCity("Santiago", -33.449, -70.669, true);
            AddCity("Auckland", -36.848, 174.763, false);
            AddCity("Dubai", 25.205, 55.271, false);
            AddCity("San Francisco", 37.775, -122.419, false);
            AddCity("Lisbon", 38.722, -9.139, true);
            AddCity("Athens", 37.984, 23.728, true);
            AddCity("Tehran", 35.689, 51.389, true);
            AddCity("Riyadh", 24.713, 46.675, true);
            AddCity("Nairobi", -1.292, 36.822, true);
            AddCity("Dakar", 14.716, -17.467, true);
            AddCity("Havana", 23.113, -82.366, true);
            AddCity("Manila", 14.600, 120.984, true);
            AddCity("Karachi", 24.861, 67.010, false);
            AddCity("Ottawa", 45.421, -75.697, true);
            AddCity("Canberra", -35.281, 149.130, true);
            AddCity("Wellington", -41.287, 174.776, true);
            AddCity("Brasilia", -15.794, -47.882, true);
            AddCity("Bogota", 4.711, -74.072, true);
            AddCity("Caracas", 10.481, -66.904, true);
            AddCity("Kinshasa", -4.441, 15.266, true);
            AddCity("Luanda", -8.839, 13.289, true);
            AddCity("Algiers", 36.754, 3.059, true);
            AddCity("Reykjavik", 64.147, -21.943, true);
            AddCity("Oslo", 59.914, 10.752, true);
            AddCity("Stockholm", 59.329, 18.069, true);
            AddCity("Copenhagen", 55.676, 12.568, true);
            AddCity("Dublin", 53.350, -6.260, true);
            AddCity("Amsterdam", 52.368, 4.904, true);
            AddCity("Brussels", 50.850, 4.352, true);
            AddCity("Honolulu", 21.307, -157.858, false);
            AddCity("Anchorage", 61.218, -149.900, false);
            AddCity("Vancouver", 49.283, -123.121, false);
            AddCity("Perth", -31.951, 115.861, false);
        }

        /// <summary>
        /// When isCapitalOnly is false every city is added; when it is true, only cities passed
        /// with isCapital true are added.
        /// </summary>
        void AddCity(string name, double lat, double lng, bool isCapital)
        {
            if (!isCapitalOnly || isCapital)
            {
                // The tuple holds the name, latitude, longitude and a constant 1; casting to float
                // still keeps the three decimal places given above.
                Labels.Add(new Tuple<string, float, float, int>(name, (float)lat, (float)lng, 1));
            }
        }
        public void RemoveCity()
        {

        }

        protected override void DrawSymbol(int id, ICanvas canvas, NGraphics.Rect area)
        {
            // The ellipse fills whatever area is passed in, so the dot's size depends on that
            // area.
            canvas.DrawEllipse(area, pen, brush);
        }

        protected override double GetSymbolWidth(int id)
        {
            // Every label reports the same width, whatever its id.
            return 3.0;
        }
    }
}
