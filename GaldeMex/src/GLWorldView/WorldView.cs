/*
 * Wraps the OpenGL world engine in a Forms view, and most public members just forward to that
 * engine. A touch layer, the GL surface, a centred target marker and a control overlay are stacked
 * in one grid cell. A 100 ms timer drives RenderLoop, which on the main thread decides when to
 * redisplay the GL surface. It hides the overlay while the map has moved within the last 800 ms
 * and fades it back in afterwards. While animated overlays run, it raises GetFreshData once the
 * engine's overlay queue has been paused long enough.
 */
using System;
using XTouch;
using Xamarin.Forms;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using NGraphics;

namespace GLWorldView
{
	public class WorldView : ContentView
	{
		public List<IWorldOverlay> Overlays
		{
			get { return glWorld.Overlays; }
		}

		public delegate bool WorldTapDelegate(double newLat, double newLong, double zoom);
		/// <summary>
		/// Handlers are attached to and removed from glWorld's event, not stored on this view;
		/// DidDrag and DidMove follow the same pattern.
		/// </summary>
		public event WorldTapDelegate DidTap
		{
			add {
				glWorld.DidTap += value;
			}
			remove {
				glWorld.DidTap -= value;
			}
		}

		/// <summary>
		/// RenderLoop compares the delay against a count of 100 ms ticks, so 2000 means the count
		/// must pass 20; any value below 100 gives a threshold of zero.
		/// </summary>
		public void StartAnimatedOverlays(int inDelayMS)
		{
			AnimatedOverlayDelay = inDelayMS;
			isAnimatedOverlayRunning = true;
		}

		public void ZoomOut()
		{
			// Sets the target zoom to 80 percent of its current value, e.g. 5 becomes 4, and
			// repeated calls compound.
			glWorld.FutureZoom = 0.8f * glWorld.FutureZoom;
		}

		public void StopAnimatedOverlays()
		{
			isAnimatedOverlayRunning = false;
		}

		public delegate bool WorldDragDelegate(double oldLat, double oldLng, double newLat, double newLong, double zoom, bool done);
		public event WorldDragDelegate DidDrag
		{
			add {
				glWorld.DidDrag += value;
            }
			remove {
				glWorld.DidDrag -= value;
			}
		}

		public delegate void GetFreshDataDelegate();
		public event GetFreshDataDelegate GetFreshData;

		public delegate void WorldMoveDelegate(double newLat, double newLong, bool isVectorMode);
		public event WorldMoveDelegate DidMove
		{
			add {
				glWorld.DidMove += value;
			}
			remove {
				glWorld.DidMove -= value;
			}
		}

		public Tuple<double,double,double,double> GetArea()
		{
			return glWorld.GetArea();
        }

		public void SetLocation(double inLatitude, double inLongitude, double? inZoom, bool withAnim = true)
		{
			glWorld.SetView(inLatitude, inLongitude, inZoom, withAnim);
        }

		public Tuple<double,double> GetLocation()
		{
			return glWorld.GetLocation();
		}

		public void RefreshOverlays()
		{
			glWorld.StartRefreshOverlays();
        }

		public void SetVectorColors(string inEarthHex, string inSeaHex)
		{
			glWorld.SetVectorColors(inEarthHex, inSeaHex);
		}

		public void DrawASAP()
		{
			glWorld.DrawASAP();
		}

		/// <summary>
		/// Only stops RenderLoop from doing work; the timer keeps firing because RenderLoop still
		/// returns true.
		/// </summary>
		public void Pause()
		{
			isRunning = false;
		}

		public void Play()
		{
			isRunning = true;
		}

		public void SetAlpha(double alpha)
		{
			glWorld.SetAlpha(alpha);
		}

		public void ForceVector(bool isForced)
		{
			glWorld.ForceVector(isForced);
		}

		/// <summary>
		/// Only opacity changes, so the marker keeps its place in the layout.
		/// </summary>
		public void HideTarget(bool hide)
		{
			targetImage.Opacity = hide ? 0 : 1;
		}

		private bool isRunning = true;
		private bool isAnimatedOverlayRunning;
		private bool shouldRedrawOverlay = true;
		private int AnimatedOverlayDelay = 2000;
		private WorldEngine glWorld = new WorldEngine();
		float screenFactor = 1;
		OpenGLView view;
		WorldNControlOverlay overlay;
		Image targetImage;
		int lastWidth;
		int lastHeight;
		int images;
		int sinceLastOverlay;
		bool doublePaused;


