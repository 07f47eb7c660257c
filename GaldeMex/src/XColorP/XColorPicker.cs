/*
 * Colour picker view with three regions: a swatch of the current colour on the left, a 32×32
 * hue/saturation grid on the right, and a strip of gray levels along the bottom. A touch that ends
 * in the grid picks a colour and stores it through SetColor. A touch in the strip changes
 * fixedLuminosity, the brightness of every grid cell, and redraws. The current colour is kept both
 * as a Color and as a "#RRGGBB" string.
 */
using NControl.Abstractions;
using NGraphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XColorP
{
    public class XColorPicker : NControlView
    {
        private const double resolution = 32;

        /// <summary>
        /// Brightness of the grid cells; 0 until a strip tap or SetColor(String) sets it.
        /// </summary>
        private double fixedLuminosity;

        private String currentColor;
        private Color currentColorValue;

        private double sampleWidth = 100;
        private double brightnessWidth = 20;
        private double screenFactor = 1;
        public XColorPicker()
        {
            screenFactor = GaldeMex.Droid.DeviceInfo.Density;
            SetSize();
            this.SizeChanged += (object sender, EventArgs e) =>
            {
                SetSize();
            };
        }

        /// <summary>
        /// Width 300, height 200 and density 2 give sampleWidth min(200, 400) = 200 and
        /// brightnessWidth 40.
        /// </summary>
        private void SetSize()
        {
            
            sampleWidth = Math.Min(this.Width*screenFactor/3, this.Height*screenFactor);
            brightnessWidth = sampleWidth / 5;
            this.Invalidate();
        }

        public override bool TouchesBegan(IEnumerable<Point> points)
        {
            
            base.TouchesBegan(points);
            return true;
        }

        public override bool TouchesEnded(IEnumerable<Point> points)
        {
            base.TouchesEnded(points);
            // inX is the fraction across the grid and inY the fraction down the area above the
            // strip; inY ≥ 1 means the touch landed in the strip.
            double inX = (points.Last().X*screenFactor - sampleWidth) / (this.Width*screenFactor - sampleWidth);
            double inY = points.Last().Y*screenFactor / (this.Height*screenFactor - brightnessWidth);

            if (inY < 1)
            {
                Color c = GetColor(inX, inY);
                double sum = c.Red + c.Green + c.Blue;
                // Dim colours whose channel sum is below 1 are scaled so the sum becomes 1, e.g.
                // (0.2, 0.1, 0.1) becomes (0.5, 0.25, 0.25); black, with sum 0, stays unchanged.
                if (sum > 0 && sum < 1)
                {
                    c.Red *= (1 / sum);
                    c.Green *= (1 / sum);
                    c.Blue *= (1 / sum);
                }
                SetColor(c);
            }
            else
            {
                // Maps 0..1 across the strip to 0.5..1, the same range GetBrightnessColor draws.
                fixedLuminosity = (inX / 2) + 0.5;
                this.Invalidate();
            }
            return true;
        }
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Width))
            {
                SetSize();
            }
        }

        public override void Draw(ICanvas canvas, Rect rect)
        {
            canvas.DrawRectangle(new Rect(0, 0, sampleWidth, rect.Height), null, new SolidBrush(currentColorValue));
            // Each grid cell is 1/32 of the area right of the swatch and above the strip.
            double w = (rect.Width - sampleWidth) / resolution;
            double h = (rect.Height - brightnessWidth) / resolution;
            for (double i = 0; i < resolution; i++)
            {
                for (double j = 0; j < resolution; j++)
                {
                    Color c = GetColor(i / resolution, j / resolution);
                    canvas.DrawRectangle(new Rect(sampleWidth + i * w, j * h, w, h), new Pen(c, 1), new SolidBrush(c));
                }
            }

            for (double i = 0; i < resolution; i++)
            {
                Color c = GetBrightnessColor(i / resolution);
                canvas.DrawRectangle(new Rect(sampleWidth + i * w, rect.Height - brightnessWidth, w, brightnessWidth), new Pen(c, 1), new SolidBrush(c));
            }
        }

        private Color GetColor(double inX, double inY)
        {
            return Color.FromHSB(inX, inY, fixedLuminosity, 1.0);
        }

        private Color GetBrightnessColor(double inX)
        {
            return new Color((inX / 2) + 0.5, 1.0);
        }

        public void SetColor(Color inColor)
        {
            currentColor = "#" + inColor.R.ToString("X2") + inColor.G.ToString("X2") + inColor.B.ToString("X2");
            currentColorValue = inColor;
            this.Invalidate();
        }

        public void SetColor(String inHexValue)
        {
            currentColor = inHexValue;
            currentColorValue = new Color(currentColor);
            // The largest channel is the colour's HSB brightness, so the grid redraws at the
            // loaded colour's brightness.
            fixedLuminosity = Math.Max(currentColorValue.Red, Math.Max(currentColorValue.Green, currentColorValue.Blue));
            this.Invalidate();
        }

        public String GetColor()
        {
            // Null until one of the SetColor overloads runs.
            return currentColor;
        }
    }
}
