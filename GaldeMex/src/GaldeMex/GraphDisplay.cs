/*
 * Scale holds plot bounds, with NaN marking unset ones. GraphDisplay's constructor binds a
 * variable view and meteogram and writes bounds into the Scale it is given, so the caller sees the
 * changes. Percentages get 0–109 and degrees 0–360. Other units take bounds from the defined data
 * values, padded by an amount that depends on the gradient's range, and the code avoids pushing
 * the minimum below the converted zero unless the data or gradient reach it. Once set, the minimum
 * only decreases and the maximum only increases.
 */
using System;
using System.Linq;
using SquidShared;

namespace GaldeMex
{
    public class Scale
    {
        public string unit;
        public double min = double.NaN;
        public double max = double.NaN;
        public double zero = double.NaN;
        public double tickStart;
        public double tickEnd;

        public Scale()
        {
        }
    }

    public class GraphDisplay
    {
		public Scale scale;
		public Meteogram meteo ;
		public VisualStyle vstyle;
		public DateTime changeDate;
		public double percent;
		public VariableInfoView info;

		public GraphDisplay(VariableInfoView inInfo, Meteogram inMeteo, bool isVisible, Scale inScale)
		{
			FastTextDraw.Reset();
			
			this.info = inInfo;
			this.scale = inScale;
			if (isVisible)
				vstyle = VisualStyle.plot;
			else
				vstyle = VisualStyle.none;
			
			changeDate = DateTime.Now;
			meteo = inMeteo;
			if (info.vari.Unit == "%")
			{
				this.scale.min = 0;
				this.scale.max = 109;
				this.scale.zero = 0;
				OverlayHelper.LoadGradient(inInfo.vari);
			}
			else if (info.vari.Unit == "deg")
			{
				this.scale.min = 0;
				this.scale.max = 360;
			}
			else
			{
				// Get Min and Max
				double min = double.NaN;
				double max = double.NaN;

				// Only defined items count; if none are defined, min and max stay NaN.
				foreach (var aItem in meteo.MeteogramList)
				{
					if (aItem.IsDefined)
					{
						var val = aItem.Value;
						if (double.IsNaN(min) || min > val)
							min = val;
						if (double.IsNaN(max) || max < val)
							max = val;
					}
				}
				// A flat series gets a span: constant 5 gives max 5.01.
				if (!double.IsNaN(min) && !double.IsNaN(max))
					max = Math.Max(0.01 + min, max);

				// Adjust Ploting Scale
				OverlayHelper.LoadGradient(inInfo.vari);

				var gMin = inInfo.vari.GetGradient().Colors.Min(t => inInfo.vari.Converter(t.VAL));
				var gMax = inInfo.vari.Converter(inInfo.vari.Active.scaleMax);
				// Padding is a tenth of the larger of the data span and a tenth of the gradient
				// span: data 10–20 with gradient 0–50 gives delta 10, pMin 9, pMax 21.
				var delta = Math.Max(max - min, (gMax - gMin) / 10.0);
				var pMin = min - delta / 10.0;
				var pMax = max + delta / 10.0;

				if (double.IsNaN(this.scale.min))
					this.scale.min = min;
				
				if (this.scale.min > pMin)
				{
					// Padding is kept unless it would cross zero from above. With min 0.5, pMin
					// −0.5 and zero 0, neither test holds, so the bound stops at the data minimum.
					if (pMin > inInfo.vari.Converter(0) || min < inInfo.vari.Converter(0))
					{
						this.scale.min = pMin;
					}
					else
					{
						this.scale.min = Math.Min(min, this.scale.min);
					}
				}


				if (double.IsNaN(this.scale.max) || this.scale.max < pMax)
					this.scale.max = pMax;

				// A gradient reaching zero or below pulls the minimum down to zero.
				if (gMin <= inInfo.vari.Converter(0))
				{
					this.scale.min = Math.Min(this.scale.min, inInfo.vari.Converter(0));
				}

				this.scale.max = Math.Max(this.scale.max, gMax);

				var zero = inInfo.vari.Converter(0);
				// Zero is recorded only when it lies inside the final bounds.
				if (this.scale.max >= zero && this.scale.min <= zero)
					this.scale.zero = zero;

			}

		}
    }


}
