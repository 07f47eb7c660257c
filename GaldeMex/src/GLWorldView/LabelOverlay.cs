/*
 * Draws up to eleven labels, each a symbol with text under it, skipping any whose footprint would
 * overlap one already placed in the same pass. Subclasses fill Labels and must override
 * DrawSymbol, and may override GetSymbolWidth. Draw projects each point through the engine, builds
 * the symbol and text boxes, and checks their joint footprint against Rects.
 */
using System;
using NGraphics;
using System.Collections.Generic;

namespace GLWorldView
{
    public class LabelOverlay : IWorldOverlay, IGlobalOverlay
    {
        public bool IsAnimated
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Each tuple is (text, latitude, longitude, symbol id); Item4 goes to GetSymbolWidth and
        /// DrawSymbol.
        /// </summary>
        protected List<Tuple<string, float,float,int>> Labels = new List<Tuple<string, float, float,int>>();

        protected Font font;

        protected Pen penLabel = new Pen(Colors.White, 2);
        protected Brush brushLabel = new SolidBrush(Colors.Black);
        protected bool ShowWhenDetailed = true;

        /// <summary>
        /// Footprints placed in the current pass; cleared at the start of each Draw, so labels
        /// earlier in Labels win any overlap.
        /// </summary>
        protected List<Rect> Rects = new List<Rect>();



        /// <summary>
        /// Half the side of the symbol square before scaling by factor; the default gives a 10-unit
        /// square.
        /// </summary>
        protected virtual double GetSymbolWidth(int id)
        {
            return 5;
        }

        /// <summary>
        /// Any subclass whose labels can reach the drawing step must override this, since the base
        /// version throws.
        /// </summary>
        protected virtual void DrawSymbol(int id, ICanvas canvas, Rect area)
        {
            throw new System.Exception("Should implement DrawSymbol");
        }

        public int GetOrder()
        {
            return 250;
        }

        public virtual bool Draw(ICanvas canvas, Rect area, WorldEngine engine, double zoom, bool isDetailed, bool isVector,double factor)
        {
            font = new NGraphics.Font("ArialMT", 16 * factor);
            

            // The font is rebuilt before this check, but nothing is drawn below zoom 1.5 or in
            // detailed mode.
            if (zoom < 1.5 || isDetailed)
            {
                return false;
            }

            if (isVector)
            {
                brushLabel = new SolidBrush(Colors.Black);
            }else
            {
                brushLabel = new SolidBrush(Colors.White);
            }

            Rects.Clear();
            int cpt = 0;
            foreach (var label in Labels)
            {
                var symbolWidth = GetSymbolWidth(label.Item4)*factor;

                double lon = label.Item3;
                double lat = label.Item2;

                // CoordToControl rewrites lon and lat in place as control x and y; when it returns
                // false the label is skipped and not counted.
                if (engine.CoordToControl(ref lon, ref lat, factor))
                {
                    
                    var rect = new Rect(lon - symbolWidth, lat - symbolWidth, 2 * symbolWidth, 2 * symbolWidth);
                    
                    var realSymbolRect = rect;
                    
                    //we don't overwrite symbols

                    double labelSx;
                    double labelSy;
                    double labelEx;
                    double labelEy;

                    var labelWidth = canvas.MeasureText(label.Item1, font).Width + 5;
                    labelSx = realSymbolRect.Center.X - labelWidth / 2;
                    labelEx = realSymbolRect.Center.X + labelWidth / 2;

                    var move = 20 * factor;
                    labelSy = realSymbolRect.Position.Y + realSymbolRect.Height + move;
                    labelEy = realSymbolRect.Position.Y + realSymbolRect.Height + move + 30 * factor;

                    var labelRectangle = new Rect(labelSx, labelSy, labelEx - labelSx, labelEy - labelSy);
                    // Footprint runs from 5 above the symbol to the bottom of the text box, 5
                    // wider than the text on each side. Example: factor 1, half-width 5, point
                    // (100,200), text 40 wide: symbol (95,195,10,10), text x 77.5–122.5, y
                    // 225–255, footprint (72.5,190,55,65).
                    var realRect = new Rect(labelSx - 5, realSymbolRect.Position.Y - 5, labelEx - labelSx + 10, labelRectangle.Position.Y + labelRectangle.Height - realSymbolRect.Position.Y);


                    bool foundOne = false;

                    foreach (var crect in Rects)
                    {
                        if (realRect.Intersects(crect))
                        {
                            foundOne = true;
                            break;
                        }
                    }


                    if (foundOne == false)
                    {
                        // A label inside an already stored area tile is not painted, yet its
                        // footprint is still recorded and counted.
                        if (!IsADownloadedArea(label.Item2, label.Item3)) //no area
                        {
                            DrawSymbol(label.Item4, canvas, rect);
                            
                            canvas.DrawText(label.Item1, labelRectangle, font, TextAlignment.Center, penLabel, brushLabel);
                        }
                        
                        Rects.Add(realRect);
              
                        cpt++;
                    }

                }

                // Checked after each label, so a pass stops once 11 labels have been placed.
                if (cpt > 10) break;
            }
                return false;
            
        }


        public LabelOverlay()
        {
            
        }

        /// <summary>
        /// Converts the point to a tile at the engine's tile zoom level and returns true if any
        /// area folder holds map.&lt;z&gt;-&lt;x&gt;-&lt;y&gt;.png for it.
        /// </summary>
        private bool IsADownloadedArea(float lat, float lon)
        {
            var coord = WorldProjection.WorldToTile(lon, lat, WorldEngine.Instance.TileZoomLevel);

            var areaFolders = WorldMapProvider.GetAreaFolders();
            foreach (var area in areaFolders)
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(
                    area, "map." + WorldEngine.Instance.TileZoomLevel + "-" + coord.Item1 + "-" + coord.Item2 + ".png")))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