		public WorldView()
		{
			// Density scales the GL viewport from layout units to pixels.
			screenFactor = GaldeMex.Droid.DeviceInfo.Density;

			var xtouch = new XTouchView(new List<XTouchType> { XTouchType.Tap, XTouchType.Drag, XTouchType.Pinch, XTouchType.DoubleFingerTap, XTouchType.DoubleRepeatTap }, glWorld.HandleTouch)
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			view = new OpenGLView()
			{
				HeightRequest = 300,
				WidthRequest = 300,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			// Viewport and engine size fields are reset only when the rounded size changes; e.g. a
			// 360x640 view at density 3 gets a 1080x1920 viewport and VerticalRatio 640/360.
			view.OnDisplay = (Rectangle r) =>
			{
				if (lastWidth != (int)view.Width || lastHeight != (int)view.Height)
				{
					lastWidth = (int)view.Width;
					lastHeight = (int)view.Height;
					GL.Viewport(0, 0, (int)(lastWidth * screenFactor), (int)(lastHeight * screenFactor));
					glWorld.VerticalRatio = (float)(view.Height / view.Width);
					glWorld.ControlWidth = lastWidth;
					glWorld.ControlHeight = lastHeight;
					glWorld.ControlDensityFactor = screenFactor;
				}

				// Offline mode forces detailed mode before every draw.
				if (glWorld.isOffline )
				{
					glWorld.isDetailedMode = true;
				}

				glWorld.Draw();
			};

			view.SizeChanged += (object sender, EventArgs e) =>
			{
				glWorld.ForceRedraw();
			};

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions = { new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) } },
				ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) } },
			};

			overlay = new WorldNControlOverlay(glWorld, screenFactor)
			{
				InputTransparent = true,
			};

			targetImage = new Image()
			{
				Source = ImageSource.FromFile("target.png"),
				HeightRequest = 24,
				WidthRequest = 24,
				HorizontalOptions = LayoutOptions.Center,
				InputTransparent = true
			};

			// All layers share cell 0,0 and later children sit on top, so the touch view at the
			// bottom gets input only because every layer above it is InputTransparent.
			grid.Children.Add(xtouch, 0, 0);
			grid.Children.Add(view, 0, 0);
			grid.Children.Add(
				new StackLayout
				{
				    Orientation = StackOrientation.Vertical,
					InputTransparent = true,
					Children = {
						new StackLayout{Orientation = StackOrientation.Horizontal, 
							VerticalOptions = LayoutOptions.Center, 
							HorizontalOptions = LayoutOptions.FillAndExpand, 
							InputTransparent = true,
							Children = { targetImage }}
					},
				}, 0,0);
			grid.Children.Add(overlay, 0, 0);

			view.InputTransparent = true;

			Content = grid;

			// Returning true from RenderLoop keeps this 100 ms timer repeating.
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), RenderLoop);
		}

		public bool RenderLoop()
		{
			if (isRunning)
			{
				Device.BeginInvokeOnMainThread(() =>
				{

					// The overlay's request is moved into a local flag and cleared, so each
					// request is acted on once.
					if (overlay.shouldReDraw)
					{
						overlay.shouldReDraw = false;
						shouldRedrawOverlay = true;
					}

					if (isAnimatedOverlayRunning && !glWorld.isRefreshingOverlays)
					{
						sinceLastOverlay++;
						// With the default 2000 ms, the count must exceed 20 while the engine
						// reports a paused queue; the first such tick only sets doublePaused, and
						// the next raises GetFreshData and resets the count.
						if (sinceLastOverlay > AnimatedOverlayDelay / 100 && glWorld.pausedOverlayQueue)
						{
							if (!doublePaused)
							{
								doublePaused = true; //wait one more cycle to let database catch up
							}
							else
							{

								sinceLastOverlay = 0;
								doublePaused = false;
								if (GetFreshData != null)
								{
									GetFreshData();
								}
							}
						}
					}

					// images counts ticks and forces a redraw at multiples of 40; at 40 it
					// restarts from 0, giving one every 40 ticks. A redraw at any other nonzero
					// count sets it to -10, so another forced redraw follows 10 ticks later at 0.
					if (glWorld.shouldDraw || images % 40 == 0)
					{
						if (images == 40)
						{
							images = 0; //do a full refresh every so often to unstick the image view if it gets stuck
						}
						else if (images != 0)
						{
							images = -10; //let the screen calm down
						}

						shouldRedrawOverlay = true;
						if (glWorld.PreDraw())
						{
							if (glWorld.lastMove > DateTime.Now.AddMilliseconds(-800))
							{
								overlay.Opacity = 0;
							}
							view.Display();
						}
					}

					images++;
					// While the map moved in the last 800 ms, the overlay stays hidden and the
					// invalidate is skipped; shouldRedrawOverlay stays set for a later tick.
					if (glWorld.lastMove > DateTime.Now.AddMilliseconds(-800))
					{
						overlay.Opacity = 0;
						return;
					}

					if (shouldRedrawOverlay)
					{
						shouldRedrawOverlay = false;
						overlay.Invalidate();
					}

					// The fade starts only from opacity 0, so a fade already under way is not
					// restarted.
					if (overlay.Opacity == 0)
					{
						overlay.FadeTo(1, 500, Easing.CubicIn);
					}
				});
			}

			return true;
		}
	}
}
