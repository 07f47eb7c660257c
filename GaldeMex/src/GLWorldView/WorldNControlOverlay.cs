/*
 * Draws every IGlobalOverlay in the engine's overlay list onto this canvas and raises shouldReDraw
 * when any of them requests another pass.
 */
using GLWorldView;
using NControl.Abstractions;
using NGraphics;

namespace GLWorldView
{
    public class WorldNControlOverlay : NControlView
    {
        private WorldEngine glWorld;
        public bool shouldReDraw;
        public double factor = 1;
        public WorldNControlOverlay(WorldEngine inEngine, float inFactor)
        {
            glWorld = inEngine;
            factor = inFactor;
        }

        public override void Draw(ICanvas canvas, Rect rect)
        {
            base.Draw(canvas, rect);
            bool reDraw = false;
            // Results are OR'ed, so every overlay still draws; this class sets shouldReDraw but
            // never clears it.
            foreach (IWorldOverlay overlay in glWorld.Overlays)
            {
                if (overlay is IGlobalOverlay)
                {
                    reDraw |= (overlay as IGlobalOverlay).Draw(canvas, rect, glWorld, glWorld.WorldZoom, glWorld.isDetailedMode, glWorld.isOffline, factor);
                }
            }

            if (reDraw)
            {
                shouldReDraw = true;
            }
        }
    }
}
