using System;
using System.Collections.Generic;
using GLWorldView;
using NGraphics;
using NGraphicsExt;
using System.Linq;
using System.Net.Http;
using SquidShared;

namespace GaldeMex
{
	// Particles :
	// each particle has
	//   * position, direction, and last update time
	//   * boolean whether it is active
	//   * death time (reset at spawning)
	// particle i is updated at each iteration :
	//    if (death time is reached) or (particle is not active)
	//          death time = now + random
	//          active = true
	//          position = random
	//    direction is refreshed once the particle has moved far enough
	//    position = position  + direction * time since last update
	//    check if particle is out of map / active
	//    if active
	//          add corresponding path points and update last update time with now
	//    
	// at each iteration, once all particles have been computed, draw all path points on the buffer canvas
	//

	public class Particle
	{
		public DateTime deletionTime = DateTime.MinValue;
		public double x, y;
		public double lat, lng;
		public double dx, dy;
		public DateTime update;
		public bool isActive;
        public double distSinceDirection;
	}

	public class SquidDynamicStreamOverlay : IGlobalOverlay
	{
		private static NGraphics.IImageCanvas buffer;
		private static NGraphics.IImageCanvas buffer2;

		private static Size currentSize = Size.Zero;
		private static List<Particle> particles = new List<Particle>();

		private Random rand = new Random((int)(DateTime.Now.Ticks % 1237));

		private int particleCount = 500;
        private static Tuple<double, double> lastLoc = new Tuple<double, double>(0, 0);

        protected SquidShared.FormatedDataValues values;

		private bool withGradient;
		private static double lastZoom;

		public SquidDynamicStreamOverlay(SquidShared.FormatedDataValues inValues, bool inWithGradient)
		{
			lastZoom = 0;
			values = inValues;
			withGradient = inWithGradient;
			while (particles.Count < particleCount)
			{
				particles.Add(new Particle());
			}
		}



		public bool Draw(ICanvas canvas, Rect area, WorldEngine engine, double currentZoom, bool isDetailed, bool isVector, double factor)
		{
			if (currentZoom < 1)
			{
				return false;
			}

			if (area.Size != currentSize) {
                currentSize = area.Size;
				buffer = NGraphicsHelper.OverlayCanvas(currentSize);
                buffer2 = NGraphicsHelper.OverlayCanvas(currentSize);
			}

            var t = buffer2;
            buffer2 = buffer;
            buffer = t;
            buffer.CleanCanvas();


            bool viewUnchanged = true;
            if (currentZoom != lastZoom)
            {
                lastZoom = currentZoom;
                viewUnchanged = false;
            }
            Tuple<double, double> loc = engine.GetLocation();
            if (loc.Item1 != lastLoc.Item1 || loc.Item2 != lastLoc.Item2)
            {
                lastLoc = loc;
                viewUnchanged = false;
            }

            if (viewUnchanged)
            {
                buffer.DrawImage(buffer2.GetImage(), area, 0.95);
            }
            else
            {
                foreach (Particle p in particles)
                {
                    p.isActive = false;
                }
            }

            List<PathOp> ops = new List<NGraphics.PathOp>();

            DateTime now = DateTime.Now;
			for (int i = 0; i < particleCount; i++)
			{
				try {
					ManageParticle(now, particles[i], canvas, area, engine, ops);
				} catch (Exception) {
					Console.WriteLine("Problem with particle");
					particles [i].isActive = false;
				}
			}

			Pen streamPen = withGradient || !isDetailed || isVector ? Pens.White : Pens.Black;
            buffer.DrawPath(ops, streamPen.WithWidth(factor), null);

			// draw buffer
			canvas.DrawImage(buffer.GetImage(), area);
			return true;
		}

		public void ManageParticle(DateTime now, Particle p, ICanvas canvas, Rect area, WorldEngine engine,List<PathOp> ops)
		{
			// if particule should be reset (not active / death time ended
			if (p.deletionTime < now || !p.isActive)
			{

				// set new deletion time
				p.deletionTime = now.AddSeconds(6 * rand.NextDouble());

				// reset ongoing variables
				p.update = now;
				p.x = rand.NextDouble() * area.Width;
				p.y = rand.NextDouble() * area.Height;
				p.distSinceDirection = area.Width;

				// ensure particle will now be updated
				p.isActive = true;
			}

            if (p.distSinceDirection > area.Width/200)
            {
                p.lat = p.x / area.Width;
                p.lng = p.y / area.Height;
                p.isActive = engine.ControlToCoord(ref p.lat, ref p.lng);
                while (p.lng > 180) { p.lng -= 360; }
                if (p.isActive)
                {
                    var direction = OverlayHelper.GetRoundedDirection(p.lat, p.lng, values);

                    if (direction != null)
                    {
                        p.dx = -direction[0];
                        p.dy = direction[1];
                    }
                    else
                    {
                        p.isActive = false;
                    }
                }

                p.distSinceDirection = 0;
            }


			// if particle is still active
			if (p.isActive) {

				// compute elapsed time since last update in seconds
				double step = now.Subtract(p.update).TotalSeconds;

				// step has to 0.2s max to avoid unrealistic jumps
				step = Math.Min(0.2, step);

				if (step > 0)
				{

					// start segment from current particule position
					ops.Add(new MoveTo(p.x, p.y));

					// update position : move along dx & dy multiplied by 5
                    var stepX = p.dx * step * 5;
                    var stepY = p.dy * step * 5;
					p.x += stepX;
					p.y += stepY;



					// check whether the new position is touching a border
					if (double.IsNaN(p.x) || double.IsNaN(p.y) || 
						p.x < area.Left || p.x > (area.Left+area.Width)  || 
						p.y < area.Top || p.y > (area.Top + area.Height)
					) {
						// if so, stop drawing the particle
						p.isActive = false;
						return;
					}

					// draw segment up to the new particle position
					ops.Add(new LineTo(p.x, p.y));

                    p.distSinceDirection += Math.Sqrt(stepX * stepX + stepY * stepY);

                    // update the update time to be now
                    p.update = now;
                }
			}
		}

		public int GetOrder()
		{
			return 300;
		}
	}
}
