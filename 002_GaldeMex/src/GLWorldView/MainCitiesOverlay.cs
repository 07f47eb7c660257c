using System;
using NGraphics;

namespace GLWorldView
{
    public partial class MainCitiesOverlay : LabelOverlay
    {
        bool isCapitalOnly = false;
        Pen pen = new Pen(Colors.DarkRed, 1);
        Brush brush = new SolidBrush(Colors.DarkRed);
        void AddCity(string name, double lat, double lng, bool isCapital)
        {
            if (!isCapitalOnly || isCapital)
            {
                Labels.Add(new Tuple<string, float, float, int>(name, (float)lat, (float)lng, 1));
            }
        }
        public void RemoveCity()
        {

        }

        protected override void DrawSymbol(int id, ICanvas canvas, NGraphics.Rect area)
        {
            canvas.DrawEllipse(area, pen, brush);
        }

        protected override double GetSymbolWidth(int id)
        {
            return 3.0;
        }
    }
}
