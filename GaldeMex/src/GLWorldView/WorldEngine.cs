/*
 * Renders a zoomable, rotatable globe with OpenGL ES 2.0 from square map and overlay tiles, and
 * runs the tile pipeline behind it. Each Draw initialises GL once, eases the centre and zoom
 * toward their targets, picks the tiles to show into UseFullTiles by a screen grid or a flood
 * walk, and draws each as a cached mesh textured with a base tile and an overlay tile. Missing
 * tiles go into three ForgettingList queues that background tasks drain through
 * DownloadFromAnySource, which fills a fixed pool of pixel buffers from cache files, bundled
 * assets, vector renders or web downloads. Until a tile arrives it shows a quadrant of its
 * parent's texture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GLData;
using NGraphics;
using OpenTK;
using OpenTK.Graphics.ES20;
using XTouch;
using Delta = XTouch.XTouchDragEvent;
using Pinch = XTouch.XTouchPinchEvent;
using Point = XTouch.XTouchTapEvent;
using System.Runtime.CompilerServices;
using System.IO;
using Newtonsoft.Json.Linq;
using NGraphicsExt;
using GaldeMex.Shared.Data;
using GaldeMex;

namespace GLWorldView
{
    /// <summary>
    /// Holds view, tile cache, download queue and GL state in one object; PreDraw and Draw run on
    /// the render side while StartDownloads runs queue drains on pool tasks, so the volatile flags,
    /// the shared Tiles dictionary and the AvailableBuffers lock are what the two sides share.
    /// </summary>
    public class WorldEngine
    {
        /// <summary>
        /// Assigned by the constructor, so it refers to the most recently constructed engine.
        /// </summary>
        public static WorldEngine Instance;
        bool isInitialized = false;
        /// <summary>
        /// True while vector tiles replace web tiles; set after a tile's second failed download,
        /// cleared by a later successful download, by ForceVector, or by UpdateMode once
        /// startOffline is more than a minute old.
        /// </summary>
        public bool isOffline;
        /// <summary>
        /// Chosen by UpdateMode from the zoom; selects the DetailedMap and DetailedOverlay tile
        /// types in GenerateTile and decides which cached tiles CheckIfDeletable drops.
        /// </summary>
        public bool isDetailedMode;
        /// <summary>
        /// Set by ForceVector; while true UpdateMode keeps isOffline on and detailed mode off every
        /// frame.
        /// </summary>
        bool isForcedVector;
        DateTime startOffline;

        /// <summary>
        /// Becomes true when LaunchDownloads finds all three queues empty; GetTileImg only
        /// re-queues an existing, unloaded map tile while it is true, and OpenGLLoadTileInternal
        /// only requests NeedsScaleDown then.
        /// </summary>
        internal volatile bool pausedQueue = false;
        internal volatile bool pausedOverlayQueue = false;
        /// <summary>
        /// Raised by StartRefreshOverlays and consumed once by the next PreDraw, which then starts
        /// RefreshOverlays.
        /// </summary>
        private bool shouldRefreshOverlays = false;
        /// <summary>
        /// While true PreDraw returns false; PreDraw clears it once finishDownloads has dropped
        /// back to false, and touch input or ForceRedraw clear it at once.
        /// </summary>
        public volatile bool isRefreshingOverlays = false;
        /// <summary>
        /// Set true by RefreshOverlays after it has queued its overlay tiles and reset by
        /// LaunchDownloads when the file and overlay queues are empty; the overlay and file queues
        /// are built with a predicate that returns its negation.
        /// </summary>
        bool finishDownloads = false;

        /// <summary>
        /// Grid cells per tile side for the mesh of tiles at zoom 7 or less; GenerateTile uses
        /// TileLowSplitting above zoom 7.
        /// </summary>
        const int TileSplitting = 6;
        const int TileLowSplitting = 1;
        /// <summary>
        /// Tiles are square RGBA textures, so each pooled buffer holds 256 × 256 × 4 = 262,144
        /// bytes.
        /// </summary>
        const int TileTextureSize = 256;
        /// <summary>
        /// Number of pixel buffers allocated up front; one is taken at once by BlankTile, leaving
        /// 249 for real tiles.
        /// </summary>
        const int BufferStock = 250;
        /// <summary>
        /// Grid generation stops adding tiles at this count and retries at a coarser zoom level; it
        /// is also the overlay queue's size.
        /// </summary>
        const int MaxVisibleTiles = 50;

        /// <summary>
        /// Redraw request; Draw clears it at the start of a frame and sets it again while the view
        /// has not reached its targets, and downloads or input set it when content changes.
        /// </summary>
        internal volatile bool shouldDraw = true;
        /// <summary>
        /// Sent to the shader's Alpha uniform for earth tiles only; GenerateGLOverlay always sends
        /// 1.
        /// </summary>
        float alpha = 1.0f;
        /// <summary>
        /// Aspect input turned into EffectiveVertRatio and EffectiveHorizRatio by RotateWorld,
        /// which also widens MaxAngle by max(ratio, 1/ratio).
        /// </summary>
        public float VerticalRatio = 1.0f;
        float EffectiveVertRatio;
        float EffectiveHorizRatio;
        /// <summary>
        /// Zoom level of the tiles drawn; GridGeneration and WalkGeneration recompute it and both
        /// keep it within 3 to 12.
        /// </summary>
        public int TileZoomLevel = 3;

        public float ControlWidth;
        public float ControlHeight;
        /// <summary>
        /// Multiplies the 20-unit upward offset of the drag point reported through DidDrag.
        /// </summary>
        public float ControlDensityFactor;
        /// <summary>
        /// Angles in degrees from the view centre computed by RotateWorld; MaxAngle bounds which
        /// tiles CheckTileAngle accepts and scales animation speed in MoveWorld.
        /// </summary>
        float MaxAngle;
        float MinAngle;

        /// <summary>
        /// Current scale; at 1 the globe's radius spans half the shorter side of the control (see
        /// CoordToControl). MoveWorld caps it at 6000.
        /// </summary>
        public float WorldZoom = 1.0f;
        float CenterLat = 0;
        float CenterLng = 0;

        /// <summary>
        /// Targets that MoveWorld moves CenterLat, CenterLng and WorldZoom toward a step at a time;
        /// gestures that act directly set both the current and the future value.
        /// </summary>
        public float FutureZoom = 1.0f;
        float FutureLat = 0;
        float FutureLng = 0;

        /// <summary>
        /// Time of the last change of centre or zoom, refreshed by MoveFeedback and by each
        /// gesture.
        /// </summary>
        public DateTime lastMove = DateTime.Now;
        /// <summary>
        /// Raised by OpenGLLoadTileInternal when an unloadable tile is stretched more than 32
        /// times; MoveWorld then divides FutureZoom by 1.01 once and clears it.
        /// </summary>
        bool NeedsScaleDown = false;

        /// <summary>
        /// Tile state cache keyed by description, built with capacity 187 and CheckIfDeletable,
        /// which is asked whether a tile may go at a given force level.
        /// </summary>
        private ForgettingDictionary<TileDescription, VisibleTile> Tiles;
        /// <summary>
        /// Mesh cache keyed by (y, z) only: meshes are built with longitudes relative to the tile's
        /// west edge, so every tile of a row shares one mesh and differs only by the rotation in
        /// TilesRotations.
        /// </summary>
        private ForgettingDictionary<Tuple<int, int>, TileGeometry> TilesGeometry = new ForgettingDictionary<Tuple<int, int>, TileGeometry>((t, u) => true, 20);
        /// <summary>
        /// Y-axis rotation matrices keyed by a tile's west longitude, uploaded as LocalMatrix
        /// before drawing that tile.
        /// </summary>
        private ForgettingDictionary<float, TileRotation> TilesRotations = new ForgettingDictionary<float, TileRotation>((t, u) => true, 20);
        /// <summary>
        /// Overlays implementing ITileOverlay are painted into overlay tile textures; those
        /// implementing IGlobalGLOverlay are drawn as GL geometry every frame. RefreshOverlays
        /// sorts the list by GetOrder.
        /// </summary>
        public List<IWorldOverlay> Overlays = new List<IWorldOverlay>();

        /// <summary>
        /// Pixel buffer pool indexed by LoadedTileBuffer.indexInMainBuffer; AvailableBuffers holds
        /// the free indices and InternalBuffers maps each taken index to its owner.
        /// </summary>
        internal List<byte[]> TextureBuffer;
        internal Queue<int> AvailableBuffers = new Queue<int>();
        /// <summary>
        /// Filled with 96 GL texture names in PrepareShaderProgram.
        /// </summary>
        internal Queue<int> AvailableOpenGlBuffers = new Queue<int>();
        internal Dictionary<int, LoadedTileBuffer> InternalBuffers = new Dictionary<int, LoadedTileBuffer>();
        internal Dictionary<int, LoadedTileBuffer> OpenGlBuffers = new Dictionary<int, LoadedTileBuffer>();
        /// <summary>
        /// Tiles chosen for the current view keyed (x, y, z); true means draw it, false means the
        /// walk reached it but CheckTileAngle rejected it. GenerateEarth replaces the dictionary on
        /// each regeneration.
        /// </summary>
        internal ConcurrentDictionary<Tuple<int, int, int>, bool> UseFullTiles = new ConcurrentDictionary<Tuple<int, int, int>, bool>();
        /// <summary>
        /// (minX, maxX, minY, maxY) of the drawn tiles scaled to zoom-15 tile units, so
        /// CheckIfDeletable can compare tiles of any level against it.
        /// </summary>
        internal Tuple<double, double, double, double> UsefullBounds = null;

        int BufferID;
        int TransformUniform;
        int ViewPortUniform;
        int LocalTransformUniform;
        int LuminosityUniform;
        int ForceColorUniform;
        int AlphaUniform;

        /// <summary>
        /// Uniform locations for TexTrans (base texture, unit 0) and OverTrans (overlay texture,
        /// unit 1).
        /// </summary>
        int[] TexTransformUniform = new int[2];

        /// <summary>
        /// Fallback bound by OpenGLLoadTile when neither a tile nor any replacement for it can be
        /// bound.
        /// </summary>
        VisibleTile BlankTile;
        /// <summary>
        /// Measures the time since the previous MoveWorld so animation speed does not depend on
        /// frame rate.
        /// </summary>
        Stopwatch MoveWatch = Stopwatch.StartNew();

        /// <summary>
        /// Written by CheckIfDeletable: true while eviction runs at force level 1 or higher; GoUp
        /// does nothing while it is true.
        /// </summary>
        bool isFullyLoaded = false;

        float refX;
        float refY;
        Tuple<float, float> refStart = null;
        /// <summary>
        /// Zoom at the start of the current pinch; null between pinches.
        /// </summary>
        float? refPinch;

        /// <summary>
        /// Together with GeneratedLat and GeneratedLng, the view for which UseFullTiles was last
        /// computed; ForceRedraw resets them so the next frame recomputes it.
        /// </summary>
        double GeneratedZoom = 0;

        public Stopwatch overlayWatch = Stopwatch.StartNew();
        /// <summary>
        /// Single overlay canvas created on first use and cleaned before each reuse by
        /// GenerateOverlay.
        /// </summary>
        NGraphics.IImageCanvas canvas;

        /// <summary>
        /// Start at 1000, a value no latitude or longitude can hold, so the first position always
        /// counts as a change.
        /// </summary>
        double lastReportedLat = 1000;
        double lastReportedLng = 1000;
        double lastAnalysedLat = 1000;
        double lastAnalysedLng = 1000;
        double lastAnalysedZoom = 1000;
        /// <summary>
        /// Earliest time for the next DidMove; MoveFeedback pushes it 500 ms ahead after each
        /// report.
        /// </summary>
        DateTime nextReport = DateTime.Now;

        public event WorldView.WorldMoveDelegate DidMove;
        public event WorldView.WorldTapDelegate DidTap;
        public event WorldView.WorldDragDelegate DidDrag;

        /// <summary>
        /// Each is non-null while a drain task for its queue runs; the ContinueWith set up in
        /// LaunchDownloads resets it when the task ends, allowing a new one.
        /// </summary>
        volatile Task webDownloads;
        volatile Task fileDownloads;
        volatile Task overlayDownloads;
        /// <summary>
        /// Pending tile queues: overlays to render, tiles available as files or assets, and tiles
        /// to fetch from the web. PreLoad creates them.
        /// </summary>
        ForgettingList<TileDescription> downloadsOverlay;
        ForgettingList<TileDescription> downloadsFile;
        ForgettingList<TileDescription> downloadsWeb;

        /// <summary>
        /// Rebuilt from every IGlobalGLOverlay each frame in GenerateGLOverlay.
        /// </summary>
        List<GlobalGLObject> GLOverlayObjects = new List<GlobalGLObject>();
        List<TileDescription> lastScreenList;

        string lastLog = "";
        string mode = "";

        /// <summary>
        /// Allocates the whole pixel pool up front, 250 buffers of 262,144 bytes (about 62.5 MiB),
        /// with indices 0 to 249 queued in order; the download queues are created later by PreLoad,
        /// and CheckIfDeletable reads them.
        /// </summary>
        public WorldEngine()
        {
            Instance = this;
            Tiles = new ForgettingDictionary<TileDescription, VisibleTile>(CheckIfDeletable, 187);

            TextureBuffer = new List<byte[]>();
            for (int i = 0; i < BufferStock; i++)
            {
                TextureBuffer.Add(new byte[TileTextureSize * TileTextureSize * 4]);
                AvailableBuffers.Enqueue(i);
            }

            // Runs after the pool is filled, so BlankTile takes the first queued index, 0.
            CreateBlankBuffer();
        }

        public void DrawASAP()
        {
            shouldDraw = true;
        }

        public void SetAlpha(double Alpha)
        {
            alpha = (float)Alpha;
        }

        /// <summary>
        /// BlankTile owns one pooled buffer that is never filled by a download; openGLBuffer -1
        /// marks it as not yet uploaded, and the zero offsets with scaling 1 map the whole texture
        /// onto the tile.
        /// </summary>
        void CreateBlankBuffer()
        {
            BlankTile = new VisibleTile();
            BlankTile.buffer = new LoadedTileBuffer();
            BlankTile.buffer.openGLBuffer = -1;
            BlankTile.buffer.indexInMainBuffer = AvailableBuffers.Dequeue();
            InternalBuffers.Add(BlankTile.buffer.indexInMainBuffer, BlankTile.buffer);

            BlankTile.finalDeltaX = 0;
            BlankTile.finalDeltaY = 0;
            BlankTile.finalScaling = 1;
            BlankTile.localDeltaX = 0;
            BlankTile.localDeltaY = 0;

            BlankTile.isLoaded = true;
        }

        /// <summary>
        /// Decides whether a cached tile may be dropped; forceLevel goes from 0 (keep as much as
        /// possible) up to 4 (drop anything), and each level adds rules on top of the earlier ones.
        /// </summary>
        private bool CheckIfDeletable(TileDescription inTileDesc, int forceLevel)
        {
            // At level 4 every tile may go, even queued or visible ones.
            if (forceLevel >= 4)
            {
                Console.WriteLine("Deleting close stuff !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                return true;
            }

            // Below level 3, a tile still waiting in any queue is kept so its pending load still
            // has an entry to fill.
            if (forceLevel < 3)
            {
                if (downloadsWeb.IsInList(inTileDesc) || downloadsFile.IsInList(inTileDesc) || downloadsOverlay.IsInList(inTileDesc))
                {
                    return false;
                }
            }

            // Tiles of the other detail mode or of the other raster/vector kind are never drawn in
            // the current mode, so they go first.
            if (inTileDesc.IsDetailed != isDetailedMode)
            {
                return true;
            }

            if (inTileDesc.IsVector != isOffline)
            {
                return true;
            }

            // Base tiles at z 2 are the 16 whole-world tiles loaded by PreLoad and serve as the
            // last replacement for everything else.
            if (!inTileDesc.IsOverlay && inTileDesc.z == 2)
            {
                return false;
            }

            // Overlays are kept only at the current tile level and the one above it.
            if (inTileDesc.IsOverlay && inTileDesc.z != TileZoomLevel && inTileDesc.z != TileZoomLevel - 1)
            {
                return true;
            }

            // Subtraction binds tighter than the shift, so this is 1 << (15 - z): at z 10 power is
            // 32, and tile x 300 lies at 9600 in the zoom-15 units used by UsefullBounds.
            double power = (1 << 15 - inTileDesc.z);
            double possibleX = inTileDesc.x * power;
            double possibleY = inTileDesc.y * power;

            // A tile more than one of its own widths outside the drawn area goes; tiles with x of
            // 0 or 1 make possibleX - power non-positive and skip this test.
            if (possibleX - power > 0 &&
                (UsefullBounds.Item1 > possibleX + power ||
                 UsefullBounds.Item2 < possibleX - power ||
                 UsefullBounds.Item3 > possibleY + power ||
                 UsefullBounds.Item4 < possibleY - power))
            {
                return true;
            }

            // Tiles finer than one level below the drawn level are not needed.
            if (inTileDesc.z > TileZoomLevel + 1)
            {
                return true;
            }

            // Any eviction at level 1 or above sets isFullyLoaded, which stops GoUp from queueing
            // more parents; a level-0 pass clears it.
            if (forceLevel >= 1)
            {
                isFullyLoaded = true;
                if (inTileDesc.z > TileZoomLevel)
                {
                    return true;
                }

                // Counts children present in the cache but not loaded, which are the ones still
                // showing a quadrant of this tile; a tile with such children is kept as their
                // replacement.
                int numChildren = GetChildren(Tiles[inTileDesc]).Count;
                // Ancestors more than one level above the drawn level go when nothing borrows from
                // them, except the reference level of their type (z 2 or z 6).
                if (inTileDesc.z < TileZoomLevel - 1 && numChildren == 0 && !IsReferenceForMode(inTileDesc))
                {
                    return true;
                }

                if (inTileDesc.IsOverlay && inTileDesc.z < TileZoomLevel && numChildren == 0)
                {
                    return true;
                }

                // Level 2 also drops the level just above the drawn one when nothing borrows from
                // it.
                if (forceLevel >= 2)
                {
                    if (inTileDesc.z < TileZoomLevel && numChildren == 0)
                    {
                        return true;
                    }

                    // Level 3 keeps only tiles listed in UseFullTiles for the current view, even
                    // rejected ones stored as false.
                    if (forceLevel >= 3)
                    {
                        if (!UseFullTiles.ContainsKey(new Tuple<int, int, int>(inTileDesc.x, inTileDesc.y, inTileDesc.z)))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                isFullyLoaded = false;
            }

            return false;
        }

        /// <summary>
        /// Clears isOffline and synchronously preloads the 16 z 2 tiles of the type now selected;
        /// UpdateMode then sets isOffline again on the next frame while forcing is on.
        /// </summary>
        public void ForceVector(bool isForced)
        {
            isForcedVector = isForced;
            isOffline = false;
            PreLoad();
        }

        /// <summary>
        /// Static, so they are shared by every engine; the first call only seeds them, so it never
        /// triggers an invalidation.
        /// </summary>
        static string lastEarthHex = null;
        static string lastSeaHex = null;

        /// <summary>
        /// Parses both hex strings through NGraphics.Color, keeps the earth colour opaque and gives
        /// the sea alpha 0.85, then invalidates vector tiles only when either string differs from
        /// the last one used.
        /// </summary>
        public void SetVectorColors(string inEarthHex, string inSeaHex)
        {
            if (lastEarthHex == null)
            {
                lastEarthHex = inEarthHex;
            }
            if (lastSeaHex == null)
            {
                lastSeaHex = inSeaHex;
            }

            NGraphics.Color c;
            c = new NGraphics.Color(inEarthHex);
            VectorTileProvider.earthColor = new NGraphics.Color(c.Red, c.Green, c.Blue, 1);
            c = new NGraphics.Color(inSeaHex);
            VectorTileProvider.seaColor = new NGraphics.Color(c.Red, c.Green, c.Blue, 0.85);

            if (lastEarthHex != inEarthHex || lastSeaHex != inSeaHex)
            {
                lastEarthHex = inEarthHex;
                lastSeaHex = inSeaHex;
                InvalidateVectors();
            }
        }

        /// <summary>
        /// Clears the provider's cache and invalidates every cached VectorMap tile so it is
        /// rendered again with the new colours or area data.
        /// </summary>
        private void InvalidateVectors()
        {
            WorldMapProvider.CleanCache();
            List<TileDescription> keys = Tiles.GetKeys().ToList();
            foreach (TileDescription aKey in keys)
            {
                if (aKey.type != TileType.VectorMap)
                {
                    continue;
                }

                VisibleTile t = Tiles[aKey];
                if (t == null)
                {
                    continue;
                }

                t.Invalidate();
            }
        }

        /// <summary>
        /// Returns the children at z + 1 (x 2x to 2x+1, y 2y to 2y+1, same type) that are in the
        /// cache and not loaded; for tile (3, 5, 4) that is x 6–7, y 10–11 at z 5. One description
        /// object is reused as the lookup key, and any exception yields an empty list.
        /// </summary>
        private List<VisibleTile> GetChildren(VisibleTile inTile)
        {
            try
            {
                TileDescription desc = new TileDescription();
                desc.type = inTile.tileName.type;
                List<VisibleTile> children = new List<VisibleTile>();
                desc.z = inTile.tileName.z + 1;
                for (int i = 0; i < 2; i++)
                {
                    desc.x = inTile.tileName.x * 2 + i;
                    for (int j = 0; j < 2; j++)
                    {
                        desc.y = inTile.tileName.y * 2 + j;

                        VisibleTile child = Tiles[desc];

                        if (child == null || child.isLoaded)
                        {
                            continue;
                        }

                        children.Add(child);
                    }
                }
                return children;
            }
            catch
            {
                return new List<VisibleTile>();
            }
        }

        /// <summary>
        /// Creates the three queues on first call (overlay 50, file 20, web 10) and then loads the
        /// 4×4 grid of z 2 tiles covering the world one by one; Wait blocks the caller until each
        /// is loaded, including web downloads that may each take up to the 10 s timeout.
        /// </summary>
        private void PreLoad()
        {
            if (downloadsOverlay == null)
            {
                downloadsOverlay = new ForgettingList<TileDescription>(t => !finishDownloads, MaxVisibleTiles);
                downloadsFile = new ForgettingList<TileDescription>(t => !finishDownloads, 20);
                downloadsWeb = new ForgettingList<TileDescription>(t => true, 10);
            }

            TileType detectedType;
            if (isForcedVector)
            {
                detectedType = TileType.VectorMap;
            }
            else
            {
                detectedType = TileType.Map;
            }

            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    TileDescription desc = new TileDescription();
                    desc.x = x;
                    desc.y = y;
                    desc.z = 2;
                    desc.type = detectedType;
                    DownloadFromAnySource(desc).Wait();
                }
            }
        }

        /// <summary>
        /// With animation only the targets change and MoveWorld eases toward them; without it the
        /// current view jumps. A null zoom keeps the zoom.
        /// </summary>
        public void SetView(double lat, double lng, double? zoom, bool withAnim = true)
        {
            if (zoom.HasValue)
            {
                FutureZoom = (float)zoom.Value;
            }
            FutureLat = (float)lat;
            FutureLng = (float)lng;

            if (!withAnim)
            {
                if (zoom.HasValue)
                {
                    WorldZoom = (float)zoom.Value;
                }
                CenterLat = (float)lat;
                CenterLng = (float)lng;
            }
        }

        /// <summary>
        /// Updates lastMove on any change of centre or zoom, but raises DidMove only for position
        /// changes and at most once per 500 ms; the last argument is true when vector tiles are in
        /// use.
        /// </summary>
        private void MoveFeedback()
        {
            if (lastAnalysedLat != CenterLat ||
                lastAnalysedLng != CenterLng ||
                lastAnalysedZoom != WorldZoom)
            {
                lastMove = DateTime.Now;
                lastAnalysedLat = CenterLat;
                lastAnalysedLng = CenterLng;
                lastAnalysedZoom = WorldZoom;
            }

            if (DidMove != null)
            {
                if (lastReportedLat != CenterLat || lastReportedLng != CenterLng)
                {
                    if (nextReport < DateTime.Now)
                    {
                        DidMove(CenterLat, CenterLng, isOffline || isForcedVector);
                        nextReport = DateTime.Now.AddMilliseconds(500);
                        lastReportedLat = CenterLat;
                        lastReportedLng = CenterLng;
                    }
                }
            }
        }

        public Tuple<double, double> GetLocation()
        {
            return new Tuple<double, double>(CenterLat, CenterLng);
        }

        public bool IsVisible(double lat, double lng)
        {
            return true;
        }

        /// <summary>
        /// Returns (top, left, bottom, right) of the visible area. It starts from a 180° box around
        /// the centre and narrows it with the screen's top-left and bottom-right corners; a corner
        /// off the globe makes ScreenToCoord throw and leaves that side at its default.
        /// </summary>
        public Tuple<double, double, double, double> GetArea()
        {
            double left = CenterLng - 90;
            double right = CenterLng + 90;
            double top = CenterLat + 90;
            double bottom = CenterLat - 90;

            try
            {
                Tuple<float, float> zeroTrans = ScreenToCoord(0, 0);
                double newLeft = zeroTrans.Item2;
                double newTop = zeroTrans.Item1;
                if (newLeft < CenterLng - 180) { newLeft = newLeft + 360; }
                if (newLeft > CenterLng + 180) { newLeft = newLeft - 360; }
                left = Math.Max(left, newLeft);
                top = Math.Min(top, newTop);
            }
            catch { }

            try
            {
                Tuple<float, float> controlTrans = ScreenToCoord(ControlWidth, ControlHeight);
                double newRight = controlTrans.Item2;
                double newBottom = controlTrans.Item1;
                if (newRight < CenterLng - 180) { newRight = newRight + 360; }
                if (newRight > CenterLng + 180) { newRight = newRight - 360; }
                right = Math.Min(right, newRight);
                bottom = Math.Max(bottom, newBottom);
            }
            catch { }

            // Makes the longitude range symmetric around the centre using the nearer side: centre
            // 10, left -20 and right 35 give a half-width of 25, so left becomes -15.
            double halfWidth = Math.Min(Math.Abs(CenterLng - left), Math.Abs(CenterLng - right));
            left = Math.Max(left, CenterLng - halfWidth);
            right = Math.Min(right, CenterLng + halfWidth);

            if (top > 90) { top = 90; }
            if (bottom > 90) { bottom = 90; }
            if (top < -90) { top = -90; }
            if (bottom < -90) { bottom = -90; }

            if (left > 180) { left = left - 360; }
            if (left < -180) { left = left + 360; }

            // After wrapping, right may be below left when the area crosses ±180: left 170 and
            // right 190 become 170 and -170.
            while(right<left) { right = right + 360; }
            while(right>180) { right = right - 360; }

            return new Tuple<double, double, double, double>(top, left, bottom, right);
        }

        static Size canvasSize = new Size(TileTextureSize, TileTextureSize);
        static Rect canvasRect = new Rect(canvasSize);

        /// <summary>
        /// Setting the generated view to impossible values forces GenerateEarth to rebuild
        /// UseFullTiles on the next Draw.
        /// </summary>
        public void ForceRedraw()
        {
            shouldDraw = true;
            GeneratedLat = 1000;
            GeneratedLng = 1000;
            GeneratedZoom = 0;
            isRefreshingOverlays = false;
        }

        /// <summary>
        /// To be called before Draw. It starts a pending overlay refresh, ends a finished one once
        /// finishDownloads is back to false, and starts drain tasks for the queues; it returns
        /// false while a refresh runs or when an exception occurred.
        /// </summary>
        public bool PreDraw()
        {
            try
            {
                if (shouldRefreshOverlays && !isRefreshingOverlays)
                {
                    shouldRefreshOverlays = false;
                    isRefreshingOverlays = true;
                    RefreshOverlays();
                    shouldDraw = false;
                }
                else
                {
                    if (!finishDownloads)
                    {
                        isRefreshingOverlays = false;
                    }
                }

                LaunchDownloads();

                if (isRefreshingOverlays)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Problem with PreDraw : " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// The first call sets up GL in a fixed order: state, then the shader program (uniform
        /// locations must exist before any upload), then the vertex buffer and its attribute
        /// layout, then the z 2 preload. Any exception, including one from CheckGLState, ends the
        /// frame and is only logged.
        /// </summary>
        public void Draw()
        {
            try
            {
                if (!isInitialized)
                {
                    GLSetup();
                    CheckGLState();
                    PrepareShaderProgram();
                    CheckGLState();
                    CreateBuffers();
                    CheckGLState();
                    GL.ClearColor(0.0f, 0.0f, 0.0f, 1.0f);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    PreLoad();
                    isInitialized = true;
                }

                if (shouldDraw)
                {
                    shouldDraw = false;
                }

                // RotateWorld must follow MoveWorld so the matrices and MaxAngle match the new
                // centre, and GenerateEarth must follow RotateWorld because tile selection reads
                // MaxAngle.
                MoveWorld();
                MoveFeedback();

                RotateWorld();

                UpdateMode();

                GL.ClearColor(0.0f, 0.0f, 0.0f, 1.0f);
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

                GenerateEarth();
                GenerateGLOverlay();

                GL.Flush();
                GL.Finish();

                // Keeps frames coming until the targets are reached; a longitude difference of
                // exactly 360 is the same meridian and counts as reached.
                if (FutureLat != CenterLat ||
                    (FutureLng != CenterLng && Math.Abs(FutureLng - CenterLng) != 360) ||
                    FutureZoom != WorldZoom)
                {
                    shouldDraw = true;
                }
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    Console.WriteLine("Problem with draw : " + e.Message);
                }
                else
                {
                    Console.WriteLine("Problem with draw : Unknown");
                }
            }
        }

        /// <summary>
        /// Asks every IGlobalGLOverlay for its objects and draws each with its own colour and
        /// rotation, streaming its vertices into the single array buffer; the vertex count is
        /// actualSize / 9 because CreateBuffers lays out nine floats per vertex.
        /// </summary>
        private void GenerateGLOverlay()
        {
            List<IGlobalGLOverlay> allGLOverlays = Overlays.Where(t => t is IGlobalGLOverlay).Select(t => (IGlobalGLOverlay)t).ToList();

            GLOverlayObjects.Clear();

            foreach (IGlobalGLOverlay aWorldOverlay in allGLOverlays)
            {
                GLOverlayObjects.AddRange(aWorldOverlay.Draw(this, WorldZoom, isDetailedMode, isForcedVector));
            }

            GL.Uniform1(AlphaUniform, 1f);
            GL.Uniform1(LuminosityUniform, 0f);

            foreach (GlobalGLObject aPath in GLOverlayObjects)
            {
                GL.Uniform4(ForceColorUniform, aPath.r, aPath.g, aPath.b, 1f);
                Matrix4 rotMat = aPath.GetRotationMatrix();
                GL.UniformMatrix4(LocalTransformUniform, false, ref rotMat);
                GlobalObjectGeometry obj = aPath.GetShape(WorldZoom);
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(obj.actualSize * sizeof(float)), obj.data, BufferUsage.StaticDraw);
                GL.LineWidth(aPath.GetLineWidth(WorldZoom));
                GL.DrawArrays(obj.mode, 0, obj.actualSize / 9);
                CheckGLState();
            }
        }

        /// <summary>
        /// Forcing and offline mode always turn detailed mode off. Otherwise detailed mode turns on
        /// above zoom 50 or tile level 8 and off only below zoom 40 with a tile level under 8, so
        /// values in between keep the previous mode.
        /// </summary>
        private void UpdateMode()
        {
            if (isForcedVector)
            {
                isOffline = true;
                isDetailedMode = false;
                return;
            }
            if (isOffline)
            {
                // Offline mode ends on its own one minute after the failure that started it,
                // letting web downloads be tried again.
                if (startOffline < DateTime.Now.AddMinutes(-1))
                {
                    isOffline = false;
                }
            }
            if (isOffline)
            {
                isDetailedMode = false;
                return;
            }

            if (FutureZoom > 50 || TileZoomLevel > 8)
            {
                isDetailedMode = true;
                return;
            }

            if (FutureZoom < 40 && TileZoomLevel < 8)
            {
                isDetailedMode = false;
            }
        }

        /// <summary>
        /// Moves the current view a step toward its targets per frame, with the step size scaled by
        /// the time since the previous call.
        /// </summary>
        private void MoveWorld()
        {
            try
            {//When the map is not loadable, the next zoom out level must repeat a downloaded pic so next time the zoom in will use the previous downloaded pic
                if (NeedsScaleDown)
                {
                    FutureZoom /= 1.01f;
                    NeedsScaleDown = false;
                }

                // Detailed mode needs a zoom of at least 4, so the target is raised there.
                if (WorldZoom < 4 && isDetailedMode)
                {
                    FutureZoom = Math.Max(FutureZoom, 4);
                }

                if (TileZoomLevel > 13 && !isDetailedMode)
                {
                    WorldZoom /= 1.1f;
                    FutureZoom = WorldZoom;
                }

                float deltaLat = FutureLat - CenterLat;
                float deltaLng = FutureLng - CenterLng;
                // Takes the shorter way round: a longitude difference of 350 becomes -10.
                if (deltaLng > 180) { deltaLng -= 360.0f; }
                if (deltaLng < -180) { deltaLng += 360.0f; }
                float deltaZoom = FutureZoom - WorldZoom;

                if (deltaZoom != 0 || deltaLat != 0 || deltaLng != 0)
                {
                    // The distance combines degrees of latitude and longitude with the relative
                    // zoom change weighted by MaxAngle. The elapsed time is capped at 250 ms so a
                    // stalled frame cannot cause a large jump.
                    float max = Math.Abs(deltaLat) + Math.Abs(deltaLng) + Math.Abs((FutureZoom / WorldZoom - 1) * MaxAngle);
                    double diff = Math.Min(250, MoveWatch.ElapsedMilliseconds);
                    // Allowed step in degrees for this frame. Example: 10° of latitude to go, no
                    // zoom change, MaxAngle 60, 16 ms elapsed: max is 10, the speed is min(max(30,
                    // 30), 120) = 30 degrees per second, borne is 0.48 and ratio 0.048, so the
                    // centre moves 0.48°.
                    float borne = (float)(Math.Min(Math.Max(max * 3, MaxAngle / 2), MaxAngle * 2) * diff / 1000);
                    float ratio;

                    if (max < borne)
                    {
                        ratio = 1;
                    }
                    else
                    {
                        ratio = borne / max;
                    }

                    CenterLat += deltaLat * ratio;
                    CenterLng += deltaLng * ratio;
                    // While the target is at least twice MaxAngle away, the zoom goes out instead
                    // of toward its target. WorldZoom is divided by 1.2 in place, not below 2
                    // unless it was already under 2: 10 becomes 8.33, 2.2 becomes 2.
                    if (Math.Abs(deltaLat) + Math.Abs(deltaLng) < MaxAngle * 2)
                    {
                        WorldZoom += deltaZoom * ratio;
                    }
                    else
                    {
                        WorldZoom = Math.Min(WorldZoom, Math.Max(WorldZoom /= 1.2f, 2));
                    }
                    shouldDraw = true;
                }
            }
            catch
            {
                Console.WriteLine("Problem while rotating the map");
            }

            if (WorldZoom > 6000)
            {
                WorldZoom = 6000;
                if (FutureZoom > 6000)
                {
                    FutureZoom = 6000;
                }
                shouldDraw = true;
            }

            // Restarted after every step, so the next call measures only its own interval.
            MoveWatch.Restart();
        }

        /// <summary>
        /// Any touch also ends the overlay-refresh wait so PreDraw lets frames through again.
        /// </summary>
        public void HandleTouch(XTouchEvent inTouch)
        {
            switch (inTouch.touchType)
            {
                case XTouchType.Tap:
                    HandleTap((XTouchTapEvent)inTouch);
                    break;
                case XTouchType.DoubleRepeatTap:
                    HandleDoubleRepeatTap((XTouchDoubleRepeatTapEvent)inTouch);
                    break;
                case XTouchType.Pinch:
                    HandlePinch((XTouchPinchEvent)inTouch);
                    break;
                case XTouchType.Drag:
                    HandleDrag((XTouchDragEvent)inTouch);
                    break;
            }
            isRefreshingOverlays = false;
            shouldDraw = true;
        }

        /// <summary>
        /// Places the point whose coordinates (lat1, lng1) are relative to the direction (lat2,
        /// lng2) into world coordinates: the -Z unit vector is rotated by the inverse of the first
        /// rotation, then by the inverse of the second, and unprojected.
        /// </summary>
        private Tuple<float, float> CombineLatLng(float inLat1, float inLng1, float inLat2, float inLng2)
        {
            Matrix4d firstRotation = Matrix4d.Mult(Matrix4d.CreateRotationY(WorldProjection.ToRadiansD(inLng1)),
                                                   Matrix4d.CreateRotationX(-WorldProjection.ToRadiansD(inLat1)));
            firstRotation.Invert();

            Matrix4d secondRotation = Matrix4d.Mult(Matrix4d.CreateRotationY(WorldProjection.ToRadiansD(inLng2)),
                                                    Matrix4d.CreateRotationX(-WorldProjection.ToRadiansD(inLat2)));
            secondRotation.Invert();

            Vector4d combined = Vector4d.Transform(Vector4d.Transform(new Vector4d(0, 0, -1, 1), firstRotation), secondRotation);

            return WorldProjection.Unproject((float)combined.X, (float)combined.Y, (float)combined.Z);
        }

        /// <summary>
        /// Same as CombineLatLng except the second rotation is applied without inversion;
        /// CoordToControl uses it to express a world point relative to the view centre.
        /// </summary>
        private Tuple<float, float> UnCombineLatLng(float inLat1, float inLng1, float inLat2, float inLng2)
        {
            Matrix4d firstRotation = Matrix4d.Mult(Matrix4d.CreateRotationY(WorldProjection.ToRadiansD(inLng1)),
                                                   Matrix4d.CreateRotationX(-WorldProjection.ToRadiansD(inLat1)));
            firstRotation.Invert();

            Matrix4d secondRotation = Matrix4d.Mult(Matrix4d.CreateRotationY(WorldProjection.ToRadiansD(inLng2)),
                                                    Matrix4d.CreateRotationX(-WorldProjection.ToRadiansD(inLat2)));

            Vector4d combined = Vector4d.Transform(Vector4d.Transform(new Vector4d(0, 0, -1, 1), firstRotation), secondRotation);

            return WorldProjection.Unproject((float)combined.X, (float)combined.Y, (float)combined.Z);
        }

        /// <summary>
        /// Takes X as longitude and Y as latitude and writes pixel coordinates back, times factor.
        /// Returns false when the point lies outside the control (tested before scaling) or on the
        /// far side of the globe (positive projected z); X and Y are still overwritten then.
        /// </summary>
        public bool CoordToControl(ref double X, ref double Y, double factor)
        {
            try
            {
                Tuple<float, float> localCoord = UnCombineLatLng((float)Y, (float)X, CenterLat, CenterLng);
                Tuple<float, float, float> projected = WorldProjection.Project(localCoord.Item1, localCoord.Item2);
                float side = Math.Min(ControlWidth, ControlHeight);

                // Screen y grows downward, hence the negated projected y; the point at the view
                // centre lands at the control's middle.
                X = projected.Item1 * (side / 2.0) * WorldZoom + ControlWidth / 2.0;
                Y = -projected.Item2 * (side / 2.0) * WorldZoom + ControlHeight / 2.0;

                if (X < 0 || X > ControlWidth || Y < 0 || Y > ControlHeight)
                {
                    return false;
                }

                X = X * factor;
                Y = Y * factor;

                if (projected.Item3 > 0)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// X and Y are fractions of the control's width and height; on success X becomes the
        /// latitude and Y the longitude, the reverse order of CoordToControl. Returns false when
        /// the point is off the globe.
        /// </summary>
        public bool ControlToCoord(ref double X, ref double Y)
        {
            try
            {
                Tuple<float, float> coord = ScreenToCoord((float)(X * ControlWidth), (float)(Y * ControlHeight));
                X = coord.Item1;
                Y = coord.Item2;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pans so the grabbed point stays under the finger. The start coordinates are recomputed
        /// only when the drag's start position changes, so later events of the same drag reuse
        /// them.
        /// </summary>
        private void HandleDrag(XTouchDragEvent inDrag)
        {
            try
            {
                if (inDrag.X != refX || inDrag.Y != refY)
                {
                    refStart = ScreenToCoord(inDrag.X, inDrag.Y);
                    refX = inDrag.X;
                    refY = inDrag.Y;
                }

                Tuple<float, float> current = ScreenToCoord(inDrag.XEnd, inDrag.YEnd, refStart);
                // Reported point sits 20 density-scaled units above the finger; a DidDrag handler
                // returning true takes the gesture and the map does not pan.
                Tuple<float, float> pointed = ScreenToCoord(inDrag.XEnd, (float)(inDrag.YEnd - 20.0 * ControlDensityFactor));

                if (DidDrag != null && DidDrag(refStart.Item1, refStart.Item2, pointed.Item1, pointed.Item2, WorldZoom, inDrag.Done))
                {
                    return;
                }

                // Mirrors the end point around the start point relative to it: a start latitude of
                // 10 with the end mapping to 12 gives a new centre latitude of 8.
                float newLat = 2 * refStart.Item1 - current.Item1;
                float newLng = 2 * refStart.Item2 - current.Item2;

                if (newLat >= 90) { newLat = 90; }
                if (newLat < -90) { newLat = -90; }
                if (newLng >= 180) { newLng -= 360; }
                if (newLng < -180) { newLng += 360; }

                if (!float.IsNaN(newLat) && !float.IsNaN(newLng))
                {
                    CenterLat = newLat;
                    CenterLng = newLng;
                    FutureLat = CenterLat;
                    FutureLng = CenterLng;
                    lastMove = DateTime.Now;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pinch factors are relative to the gesture's start: the first factor other than 1 stores
        /// the zoom, and later events set zoom to stored zoom × factor, so zoom 4 at factor 1.5
        /// gives 6. Done clears the stored zoom.
        /// </summary>
        private void HandlePinch(XTouchPinchEvent inPinch)
        {
            if (!refPinch.HasValue)
            {
                if (inPinch.Factor == 1)
                {
                    return;
                }
                refPinch = WorldZoom;
            }

            WorldZoom = refPinch.Value * inPinch.Factor;
            FutureZoom = WorldZoom;
            lastMove = DateTime.Now;

            if (inPinch.Done)
            {
                refPinch = null;
            }
        }

        /// <summary>
        /// Zooms by ×3 or +6, whichever is larger (1 becomes 7, 5 becomes 15); ScreenToCoord serves
        /// only to reject taps off the globe, which throw before the zoom changes.
        /// </summary>
        private void HandleDoubleRepeatTap(XTouchDoubleRepeatTapEvent inTouch)
        {
            try
            {
                Tuple<float, float> coord = ScreenToCoord(inTouch.X, inTouch.Y);
                FutureZoom = Math.Max(FutureZoom * 3, FutureZoom + 6);
                lastMove = DateTime.Now;
                Console.WriteLine(coord.ToString());
            }
            catch
            {
                Console.WriteLine("Tapped outside");
            }
        }

        /// <summary>
        /// A DidTap handler returning true consumes the tap; otherwise the view animates to the
        /// tapped point. Taps off the globe only log.
        /// </summary>
        private void HandleTap(XTouchTapEvent inTouch)
        {
            try
            {
                Tuple<float, float> coord = ScreenToCoord(inTouch.X, inTouch.Y);
                if (double.IsNaN(coord.Item1) || double.IsNaN(coord.Item2))
                {
                    throw new Exception("Outside");
                }

                if (DidTap == null || !DidTap(coord.Item1, coord.Item2, WorldZoom))
                {
                    FutureLat = coord.Item1;
                    FutureLng = coord.Item2;
                    lastMove = DateTime.Now;
                    Console.WriteLine(coord.ToString());
                }
            }
            catch
            {
                Console.WriteLine("Tapped outside");
            }
        }

        /// <summary>
        /// Overlays are told to adjust their precision now, and the refresh itself runs on the next
        /// PreDraw.
        /// </summary>
        public void StartRefreshOverlays()
        {
            CheckOverlays();
            shouldRefreshOverlays = true;
            shouldDraw = true;
        }

        public void CheckOverlays()
        {
            foreach (IWorldOverlay anOverlay in Overlays)
            {
                if (anOverlay is IDynamicOverlay)
                {
                    ((IDynamicOverlay)anOverlay).DynamicPrecision();
                }
            }
        }

        /// <summary>
        /// Invalidates every cached overlay tile so RefreshOverlays can regenerate it.
        /// </summary>
        private void InvalidateOverlays()
        {
            List<TileDescription> keys = Tiles.GetKeys().ToList();
            foreach (TileDescription aKey in keys)
            {
                if (!aKey.IsOverlay)
                {
                    continue;
                }

                VisibleTile t = Tiles[aKey];
                if (t == null)
                {
                    continue;
                }

                t.Invalidate();
            }
        }

        /// <summary>
        /// Sorts overlays by GetOrder, invalidates overlay tiles and queues one overlay tile for
        /// every tile drawn, in the overlay type of the current mode; finishDownloads stays true
        /// until LaunchDownloads sees the overlay and file queues empty.
        /// </summary>
        private void RefreshOverlays()
        {
            Overlays = Overlays.OrderBy(t => t.GetOrder()).ToList();
            InvalidateOverlays();
            finishDownloads = false;

            foreach (Tuple<int, int, int> tileToUse in UseFullTiles.Where(t => t.Value).Select(t => t.Key).ToList())
            {
                TileType tt;
                if (isOffline)
                {
                    tt = TileType.VectorOverlay;
                }
                else if(isDetailedMode)
                {
                    tt = TileType.DetailedOverlay;
                }
                else
                {
                    tt = TileType.Overlay;
                }
                    
                downloadsOverlay.Add(new TileDescription()
                {
                    x = tileToUse.Item1,
                    y = tileToUse.Item2,
                    z = tileToUse.Item3,
                    type = tt
                });
            }
            finishDownloads = true;
        }

        /// <summary>
        /// Paints every ITileOverlay covering the tile into the shared canvas and copies the result
        /// into a pooled buffer. With no covering overlay the tile gets no buffer and finalDeltaX
        /// -1, which OpenGLLoadTileInternal reads as "empty overlay".
        /// </summary>
        private void GenerateOverlay(TileDescription tileDesc)
        {
            VisibleTile tileToBind = Tiles[tileDesc];
            if (tileToBind == null)
            {
                return;
            }

            bool tileHasOverlay = false;

            List<IWorldOverlay> overlayToDraw = Overlays.Where(t => t is ITileOverlay).ToList();
            foreach (IWorldOverlay aOverlay in overlayToDraw)
            {
                if (((ITileOverlay)aOverlay).CoversArea(tileDesc))
                {
                    tileHasOverlay = true;
                    break;
                }
            }


            if (!tileHasOverlay)
            {
                tileToBind.buffer = null;
                tileToBind.localDeltaX = -1;
                tileToBind.finalDeltaX = -1;
                tileToBind.localDeltaY = 0;
                tileToBind.finalDeltaY = 0;
                tileToBind.finalScaling = 1;
            }
            else
            {
                if (canvas == null)
                {
                    canvas = NGraphicsHelper.OverlayCanvas(canvasSize);
                }
                else
                {
                    NGraphicsHelper.CleanCanvas(canvas);
                }

                // Each covering overlay's drawing time in milliseconds is passed to SetTime when
                // it is dynamic.
                overlayWatch.Restart();
                foreach (ITileOverlay aOverlay in overlayToDraw)
                {
                    if (aOverlay.CoversArea(tileDesc))
                    {
                        long lastTime = overlayWatch.ElapsedMilliseconds;
                        aOverlay.Draw(canvas, canvasRect, tileDesc);
                        long curTime = overlayWatch.ElapsedMilliseconds;
                        if (aOverlay is IDynamicOverlay)
                        {
                            ((IDynamicOverlay)aOverlay).SetTime(curTime - lastTime);
                        }
                    }
                }

                var newBuffer = new LoadedTileBuffer();
                newBuffer.tileName = tileDesc;
                // Same lock as the other pool users. An empty pool makes Dequeue throw, and the
                // method returns without marking the tile loaded; an index already mapped is
                // overwritten rather than failing.
                lock (AvailableBuffers)
                {
                    newBuffer.openGLBuffer = -1;
                    try
                    {
                        newBuffer.indexInMainBuffer = AvailableBuffers.Dequeue();
                        try
                        {
                            InternalBuffers.Add(newBuffer.indexInMainBuffer, newBuffer);
                        }
                        catch
                        {
                            InternalBuffers[newBuffer.indexInMainBuffer] = newBuffer;
                        }
                    }
                    catch
                    {
                        return;
                    }
                }

                // isLoading makes OpenGLLoadTileInternal skip the buffer while its pixels are
                // copied in.
                newBuffer.isLoading = true;
                tileToBind.localDeltaX = 0.0f;
                tileToBind.localDeltaY = 0.0f;
                tileToBind.finalDeltaX = 0.0f;
                tileToBind.finalDeltaY = 0.0f;
                tileToBind.finalScaling = 1.0f;
                byte[] tempBuffer = TextureBuffer[newBuffer.indexInMainBuffer];
                NGraphicsHelper.GetArray(canvas.GetImage(), tempBuffer);
                newBuffer.isLoading = false;
                tileToBind.buffer = newBuffer;

            }

            // Marks the tile loaded and pushes its buffer to children still borrowing from it.
            tileToBind.isLoaded = true;
            shouldDraw = true;
            tileToBind.isReplacementLoaded = false;
            UpdateChildren(tileToBind);
        }

        /// <summary>
        /// Creates and cleans a cache entry for the tile. When its z exceeds
        /// WorldMapProvider.GetTopZoom for its type, the entry borrows its parent's buffer with a
        /// quadrant transform; GetTileImg on the parent may create the parent's own replacement, so
        /// this recurses up the levels.
        /// </summary>
        private VisibleTile GetReplacementTile(TileDescription tileDesc, bool shouldCertainlyNotDownload)
        {
            VisibleTile aTile = Tiles.Create(tileDesc);
            aTile.Clean();
            aTile.tileName = tileDesc;

            if (WorldMapProvider.GetTopZoom(tileDesc.type) < tileDesc.z)
            {
                Tuple<TileDescription, float, float, float> parameters = GetParentWithDelta(tileDesc);
                VisibleTile parent = GetTileImg(parameters.Item1, false, shouldCertainlyNotDownload);

                aTile.buffer = parent.buffer;
                aTile.localDeltaX = parameters.Item2;
                aTile.localDeltaY = parameters.Item3;
                // Composes quadrant transforms: parent offset 0 and scale 1 with a lower-right
                // child give offset 0.5, 0.5 and scale 0.5; that child's upper-left child gets 0.5
                // + 0.5 × 0 = 0.5 and scale 0.25.
                aTile.finalDeltaX = parent.finalDeltaX + parent.finalScaling * (aTile.localDeltaX);
                aTile.finalDeltaY = parent.finalDeltaY + parent.finalScaling * (aTile.localDeltaY);
                aTile.finalScaling = 0.5f * parent.finalScaling;

                if (parent.isLoaded || parent.isReplacementLoaded)
                {
                    aTile.isReplacementLoaded = true;
                }
            }
            
            return aTile;
        }

        /// <summary>
        /// Finds the parent at z - 1 containing the tile's centre and which half of the parent
        /// texture the centre falls in on each axis, returning offsets of 0 or 0.5 and a constant
        /// scale of 0.5.
        /// </summary>
        private Tuple<TileDescription, float, float, float> GetParentWithDelta(TileDescription tileDesc)
        {
            Tuple<float, float, float, float> bounds = WorldProjection.TileToWorld(tileDesc);

            float lng = (bounds.Item4 + bounds.Item2) / 2;
            float lat = (bounds.Item1 + bounds.Item3) / 2;

            Tuple<int, int> parentTile = WorldProjection.WorldToTile(lng, lat, tileDesc.z - 1);

            Tuple<float, float> texCoord = WorldProjection.WorldToTexture(lng, lat, parentTile.Item1, parentTile.Item2, tileDesc.z - 1, true);
            TileDescription parent = new TileDescription();
            parent.type = tileDesc.type;
            parent.x = parentTile.Item1;
            parent.y = parentTile.Item2;
            parent.z = tileDesc.z - 1;

            return new Tuple<TileDescription, float, float, float>(parent,
                                                                   texCoord.Item1 > 0.5 ? 0.5f : 0f,
                                                                   texCoord.Item2 > 0.5 ? 0.5f : 0f,
                                                                   0.5f);
        }

        /// <summary>
        /// Overlays go to the overlay queue, tiles with a cached or bundled file to the file queue,
        /// all others to the web queue.
        /// </summary>
        private void DownloadImgAsync(TileDescription tileDesc)
        {
            if (tileDesc.IsOverlay)
            {
                downloadsOverlay.Add(tileDesc);
                return;
            }

            if (IsFileAvailable(tileDesc))
            {
                downloadsFile.Add(tileDesc);
                return;
            }

            downloadsWeb.Add(tileDesc);
        }

        /// <summary>
        /// The area folder is the MapCache path under the personal folder with its last segment
        /// renamed to Area. Files are deleted first because the directory is then removed without
        /// recursion; vector tiles are invalidated and downloads restarted afterwards.
        /// </summary>
        public void DeleteArea(String areaName)
        {
            String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MapCache").Replace("MapCache", "Area");

            String[] remainFiles = Directory.GetFiles(path + "/" + areaName);
            foreach (String aRemainFile in remainFiles)
            {
                File.Delete(aRemainFile);
            }

            Directory.Delete(path + "/" + areaName);
            InvalidateVectors();
            LaunchDownloads();

        }

        /// <summary>
        /// Drains a queue on a pool task, one tile at a time; DownloadFromAnySource removes each
        /// tile from its queue, which is what ends the loop.
        /// </summary>
        private Task StartDownloads(ForgettingList<TileDescription> inList)
        {
            return Task.Factory.StartNew(() =>
            {
                while (inList.Count > 0)
                {//It is important to wait for image to be downloaded so that a downloading of the upper level can be launch
                    DownloadFromAnySource(inList.Top()).Wait();
                    shouldDraw = true;
                }
            });
        }

        /// <summary>
        /// Downloads the four children of the tile, then recurses into each child, reusing one
        /// description and restoring x, y and z around each call. From initZ 8 this fetches levels
        /// 9 to 12; from initZ 5 it fetches 6 to 9.
        /// </summary>
        private async Task DownloadDescendents(TileDescription currentTileDesc, int initZ)
        {
            if (stop) return;

            currentTileDesc.z++;

            // Levels below 8 use the Map type, deeper ones DetailedMap, matching the split in
            // DownloadArea and DownloadParents.
            if (currentTileDesc.z < 8)
            {
                currentTileDesc.type = TileType.Map;
            }
            else
            {
                currentTileDesc.type = TileType.DetailedMap;
            }

            int z = currentTileDesc.z;
            int x = currentTileDesc.x * 2;
            int y = currentTileDesc.y * 2;

            currentTileDesc.x = x;currentTileDesc.y = y;
            Task[] parallelTasks = {DownloadToArea(currentTileDesc),null, null, null };
            currentTileDesc.x = x + 1;

            parallelTasks[1] = DownloadToArea(currentTileDesc);

            currentTileDesc.y = y + 1;
            parallelTasks[2] = DownloadToArea(currentTileDesc);

            currentTileDesc.x = x;
            parallelTasks[3] = DownloadToArea(currentTileDesc);

            await Task.WhenAll(parallelTasks);
            // Progress grows by four per group of children against the total estimated in
            // DownloadArea.
            actualProgress += 4;
            AreaDownloadsPage.MoveProgress( actualProgress / (float) maxProgress);

            currentTileDesc.y = y;  currentTileDesc.x = x;
            currentTileDesc.z = z;
            if (currentTileDesc.z < 12 && currentTileDesc.z < initZ + 4)
            {
                await DownloadDescendents(currentTileDesc, initZ);
                currentTileDesc.z = z;
                currentTileDesc.y = y; currentTileDesc.x = x + 1;
                await DownloadDescendents(currentTileDesc, initZ);

                currentTileDesc.z = z;
                currentTileDesc.x = x + 1; currentTileDesc.y = y + 1;
                await DownloadDescendents(currentTileDesc, initZ);

                currentTileDesc.z = z;
                currentTileDesc.x = x; currentTileDesc.y = y + 1;
                await DownloadDescendents(currentTileDesc, initZ);
            }
        }
        private object LaunchDownloadsLock = new object();
        /// <summary>
        /// Starts at most one drain task per queue. While the overlay queue has items the web and
        /// file drains are not started, so overlay regeneration goes first.
        /// </summary>
        private void LaunchDownloads()
        {
            if (downloadsWeb.Count + downloadsFile.Count + downloadsOverlay.Count > 0 || pausedQueue == false)
            {
                Console.WriteLine("Queue : " + downloadsWeb.Count + " / " + downloadsFile.Count + " / " + downloadsOverlay.Count);
            }
            lock (LaunchDownloadsLock)
            {
                if (downloadsOverlay.Count > 0)
                {
                    pausedOverlayQueue = false;
                    pausedQueue = false;
                    if (overlayDownloads == null)
                    {
                        overlayDownloads = StartDownloads(downloadsOverlay);
                        overlayDownloads.ContinueWith(t => { overlayDownloads = null; });
                    }
                }
                else
                {
                    pausedOverlayQueue = true;
                    if (downloadsWeb.Count > 0)
                    {
                        pausedQueue = false;
                        if (webDownloads == null)
                        {
                            webDownloads = StartDownloads(downloadsWeb);
                            webDownloads.ContinueWith(t => { webDownloads = null; });
                        }
                    }

                    if (downloadsFile.Count > 0)
                    {
                        pausedQueue = false;
                        if (fileDownloads == null)
                        {
                            fileDownloads = StartDownloads(downloadsFile);
                            fileDownloads.ContinueWith(t => { fileDownloads = null; });
                        }
                    }
                }

                // All queues empty marks the engine idle, which lets GetTileImg re-queue unloaded
                // tiles it meets while drawing.
                if (downloadsWeb.Count + downloadsFile.Count + downloadsOverlay.Count == 0)
                {
                    pausedQueue = true;
                }

                if (downloadsFile.Count + downloadsOverlay.Count == 0)
                {
                    finishDownloads = false;
                }
            }
        }

        /// <summary>
        /// Reference levels are those kept regardless of use: z 2 for Map and Overlay, z 6 for
        /// DetailedMap; other types have none.
        /// </summary>
        private bool IsReferenceForMode(TileDescription inDescription)
        {
            switch (inDescription.type)
            {
                case TileType.Map :
                case TileType.Overlay :
                    return inDescription.z == 2;
                case TileType.DetailedMap :
                    return inDescription.z == 6;
                default :
                    return false;
            }
        }

        /// <summary>
        /// Map levels bundled with the app count as available without a file check; otherwise the
        /// cached file must exist, with the path built using the last area id in toArea.
        /// </summary>
        private bool IsFileAvailable(TileDescription tileDesc)
        {
            if (tileDesc.IsOverlay)
            {
                return false;
            }

            if (tileDesc.type == TileType.Map && GLDataReader.IsLevelIncluded(tileDesc.z))
            {
                return true;
            }

            return File.Exists(WorldMapProvider.GetTileFullFileName(tileDesc, false, 0, toArea));
        }

        /// <summary>
        /// After a successful download ends offline mode, clears every cached tile's failure flags
        /// so they are tried again; entries that fail on access are skipped.
        /// </summary>
        private void CleanOffline()
        {
            var keys = Tiles.GetKeys().ToList();
            foreach (var aKey in keys)
            {
                try
                {
                    Tiles[aKey].isNotLoadable = false;
                    Tiles[aKey].isSecondTry = false;
                }
                catch
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Estimate for an area download: each drawn tile overlapping the current query adds 4^(12
        /// - z) when z + 4 &gt; 12, otherwise 4^4 = 256 (z 10 adds 16, z 6 adds 256); the total is
        /// multiplied by 50.
        /// </summary>
        public double MapSize
        {
            get
            {
                double totalTiles = 0.0;
                foreach (var aTile in UseFullTiles.Keys.Where(t => UseFullTiles[t]))
                {
                    TileDescription td = new TileDescription
                    {
                        x = aTile.Item1,
                        y = aTile.Item2,
                        z = aTile.Item3,
                        type = TileType.DetailedMap
                    };
                    Tuple<float, float, float, float> tileCoord = WorldProjection.TileToWorld(td);

                    if (IsIn(tileCoord))
                    {
                        //make sure that deep download gives big numbers.
                        if (aTile.Item3 + 4 > 12)
                        {
                            totalTiles += Math.Pow(4, 12 - aTile.Item3);
                        }
                        else
                        {
                            totalTiles += Math.Pow(4, 4);
                        }
                    }
                }
                return totalTiles * 50;
            }
        }

        /// <summary>
        /// Drawn tiles whose bounds overlap the controller's current query rectangle, as (x, y, z).
        /// </summary>
        public List<Tuple<int, int, int>> GetTilesInArea()
        {
            List<Tuple<int, int, int>> fullData = UseFullTiles.Where(t => t.Value).Select(t => t.Key).ToList();
            List<Tuple<int, int, int>> result = new List<Tuple<int, int, int>>();
            foreach (Tuple<int, int, int> aKey in fullData)
            {
                TileDescription td = new TileDescription
                {
                    x = aKey.Item1,
                    y = aKey.Item2,
                    z = aKey.Item3,
                    type = TileType.DetailedMap
                };
                Tuple<float, float, float, float> tileCoord = WorldProjection.TileToWorld(td);

                if (IsIn(tileCoord))
                {
                    result.Add(new Tuple<int, int, int>(td.x, td.y, td.z));
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the area folder, clears the stop flag and estimates maxProgress: for each start
        /// tile, every level from its z to 11 adds 4^(12 - level) when the start z is above 10,
        /// otherwise 64, so a z 7 start adds 5 × 64 = 320. Then start tiles and their descendants
        /// download in parallel, followed by their ancestors.
        /// </summary>
        public async void DownloadArea(AreaDownloadFile areaFile)
        {
            toArea = areaFile.id + "";
            stop = false;
            List<Tuple<int, int, int>> visibleTiles = areaFile.firstTiles;

            List<Task> tasks = new List<Task>();
            foreach (Tuple<int, int, int> tt in visibleTiles)
            {
                TileDescription aTile = new TileDescription()
                {
                    x = tt.Item1,
                    y = tt.Item2,
                    z = tt.Item3,
                    type = TileType.DetailedMap
                };
                for (int z = tt.Item3; z < 12; z++)
                {
                    if (aTile.z > 10)
                    {
                        maxProgress += (int)(Math.Pow(4.0, 12 - z));
                    }
                    else
                    {
                        maxProgress += (int)(Math.Pow(4.0, 3));
                    }
                }
            }

            foreach (Tuple<int, int, int> tt in visibleTiles)
            {
                TileDescription aTile = new TileDescription()
                {
                    x = tt.Item1,
                    y = tt.Item2,
                    z = tt.Item3,
                    type = TileType.DetailedMap
                };
                if (aTile.z < 8)
                {
                    aTile.type = TileType.Map;
                }
                tasks.Add(DownloadTileAndDescendents(aTile));
            }
            await Task.WhenAll(tasks);
            await DownloadParents(visibleTiles);
            AreaDownloadsPage.MoveProgress(1);
        }

        /// <summary>
        /// Walks each tile's ancestors down to z 4 inclusive (a z 6 tile fetches z 5 and z 4),
        /// using Map below level 8; failures are ignored per ancestor, and tiles already on disk
        /// return at once in DownloadToArea.
        /// </summary>
        private async Task DownloadParents(IEnumerable<Tuple<int,int,int>> tilesDown)
        {
            foreach(Tuple<int, int, int> tt in tilesDown)
            {
                TileDescription aTile = new TileDescription()
                {
                    x = tt.Item1,
                    y = tt.Item2,
                    z = tt.Item3,
                };
                TileDescription parent = aTile;
                while (parent.z > 4)
                {
                    parent = new TileDescription()
                    {
                        x = parent.x / 2,
                        y = parent.y / 2,
                        z = parent.z - 1,
                        type = TileType.DetailedMap,
                    };
                    if (parent.z < 8)
                    {
                        parent.type = TileType.Map;
                    }
                    try
                    {
                        await DownloadToArea(parent);
                    }
                    catch (Exception)
                    { 
                    }
                }
            }
        }

        /// <summary>
        /// Failures of the tile or its descendants are swallowed so one bad tile does not stop the
        /// other parallel tasks.
        /// </summary>
        private async Task DownloadTileAndDescendents(TileDescription tileDesc)
        {
            try
            {
                await DownloadToArea(tileDesc);
                await DownloadDescendents(tileDesc, tileDesc.z);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Overlap test between tile bounds (north, west, south, east) and the query's NW and SE
        /// corners; tiles touching only along an edge do not count.
        /// </summary>
        bool IsIn(Tuple<float, float, float, float> tileCoord)
        {
            if (tileCoord.Item3 < GaldeMex.Controller.CurrentQuery.LatitudeNW && tileCoord.Item1 > GaldeMex.Controller.CurrentQuery.LatitudeSE &&
                tileCoord.Item2 < GaldeMex.Controller.CurrentQuery.LongitudeSE && tileCoord.Item4 > GaldeMex.Controller.CurrentQuery.LongitudeNW)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checked on entry by DownloadToArea and DownloadDescendents, so StopProgress lets running
        /// requests finish but starts no new ones.
        /// </summary>
        bool stop = false;
        int maxProgress, actualProgress;
        public void StopProgress()
        {
            stop = true;
        }

        /// <summary>
        /// Area folder id set by DownloadArea and passed into file paths; null elsewhere.
        /// </summary>
        string toArea = null;
        /// <summary>
        /// Fetches one tile into the area folder without loading it into a texture buffer; returns
        /// at once if the file exists, and creates a cache entry first so failure flags have
        /// somewhere to go.
        /// </summary>
        private async Task DownloadToArea(TileDescription tileDesc)
        {
            if (stop)
                return;
            string fileName = WorldMapProvider.GetTileFileName(tileDesc, false, 0, "/");
            string fullPath = WorldMapProvider.GetTileFullFileName(tileDesc, false, 0, toArea);
            if (!File.Exists(fullPath))
            {
                if (tileDesc.type == TileType.Map && GLDataReader.IsLevelIncluded(tileDesc.z))
                {
                    GLDataReader.CopyAssetFile(fileName, fullPath);
                }
            }
            else
            {
                return;
            }
            VisibleTile tileToBind = Tiles[tileDesc];
            if (tileToBind == null)
            {
                GetReplacementTile(tileDesc, true);
            }
            if (!File.Exists(fullPath))
            {
                if (!WorldMapProvider.IsZoomOK(tileDesc))
                {
                    Tiles[tileDesc].isNotLoadable = true;
                }
                else
                {
                    // The millisecond test makes roughly one call in eleven also queue the tile's
                    // nearest available ancestor.
                    if (DateTime.Now.Millisecond % 11 == 0)
                    {
                        GoUp(tileDesc);
                    }
                    try
                    {
                        using (WebClient webClient = new WebClient())
                        {

                            // When two layers must be combined, the first layer goes to a
                            // temporary file and only the composite reaches the final path.
                            string mainCache = WorldMapProvider.MustCombine(tileDesc) ?
                                               WorldMapProvider.GetTileFullFileName(tileDesc, true, 1, toArea) :
                                               fullPath;

                            Task[] myTasks = new Task[2];

                            var urlTile = WorldMapProvider.GetTileFullUrl(tileDesc, 1);

                            myTasks[0] = webClient.DownloadDataTaskAsync(urlTile);

                            // The download races a 10 s delay; if the delay wins the download's
                            // status is not RanToCompletion and the timeout exception is thrown.
                            myTasks[1] = Task.Delay(10000);
                            await Task.WhenAny(myTasks);

                            if (myTasks[0].Status != TaskStatus.RanToCompletion)
                            {
                                throw new Exception("Internal download timeout");
                            }
                            var result = await (Task<Byte[]>)myTasks[0];
                            // Only payloads over 100 bytes are saved, and only a saved download
                            // ends offline mode.
                            if (result.Length > 100)
                            {
                                File.WriteAllBytes(mainCache, result);
                                if (isOffline)
                                {
                                    isOffline = false;
                                    CleanOffline();
                                }
                                Console.WriteLine("Downloaded tile " + fileName);
                            }
                            if (WorldMapProvider.MustCombine(tileDesc))
                            {

                                urlTile = WorldMapProvider.GetTileFullUrl(tileDesc, 2);

                                myTasks[0] = webClient.DownloadDataTaskAsync(urlTile);

                                myTasks[1] = Task.Delay(10000);
                                await Task.WhenAny(myTasks);

                                if (myTasks[0].Status != TaskStatus.RanToCompletion)
                                {
                                    throw new Exception("Internal download timeout");
                                }

                                result = await (Task<Byte[]>)myTasks[0];
                                string overlayCache = WorldMapProvider.GetTileFullFileName(tileDesc, true, 2, toArea);
                                // Second layers over 334 bytes are drawn over the base on a
                                // 256-pixel canvas and saved as PNG; a smaller one leaves the base
                                // file moved into place unchanged.
                                if (result.Length > 334)
                                {
                                    NGraphics.IImageCanvas baseCanvas = NGraphics.Platforms.Current.CreateImageCanvas(new NGraphics.Size(TileTextureSize), 1, true);
                                    IImage baseImg = NGraphics.Platforms.Current.LoadImage(mainCache);
                                    Rect theRect = new Rect(new NGraphics.Point(0, 0), baseCanvas.Size);
                                    baseCanvas.DrawImage(baseImg, theRect, 1);

                                    File.WriteAllBytes(overlayCache, result);
                                    Console.WriteLine("Downloaded tile overlay " + fileName);
                                    IImage overImg = NGraphics.Platforms.Current.LoadImage(overlayCache);
                                    baseCanvas.DrawImage(overImg, theRect, 1);
                                    baseCanvas.GetImage().SaveAsPng(fullPath);
                                }
                                else
                                {
                                    File.Move(mainCache, fullPath);
                                    Console.WriteLine("!Empty overlay " + fileName);
                                }
                                try
                                {
                                    File.Delete(mainCache);
                                    File.Delete(overlayCache);
                                }
                                catch
                                {
                                    ;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The first failure only sets isSecondTry; a second marks the tile not
                        // loadable and starts offline mode for one minute.
                        try
                        {
                            if (!Tiles[tileDesc].isSecondTry)
                            {
                                Tiles[tileDesc].isSecondTry = true;
                            }
                            else
                            {
                                Tiles[tileDesc].isNotLoadable = true;
                                isOffline = true;
                                startOffline = DateTime.Now;
                            }
                        }
                        catch
                        {
                            ;
                        }
                        Console.WriteLine("Download Problem " + e.Message);
                    }
                }

            }
        }

        public string[] GetDownloadedAreas()
        {
            return WorldMapProvider.GetAreaFolders();
        }

        public async void DeleteCache()
        {
            GenerateGLOverlay();
        }

        /// <summary>
        /// Loads one queued tile and always returns true. Overlays are rendered by GenerateOverlay;
        /// map tiles are brought onto disk from an asset, a vector render or the web, then decoded
        /// into a pooled buffer and bound to the cache entry.
        /// </summary>
        private async Task<bool> DownloadFromAnySource(TileDescription tileDesc)
        {
            if (tileDesc.IsOverlay)
            {
                GenerateOverlay(tileDesc);
                downloadsOverlay.Delete(tileDesc);
            }
            else
            {
                string fileName = WorldMapProvider.GetTileFileName(tileDesc, false, 0, "/");
                string fullPath = WorldMapProvider.GetTileFullFileName(tileDesc, false, 0, null);

                if (!File.Exists(fullPath))
                {
                    if (tileDesc.type == TileType.Map && GLDataReader.IsLevelIncluded(tileDesc.z))
                    {
                        GLDataReader.CopyAssetFile(fileName, fullPath);
                    }
                }

                VisibleTile tileToBind = Tiles[tileDesc];
                if (tileToBind == null)
                {
                    GetReplacementTile(tileDesc, true);
                }

                if (!File.Exists(fullPath))
                {
                    // Zoom levels the provider rejects are marked not loadable, leaving the tile
                    // on its replacement.
                    if (!WorldMapProvider.IsZoomOK(tileDesc))
                    {
                        Tiles[tileDesc].isNotLoadable = true;
                    }
                    else if (tileDesc.type == TileType.VectorMap)
                    {
                        VectorTileProvider.Provide(tileDesc, fullPath);
                    }
                    else
                    {
                        // The web is tried only for tiles not already marked not loadable, and
                        // only when online or offline for more than a minute.
                        if (!Tiles[tileDesc].isNotLoadable && (!isOffline || startOffline < DateTime.Now.AddMinutes(-1)))
                        {
                            if (DateTime.Now.Millisecond % 11 == 0)
                            {
                                GoUp(tileDesc);
                            }
                            try
                            {
                                using (WebClient webClient = new WebClient())
                                {

                                    string mainCache = WorldMapProvider.MustCombine(tileDesc) ?
                                                       WorldMapProvider.GetTileFullFileName(tileDesc, true, 1, null) :
                                                       fullPath;

                                    Task[] myTasks = new Task[2];

                                    var urlTile = WorldMapProvider.GetTileFullUrl(tileDesc, 1);

                                    myTasks[0] = webClient.DownloadDataTaskAsync(urlTile);

                                    myTasks[1] = Task.Delay(10000);
                                    await Task.WhenAny(myTasks);

                                    if (myTasks[0].Status != TaskStatus.RanToCompletion)
                                    {
                                        throw new Exception("Internal download timeout");
                                    }
                                    var result = await (Task<Byte[]>)myTasks[0];
                                    if (result.Length > 100)
                                    {
                                        File.WriteAllBytes(mainCache, result);
                                        if (isOffline)
                                        {
                                            isOffline = false;
                                            CleanOffline();
                                        }
                                        Console.WriteLine("Downloaded tile " + fileName);
                                    }
                                    if (WorldMapProvider.MustCombine(tileDesc))
                                    {

                                        urlTile = WorldMapProvider.GetTileFullUrl(tileDesc, 2);

                                        myTasks[0] = webClient.DownloadDataTaskAsync(urlTile);

                                        myTasks[1] = Task.Delay(10000);
                                        await Task.WhenAny(myTasks);

                                        if (myTasks[0].Status != TaskStatus.RanToCompletion)
                                        {
                                            throw new Exception("Internal download timeout");
                                        }

                                        result = await (Task<Byte[]>)myTasks[0];
                                        string overlayCache = WorldMapProvider.GetTileFullFileName(tileDesc, true, 2, null);
                                        if (result.Length > 334)
                                        {
                                            NGraphics.IImageCanvas baseCanvas = NGraphics.Platforms.Current.CreateImageCanvas(new NGraphics.Size(TileTextureSize), 1, true);
                                            NGraphics.IImage baseImg = NGraphics.Platforms.Current.LoadImage(mainCache);
                                            Rect theRect = new Rect(new NGraphics.Point(0, 0), baseCanvas.Size);
                                            baseCanvas.DrawImage(baseImg, theRect, 1);
                                            File.WriteAllBytes(overlayCache, result);
                                            Console.WriteLine("Downloaded tile overlay " + fileName);
                                            IImage overImg = NGraphics.Platforms.Current.LoadImage(overlayCache);
                                            baseCanvas.DrawImage(overImg, theRect, 1);
                                            baseCanvas.GetImage().SaveAsPng(fullPath);
                                        }
                                        else
                                        {
                                            File.Move(mainCache, fullPath);
                                            Console.WriteLine("!Empty overlay " + fileName);
                                        }
                                        try
                                        {
                                            File.Delete(mainCache);
                                            File.Delete(overlayCache);
                                        }
                                        catch
                                        {
                                            ;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                try
                                {
                                    if (!Tiles[tileDesc].isSecondTry)
                                    {
                                        Tiles[tileDesc].isSecondTry = true;
                                    }
                                    else
                                    {
                                        Tiles[tileDesc].isNotLoadable = true;
                                        isOffline = true;
                                        startOffline = DateTime.Now;
                                    }
                                }
                                catch
                                {
                                    ;
                                }
                                Console.WriteLine("Download Problem " + e.Message);
                            }
                        }
                        else if (isOffline)
                        {
                            //If the file cannot be fetched, the tile will simply keep the old one,
                            //even if it was too old.
                            Tiles[tileDesc].isNotLoadable = true;
                            Tiles[tileDesc].isSecondTry = true;
                        }
                    }
                }
                else if (!tileDesc.IsVector && tileDesc.z > 4)
                {
                    // A cached raster tile deeper than z 4 queues its ancestor about once in 31
                    // calls so coarser levels get filled in over time.
                    if (DateTime.Now.Millisecond % 31 == 0)
                    {
                        GoUp(tileDesc);
                    }
                }

                try
                {
                    var img = NGraphics.Platforms.Current.LoadImage(fullPath);
                    if (img != null)
                    {
                        VisibleTile tileToBind2 = Tiles[tileDesc];
                        var newBuffer = new LoadedTileBuffer();
                        newBuffer.tileName = tileDesc;
                        // Shares the AvailableBuffers lock with GenerateOverlay; the download
                        // tasks and the render side both take buffers.
                        lock (AvailableBuffers)
                        {
                            newBuffer.openGLBuffer = -1;
                            newBuffer.indexInMainBuffer = AvailableBuffers.Dequeue();
                            InternalBuffers.Add(newBuffer.indexInMainBuffer, newBuffer);
                        }

                        // isLoading keeps the renderer from uploading the buffer until the pixels
                        // are copied, and the offsets reset to the identity transform because the
                        // tile now has its own texture.
                        newBuffer.isLoading = true;
                        NGraphicsHelper.GetArray(img, TextureBuffer[newBuffer.indexInMainBuffer]);
                        newBuffer.isLoading = false;
                        tileToBind2.localDeltaX = 0.0f;
                        tileToBind2.localDeltaY = 0.0f;
                        tileToBind2.finalDeltaX = 0.0f;
                        tileToBind2.finalDeltaY = 0.0f;
                        tileToBind2.finalScaling = 1.0f;
                        tileToBind2.buffer = newBuffer;
                        UpdateChildren(tileToBind2);
                        tileToBind2.isReplacementLoaded = false;
                        tileToBind2.isLoaded = true;
                    }
                    else
                    {
                        throw new Exception("Undecoded image");
                    }
                }
                catch (Exception e)
                {
                    // Any failure while loading or binding, a failed decode included, deletes the
                    // file so a later call fetches it again; the second failure marks the tile not
                    // loadable, and isLoaded is cleared so replacements keep being drawn.
                    Console.WriteLine("Impossible to load " + fileName + " from cache because " + e.Message);
                    try
                    {
                        File.Delete(fullPath);
                        if (!Tiles[tileDesc].isSecondTry)
                        {
                            Tiles[tileDesc].isSecondTry = true;
                        }
                        else
                        {
                            Tiles[tileDesc].isNotLoadable = true;
                        }
                        Tiles[tileDesc].isLoaded = false;
                    }
                    catch
                    {
                        ;
                    }
                }

                // Removing the tile from both queues is what lets the drain loop in StartDownloads
                // move on.
                downloadsWeb.Delete(tileDesc);
                downloadsFile.Delete(tileDesc);
                shouldDraw = true;
            }

            return true;
        }

        /// <summary>
        /// Pushes this tile's buffer to every cached descendant still unloaded, composing the
        /// quadrant transform at each level, and flags them as partly loaded when this tile has
        /// pixels itself.
        /// </summary>
        private void UpdateChildren(VisibleTile inTile)
        {
            bool childrenWillBePartially = inTile.isLoaded || inTile.isReplacementLoaded;
            foreach (VisibleTile aChild in GetChildren(inTile))
            {
                if (aChild.isLoaded)
                {
                    continue;
                }

                aChild.buffer = inTile.buffer;
                aChild.finalDeltaX = inTile.finalDeltaX + inTile.finalScaling * (aChild.localDeltaX);
                aChild.finalDeltaY = inTile.finalDeltaY + inTile.finalScaling * (aChild.localDeltaY);
                aChild.finalScaling = 0.5f * inTile.finalScaling;
                aChild.isReplacementLoaded = childrenWillBePartially;
                UpdateChildren(aChild);
            }
        }

        /// <summary>
        /// Writes nine floats per vertex to match CreateBuffers: position (x, y, z, 1), the same x,
        /// y, z as the normal since the points lie on the unit sphere, and the texture u, v. The
        /// longitude is taken relative to baseLng so the mesh can be shared across a row.
        /// </summary>
        private void AddPoint(float lat, float lng, int x, int y, float baseLng)
        {
            Tuple<float, float, float> p = WorldProjection.Project(lat, lng - baseLng);
            TileMeshVertexData.data[TileMeshIndex++] = p.Item1;
            TileMeshVertexData.data[TileMeshIndex++] = p.Item2;
            TileMeshVertexData.data[TileMeshIndex++] = p.Item3;
            TileMeshVertexData.data[TileMeshIndex++] = 1.0f;
            TileMeshVertexData.data[TileMeshIndex++] = p.Item1;
            TileMeshVertexData.data[TileMeshIndex++] = p.Item2;
            TileMeshVertexData.data[TileMeshIndex++] = p.Item3;
            Tuple<float, float> ProjTex = WorldProjection.WorldToTexture(lng, lat, x, y, TileZoomLevel, true);
            TileMeshVertexData.data[TileMeshIndex++] = ProjTex.Item1;
            TileMeshVertexData.data[TileMeshIndex++] = ProjTex.Item2;
        }

        /// <summary>
        /// Emits the corners in order 1, 3, 2; with face culling on, this order decides which side
        /// of each triangle is drawn.
        /// </summary>
        private void AddTriangle(float lat1, float lng1, float lat2, float lng2, float lat3, float lng3, int x, int y, float baseLng)
        {
            AddPoint(lat1, lng1, x, y, baseLng);
            AddPoint(lat3, lng3, x, y, baseLng);
            AddPoint(lat2, lng2, x, y, baseLng);
        }

        /// <summary>
        /// A tile is rejected only when all four corners are more than MaxAngle from the view
        /// centre direction.
        /// </summary>
        private bool CheckTileAngle(int x, int y)
        {
            Tuple<float, float, float, float> Coord = WorldProjection.TileToWorld(x, y, TileZoomLevel);

            float maxRAngle = WorldProjection.ToRadians(MaxAngle);

            Vector3 center = WorldProjection.ProjectV(CenterLat, CenterLng);

            if (
                Vector3.CalculateAngle(center, WorldProjection.ProjectV(Coord.Item1, Coord.Item2)) > maxRAngle &&
                Vector3.CalculateAngle(center, WorldProjection.ProjectV(Coord.Item1, Coord.Item4)) > maxRAngle &&
                Vector3.CalculateAngle(center, WorldProjection.ProjectV(Coord.Item3, Coord.Item2)) > maxRAngle &&
                Vector3.CalculateAngle(center, WorldProjection.ProjectV(Coord.Item3, Coord.Item4)) > maxRAngle)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fallback chain: the requested tile, then for a DetailedMap the plain Map tile of the
        /// same coordinates without downloading, then BlankTile; failing map tiles also ask GoUp
        /// for an ancestor.
        /// </summary>
        private void OpenGLLoadTile(VisibleTile inTile, int inTextureUnit)
        {
            if (!OpenGLLoadTileInternal(inTile, inTextureUnit))
            {
                if (inTile != null && inTile.tileName.IsMap)
                {
                    GoUp(inTile.tileName);
                    if (inTile.tileName.type == TileType.DetailedMap)
                    {
                        TileDescription lowerDesc = new TileDescription()
                        {
                            type = TileType.Map,
                            x = inTile.tileName.x,
                            y = inTile.tileName.y,
                            z = inTile.tileName.z
                        };

                        OpenGLLoadTile(GetTileImg(lowerDesc, false, true), inTextureUnit);
                        return;
                    }
                }
                OpenGLLoadTileInternal(BlankTile, inTextureUnit);
            }
        }

        /// <summary>
        /// Returns whether a usable texture is bound on the unit. TexTrans is uploaded before any
        /// check, so a later BlankTile call overwrites it with the identity transform.
        /// </summary>
        private bool OpenGLLoadTileInternal(VisibleTile inTile, int inTextureUnit)
        {
            if (inTile == null)
            {
                return false;
            }

            Vector3 TexTrans = new Vector3(inTile.finalDeltaX, inTile.finalDeltaY, inTile.finalScaling);
            GL.Uniform3(TexTransformUniform[inTextureUnit], ref TexTrans);

            // An empty overlay (see GenerateOverlay) counts as success but binds nothing, leaving
            // the unit's current binding as it is.
            if (inTile.finalDeltaX < 0 && inTile.tileName.IsOverlay)
            {
                return true;
            }

            if (inTile.buffer == null)
            {
                return false;
            }

            if (inTile.buffer.isLoading)
            {
                return false;
            }

            if (!inTile.isLoaded && !inTile.isReplacementLoaded)
            {
                return false;
            }

            // finalScaling below 1/32 means the replacement is magnified more than five levels;
            // with the queues idle nothing better is coming, so the zoom backs off slightly.
            if (inTile.isNotLoadable && inTile.finalScaling < (1f / 32f) && pausedQueue)
            {
                NeedsScaleDown = true;
            }

            int DataBuffer = inTile.buffer.indexInMainBuffer;

            if (DataBuffer == -1)
            {
                return false;
            }

            if (inTextureUnit == 0)
            {
                GL.ActiveTexture(TextureUnit.Texture0);
            }
            else
            {
                GL.ActiveTexture(TextureUnit.Texture1);
            }
            // When the millisecond is a multiple of 11 the buffer's GL texture is released through
            // UnloadOpenGL before the upload check below.
            if (DateTime.Now.Millisecond % 11 == 0)
            {
                inTile.buffer.UnloadOpenGL();
            }
            // Uploads on first use: linear filtering, mirrored repeat on both axes, and the 256 ×
            // 256 RGBA pixels from the pool.
            if (inTile.buffer.openGLBuffer == -1)
            {
                int openGLBuffer = inTile.buffer.AssignOpenGLID();

                GL.BindTexture(TextureTarget.Texture2D, openGLBuffer);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.MirroredRepeat);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.MirroredRepeat);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, TileTextureSize, TileTextureSize, 0, PixelFormat.Rgba, PixelType.UnsignedByte, TextureBuffer[DataBuffer]);
                CheckGLState();
            }
            else
            {
                GL.BindTexture(TextureTarget.Texture2D, inTile.buffer.openGLBuffer);
            }

            return true;
        }

        /// <summary>
        /// Copies all sixteen elements into the cached TileRotation's matrix.
        /// </summary>
        void CopyMatrix(TileRotation to, Matrix4 from)
        {
            to.data.M11 = from.M11;
            to.data.M12 = from.M12;
            to.data.M13 = from.M13;
            to.data.M14 = from.M14;

            to.data.M21 = from.M21;
            to.data.M22 = from.M22;
            to.data.M23 = from.M23;
            to.data.M24 = from.M24;

            to.data.M31 = from.M31;
            to.data.M32 = from.M32;
            to.data.M33 = from.M33;
            to.data.M34 = from.M34;

            to.data.M41 = from.M41;
            to.data.M42 = from.M42;
            to.data.M43 = from.M43;
            to.data.M44 = from.M44;
        }

        /// <summary>
        /// Mesh being built and its write cursor; AddPoint advances the cursor, and GenerateTile
        /// resets it before building and stores it as actualSize after.
        /// </summary>
        TileGeometry TileMeshVertexData;
        int TileMeshIndex;

        /// <summary>
        /// Draws one tile at the current level: sets the luminosity for the mode (1.5 normal, 1.0
        /// detailed, 100 vector), uploads the tile's west-longitude rotation, builds or reuses the
        /// row's mesh, binds base and overlay textures, then streams and draws the mesh.
        /// </summary>
        private void GenerateTile(int inX, int inY, int inZ)
        {
            Tuple<float, float, float, float> Coord = WorldProjection.TileToWorld(inX, inY, inZ);

            Tuple<int, int> GeometryKey = new Tuple<int, int>(inY, inZ);

            TileDescription wantedDescriptor = new TileDescription();
            wantedDescriptor.x = inX;
            wantedDescriptor.y = inY;
            wantedDescriptor.z = inZ;
            wantedDescriptor.type = TileType.Map;

            TileDescription neededOverlay = new TileDescription();
            neededOverlay.x = inX;
            neededOverlay.y = inY;
            neededOverlay.z = inZ;
            neededOverlay.type = TileType.Overlay;

            if (isDetailedMode)
            {
                wantedDescriptor.type = TileType.DetailedMap;
                neededOverlay.type = TileType.DetailedOverlay;
                GL.Uniform1(LuminosityUniform, 1.0f);
            }
            else
            {
                GL.Uniform1(LuminosityUniform, 1.5f);
            }

            if (isOffline)
            {
                wantedDescriptor.type = TileType.VectorMap;
                neededOverlay.type = TileType.VectorOverlay;
                GL.Uniform1(LuminosityUniform, 100f);
            }

            TileRotation tileRotate = TilesRotations[Coord.Item2];
            if (tileRotate == null)
            {
                tileRotate = TilesRotations.Create(Coord.Item2);
                var rotMat = Matrix4.CreateRotationY(-WorldProjection.ToRadians(Coord.Item2));
                CopyMatrix(tileRotate, rotMat);
            }
            GL.UniformMatrix4(LocalTransformUniform, false, ref tileRotate.data);
            TileMeshVertexData = TilesGeometry[GeometryKey];
            if (TileMeshVertexData == null)
            {
                int divi = TileSplitting;
                if (GeometryKey.Item2 > 7) { divi = TileLowSplitting; }
                float deltaLat = (Coord.Item1 - Coord.Item3) / divi;
                float deltaLng = (Coord.Item4 - Coord.Item2) / divi;

                TileMeshVertexData = TilesGeometry.Create(GeometryKey);
                // Holds 54 floats per grid cell plus room for a pole fan: with divi 6 that is 6 ×
                // 9 × 6 × 7 = 2268 floats, of which the grid uses 1944 and a pole fan 162 more.
                int totalSize = 6 * 9 * divi * (divi + 1);
                if ((TileMeshVertexData.data == null) || (TileMeshVertexData.data.Length != totalSize))
                {
                    TileMeshVertexData.data = new float[totalSize];
                }
                TileMeshIndex = 0;



                for (int y = 0; y < divi; y++)
                {
                    for (int x = 0; x < divi; x++)
                    {
                        float lat = Coord.Item3 + y * deltaLat;
                        float lng = Coord.Item2 + x * deltaLng;
                        AddTriangle(lat, lng, lat + deltaLat, lng, lat + deltaLat, lng + deltaLng, inX, inY, Coord.Item2);
                        AddTriangle(lat, lng, lat + deltaLat, lng + deltaLng, lat, lng + deltaLng, inX, inY, Coord.Item2);
                    }
                }

                //Generate Poles
                int tileMaxCount = (1 << TileZoomLevel) - 1;

                // The first and last rows get a fan of divi triangles from their outer edge to
                // latitude ±90, closing the caps.
                if (inY == 0 || inY == tileMaxCount)
                {
                    for (int x = 0; x < divi; x++)
                    {
                        float lat;
                        float pole;
                        float lng = Coord.Item2 + x * deltaLng;

                        //North Pole
                        if (inY == 0)
                        {
                            lat = Coord.Item1;
                            pole = 90;

                            AddTriangle(lat, lng, pole, lng + deltaLng / 2, lat, lng + deltaLng, inX, inY, Coord.Item2);
                        }
                        else
                        {
                            lat = Coord.Item3;
                            pole = -90;

                            AddTriangle(lat, lng, lat, lng + deltaLng, pole, lng + deltaLng / 2, inX, inY, Coord.Item2);
                        }
                    }
                }

                TileMeshVertexData.actualSize = TileMeshIndex;
            }

            // Base texture on unit 0 and overlay on unit 1, both allowed to queue a download.
            OpenGLLoadTile(GetTileImg(wantedDescriptor, true, false), 0);
            OpenGLLoadTile(GetTileImg(neededOverlay, true, false), 1);

            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(TileMeshVertexData.actualSize * sizeof(float)), TileMeshVertexData.data, BufferUsage.StaticDraw);
            GL.Uniform1(AlphaUniform, alpha);
            // Vertex count is floats written divided by the nine floats per vertex.
            GL.DrawArrays(BeginMode.Triangles, 0, TileMeshVertexData.actualSize / 9);
            CheckGLState();
        }

        /// <summary>
        /// Returns the cached tile or a new replacement. Uncached tiles are queued when the caller
        /// asks, when they are on a reference level, or when a file exists, and a tile with a file
        /// builds its replacement without further downloads; cached map tiles are re-queued only
        /// while the queues are idle and the tile is unloaded and not marked failed.
        /// </summary>
        private VisibleTile GetTileImg(TileDescription tileDesc, bool shouldDownload, bool shouldCertainlyNotDownload)
        {
            VisibleTile tileToBind = Tiles[tileDesc];
            if (tileToBind == null)
            {
                if (!shouldCertainlyNotDownload)
                {

                    if (shouldDownload || IsReferenceForMode(tileDesc) || IsFileAvailable(tileDesc))
                    {
                        DownloadImgAsync(tileDesc);
                        if (IsFileAvailable(tileDesc))
                        {
                            shouldCertainlyNotDownload = true;
                        }
                    }
                }

                tileToBind = GetReplacementTile(tileDesc, shouldCertainlyNotDownload);
            }
            else
            {
                if (tileDesc.IsMap)
                {
                    if (pausedQueue && !tileToBind.isLoaded && !tileToBind.isNotLoadable && (shouldDownload || IsReferenceForMode(tileDesc) || IsFileAvailable(tileDesc)))
                    {
                        DownloadImgAsync(tileToBind.tileName);
                    }
                }
                else if (shouldDownload && !tileToBind.isLoaded && !tileToBind.isNotLoadable)
                {
                    DownloadImgAsync(tileToBind.tileName);
                }
            }

            return tileToBind;
        }

        /// <summary>
        /// Recomputes the tile set only when the view changed since the last generation, trying the
        /// grid first and the flood walk second, then draws every tile marked true.
        /// </summary>
        private void GenerateEarth()
        {
            if (GeneratedLat != CenterLat || GeneratedLng != CenterLng || GeneratedZoom != WorldZoom)
            {
                GeneratedLat = CenterLat;
                GeneratedLng = CenterLng;
                GeneratedZoom = WorldZoom;

                mode = "Grid";
                UseFullTiles = new ConcurrentDictionary<Tuple<int, int, int>, bool>();
                if (!GridGeneration())
                {
                    mode = "Walk";
                    WalkGeneration();
                }

                if (isDetailedMode)
                {
                    mode += " Detailed";
                }
            }

            var todo = UseFullTiles.Keys.Where(t => UseFullTiles[t]);
            // Same 1 << (15 - level) scale as CheckIfDeletable: at level 10 it is 32, so tile x
            // 500 maps to 16000.
            double power = 1 << 15 - TileZoomLevel;

            double minX = todo.Select(t => t.Item1).Min() * power;
            double maxX = todo.Select(t => t.Item1).Max() * power;
            double minY = todo.Select(t => t.Item2).Min() * power;
            double maxY = todo.Select(t => t.Item2).Max() * power;

            UsefullBounds = new Tuple<double, double, double, double>(minX, maxX, minY, maxY);

            foreach (Tuple<int, int, int> aKey in todo)
            {
                GenerateTile(aKey.Item1, aKey.Item2, aKey.Item3);
            }

            String newLog = mode +
                            " Zoom = " + WorldZoom +
                            " ZoomLevel = " + TileZoomLevel +
                            " Tiles = " + todo.Count() +
                            " Visible Angle = " + MinAngle.ToString("0.0") + " - " + MaxAngle.ToString("0.0");

            if (newLog != lastLog)
            {
                lastLog = newLog;
            }
        }

        /// <summary>
        /// Number of tile columns spanned by one screen row at the current level, at least 1.
        /// </summary>
        private float GetTileCount(float y)
        {
            Tuple<float, float> left = ScreenToCoord(0, y);
            Tuple<float, float> right = ScreenToCoord(ControlWidth, y);
            float xLeft = WorldProjection.WorldToTileTex(left, TileZoomLevel).Item1;
            float xRight = WorldProjection.WorldToTileTex(right, TileZoomLevel).Item1;
            return Math.Max(Math.Abs(xLeft - xRight), 1);
        }

        private float GetTileCount()
        {
            float res = 0;

            for (float y = 0; y <= ControlHeight; y += (ControlHeight / 2))
            {
                float current = GetTileCount(y);
                if (res < current)
                {
                    res = current;
                }
            }

            return res;
        }

        /// <summary>
        /// Largest number of control pixels per tile column over the top, middle and bottom rows.
        /// </summary>
        private double GetResolution()
        {
            double res = 0;

            for (float y = 0; y <= ControlHeight; y += (ControlHeight / 2))
            {
                float current = ControlWidth / GetTileCount(y);
                if (res < current)
                {
                    res = current;
                }
            }

            return res;
        }

        /// <summary>
        /// Fails and defers to WalkGeneration when the view reaches within 85° of a pole, capping
        /// the zoom target at 5 there.
        /// </summary>
        private bool GridGeneration()
        {
            if (Math.Abs(CenterLat) + MaxAngle > 85)
            {
                if (WorldZoom > 5)
                {
                    FutureZoom = 5;
                }
                return false;
            }
            double mapSizeCoef = (Math.Abs(CenterLat) + 50) * 0.00239583;
            double screenCoef = ControlWidth * ControlHeight * 0.9;
            double screenZoomDiff = Math.Log(1000 * 750 / screenCoef, 2);

            // Example: latitude 0 gives mapSizeCoef ≈ 0.1198; a 1000 × 833 control makes
            // screenZoomDiff ≈ 0; zoom 4 gives log2(4 / 0.1198) + 2 ≈ 7.06, so level 7.
            TileZoomLevel = (int)Math.Floor(Math.Log(WorldZoom / mapSizeCoef, 2) + 2 - screenZoomDiff);
            if (TileZoomLevel < 3) { TileZoomLevel = 3; }
            if (TileZoomLevel > 12) { TileZoomLevel = 12; }
            UseFullTiles.Clear();
            if (!GridGenerateSubTile(0, ControlWidth, 0, ControlHeight, 1))
            {
                return false;
            }
            // Too many tiles: retry one level coarser until under MaxVisibleTiles, failing below
            // level 3.
            while (UseFullTiles.Count >= MaxVisibleTiles)
            {
                UseFullTiles.Clear();
                TileZoomLevel--;
                if (TileZoomLevel < 3)
                {
                    return false;
                }
                if (!GridGenerateSubTile(0, ControlWidth, 0, ControlHeight, 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// First entry wins, so a tile already stored as false is never turned to true here.
        /// </summary>
        private void TryAddTile(Tuple<int, int, int> inDesc)
        {
            if (UseFullTiles.ContainsKey(inDesc))
            {
                return;
            }
            UseFullTiles.TryAdd(inDesc, true);
        }

        /// <summary>
        /// Splits the screen rectangle until its corners fall in tiles at most one apart on each
        /// axis, then adds the corner tiles and the edge combinations between them. Adding stops at
        /// MaxVisibleTiles; depth over 10, reversed tile order or a corner off the globe
        /// (ScreenToCoord throws) fails the whole grid.
        /// </summary>
        private bool GridGenerateSubTile(float minX, float maxX, float minY, float maxY, int depth)
        {
            try
            {
                if (UseFullTiles.Count >= MaxVisibleTiles)
                {
                    return true;
                }

                if (depth > 10)
                {
                    return false;
                }

                Tuple<int, int> t0 = WorldProjection.WorldToTile(ScreenToCoord(minX, minY), TileZoomLevel);
                Tuple<int, int> t1 = WorldProjection.WorldToTile(ScreenToCoord(maxX, minY), TileZoomLevel);
                Tuple<int, int> t2 = WorldProjection.WorldToTile(ScreenToCoord(minX, maxY), TileZoomLevel);
                Tuple<int, int> t3 = WorldProjection.WorldToTile(ScreenToCoord(maxX, maxY), TileZoomLevel);

                // A top row below the bottom row, or a left column right of the right one (as
                // across ±180), cannot be covered by this split.
                if (t0.Item2 > t2.Item2)
                {
                    return false;
                }

                if (t0.Item1 > t1.Item1)
                {
                    return false;
                }

                if (Math.Abs(t0.Item2 - t2.Item2) > 1)
                {
                    float midHeight = (minY + maxY) / 2;

                    return GridGenerateSubTile(minX, maxX, minY, midHeight, depth + 1) &&
                           GridGenerateSubTile(minX, maxX, midHeight, maxY, depth + 1);
                }

                if (Math.Abs(t0.Item1 - t1.Item1) > 1 ||
                    Math.Abs(t2.Item1 - t3.Item1) > 1)
                {
                    float midWidth = (minX + maxX) / 2;

                    return GridGenerateSubTile(minX, midWidth, minY, maxY, depth + 1) &&
                           GridGenerateSubTile(midWidth, maxX, minY, maxY, depth + 1);
                }

                TryAddTile(new Tuple<int, int, int>(t0.Item1, t0.Item2, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(t1.Item1, t1.Item2, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(t2.Item1, t2.Item2, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(t3.Item1, t3.Item2, TileZoomLevel));

                int minTileX = Math.Min(t0.Item1, t2.Item1);
                int maxTileX = Math.Max(t1.Item1, t3.Item1);

                TryAddTile(new Tuple<int, int, int>(minTileX, t0.Item2, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(minTileX, t2.Item2, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(maxTileX, t1.Item2, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(maxTileX, t3.Item2, TileZoomLevel));

                int minTileY = Math.Min(t0.Item2, t1.Item2);
                int maxTileY = Math.Max(t2.Item2, t3.Item2);

                TryAddTile(new Tuple<int, int, int>(t0.Item1, minTileY, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(t1.Item1, minTileY, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(t2.Item1, maxTileY, TileZoomLevel));
                TryAddTile(new Tuple<int, int, int>(t3.Item1, maxTileY, TileZoomLevel));
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a control pixel to latitude and longitude. The pixel is normalised to -1..1 with y
        /// up, divided by the aspect ratio and zoom, and rejected outside ±1 on either axis; it is
        /// then unprojected and combined with the view centre, or with inRef during a drag.
        /// </summary>
        Tuple<float, float> ScreenToCoord(float X, float Y, Tuple<float, float> inRef = null)
        {

            float latOnScreen = -(Y / (ControlHeight / 2) - 1) / EffectiveVertRatio / WorldZoom;
            if (latOnScreen > 1 || latOnScreen < -1 || double.IsNaN(latOnScreen))
            {
                throw new Exception("Out of view");
            }

            float lngOnScreen = ((X / (ControlWidth / 2) - 1)) / EffectiveHorizRatio / WorldZoom;
            if (lngOnScreen > 1 || lngOnScreen < -1 || double.IsNaN(lngOnScreen))
            {
                throw new Exception("Out of view");
            }

            Tuple<float, float> location = WorldProjection.Unproject(lngOnScreen, latOnScreen, -1.0f);

            // A point inside ±1 on each axis can still be outside the disc, which Unproject
            // reports as NaN.
            if (double.IsNaN(location.Item1) || double.IsNaN(location.Item2))
            {
                throw new Exception("Out of view");
            }

            if (inRef == null)
            {
                return CombineLatLng(location.Item1, location.Item2, CenterLat, CenterLng);
            }
            else
            {
                return CombineLatLng(location.Item1, location.Item2, inRef.Item1, inRef.Item2);
            }
        }

        /// <summary>
        /// Floods from the centre tile and adjusts the level: over 50 accepted tiles go one
        /// coarser, 25 or fewer go one finer until more than 25 have been seen once. Example: level
        /// 5 gives 10, level 6 gives 60, back to 5 gives 10 again and the search stops at 5. The
        /// level stays within 3 to 12.
        /// </summary>
        private void WalkGeneration()
        {
            bool done = false;
            bool allTileFound = false;
            do
            {
                UseFullTiles.Clear();
                Tuple<int, int> current = WorldProjection.WorldToTile(CenterLng, CenterLat, TileZoomLevel);
                WalkGenerateSubTile(current.Item1, current.Item2);
                int tileCount = UseFullTiles.Values.Where(t => t).Count();
                if (tileCount > 25)
                {
                    allTileFound = true;
                }
                if (tileCount > MaxVisibleTiles)
                {
                    TileZoomLevel--;
                }
                else if (!allTileFound)
                {
                    TileZoomLevel++;
                }
                else
                {
                    done = true;
                }
                if (TileZoomLevel <= 2)
                {
                    TileZoomLevel = 3;
                    done = true;
                }
                if (TileZoomLevel > 12)
                {
                    TileZoomLevel = 12;
                    done = true;
                }
            }
            while (!done);
        }

        /// <summary>
        /// Flood fill over tiles within MaxAngle. x wraps around the globe; crossing a pole moves
        /// half way round to the same edge row (side 8: x 1, y -1 becomes x 5, y 0). Rejected tiles
        /// are stored as false so they are not tested again.
        /// </summary>
        private void WalkGenerateSubTile(int x, int y)
        {
            Tuple<int, int, int> currentPair = new Tuple<int, int, int>(x, y, TileZoomLevel);

            int side = 1 << TileZoomLevel;
            if (x >= side) { WalkGenerateSubTile(x - side, y); return; }
            if (x < 0) { WalkGenerateSubTile(x + side, y); return; }
            if (y >= side) { WalkGenerateSubTile((x + side / 2) % side, y - 1); return; }
            if (y < 0) { WalkGenerateSubTile((x + side / 2) % side, y + 1); return; }
            if (UseFullTiles.ContainsKey(currentPair)) { return; }

            if (CheckTileAngle(x, y))
            {
                UseFullTiles.TryAdd(currentPair, true);
                WalkGenerateSubTile(x + 1, y);
                WalkGenerateSubTile(x - 1, y);
                WalkGenerateSubTile(x, y + 1);
                WalkGenerateSubTile(x, y - 1);
            }
            else
            {
                UseFullTiles.TryAdd(currentPair, false);
            }
        }

        /// <summary>
        /// Queues the nearest ancestor that is a file or a reference tile, climbing past others,
        /// unless the current tile is already loaded or marked not loadable; does nothing while
        /// isFullyLoaded or with more than five file loads queued.
        /// </summary>
        private void GoUp(TileDescription tileDesc)
        {
            if (isFullyLoaded || downloadsFile.Count > 5)
            {
                return;
            }

            if (WorldMapProvider.GetTopZoom(tileDesc.type) < tileDesc.z)
            {
                Tuple<TileDescription, float, float, float> parameters = GetParentWithDelta(tileDesc);

                if (!IsFileAvailable(parameters.Item1) && !IsReferenceForMode(parameters.Item1))
                {
                    GoUp(parameters.Item1);
                }
                else
                {
                    VisibleTile alreadyLoaded = Tiles[tileDesc];
                    if (alreadyLoaded == null || (!alreadyLoaded.isLoaded && !alreadyLoaded.isNotLoadable))
                    {
                        DownloadImgAsync(parameters.Item1);
                        Console.WriteLine("Downloading up " + parameters.Item1.z);
                    }
                }
            }
        }

        double GeneratedLat = 1000, GeneratedLng = 1000;

        /// <summary>
        /// Computes aspect ratios and visible angles, then uploads the globe transform (zoom scale,
        /// longitude then latitude rotation) and the viewport scale.
        /// </summary>
        private void RotateWorld()
        {
            if (VerticalRatio > 1)
            {
                EffectiveVertRatio = 1 / VerticalRatio;
                EffectiveHorizRatio = 1;
            }
            else
            {
                EffectiveVertRatio = 1;
                EffectiveHorizRatio = 1 * VerticalRatio;
            }

            // MaxAngle = asin(min(1, 1.2 × max(r, 1/r) / zoom)) in degrees: ratio 1 at zoom 1
            // gives 90°, at zoom 2.4 gives 30°; MinAngle uses 1 / zoom alone.
            MaxAngle = WorldProjection.ToDegrees((float)Math.Asin(Math.Min(1.0, Math.Max(1.2 * VerticalRatio, 1.2 / VerticalRatio) / WorldZoom)));
            MinAngle = WorldProjection.ToDegrees((float)Math.Asin(Math.Min(1.0, 1.0 / WorldZoom)));

            Matrix4d tileMatrix = Matrix4d.Mult(
                                      Matrix4d.Mult(
                                          Matrix4d.Scale(WorldZoom, WorldZoom, WorldZoom),
                                             Matrix4d.CreateRotationY(WorldProjection.ToRadiansD(CenterLng))),
                                       Matrix4d.CreateRotationX(WorldProjection.ToRadiansD(-CenterLat)));

            Matrix4 res = new Matrix4((float)tileMatrix.M11, (float)tileMatrix.M12, (float)tileMatrix.M13, (float)tileMatrix.M14,
                                      (float)tileMatrix.M21, (float)tileMatrix.M22, (float)tileMatrix.M23, (float)tileMatrix.M24,
                                      (float)tileMatrix.M31, (float)tileMatrix.M32, (float)tileMatrix.M33, (float)tileMatrix.M34,
                                      (float)tileMatrix.M41, (float)tileMatrix.M42, (float)tileMatrix.M43, (float)tileMatrix.M44);

            Matrix4 viewPort = Matrix4.Scale(EffectiveHorizRatio, EffectiveVertRatio, 0.1f / WorldZoom);

            GL.UniformMatrix4(TransformUniform, false, ref res);
            GL.UniformMatrix4(ViewPortUniform, false, ref viewPort);
        }

        /// <summary>
        /// Depth testing and face culling stay on for all drawing, which is why AddTriangle's
        /// vertex order matters.
        /// </summary>
        private void GLSetup()
        {
            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.CullFace);
        }

        /// <summary>
        /// One array buffer serves every draw call; each vertex is nine floats: attribute 0 takes
        /// four at offset 0, attribute 1 three at offset 4, attribute 2 two at offset 7.
        /// </summary>
        private void CreateBuffers()
        {
            GL.GenBuffers(1, out BufferID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, BufferID);
            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Float, false, 9 * sizeof(float), 0 * sizeof(float));
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, 9 * sizeof(float), 4 * sizeof(float));
            GL.EnableVertexAttribArray(2);
            GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, false, 9 * sizeof(float), 7 * sizeof(float));
        }


        /// <summary>
        /// Compiles one shader; on failure logs the info log when there is one, deletes the shader
        /// and throws.
        /// </summary>
        private int LoadShader(All type, string source)
        {
            int shader = GL.CreateShader(type);
            if (shader == 0)
            {
                throw new InvalidOperationException("Unable to create shader");
            }
            int length = 0;
            GL.ShaderSource(shader, 1, new string[] { source }, (int[])null);
            GL.CompileShader(shader);
            int compiled = 0;
            GL.GetShader(shader, All.CompileStatus, out compiled);
            if (compiled == 0)
            {
                length = 0;
                GL.GetShader(shader, All.InfoLogLength, out length);
                if (length > 0)
                {
                    var logStr = new System.Text.StringBuilder(length);
                    GL.GetShaderInfoLog(shader, length, out length, logStr);
                    Console.WriteLine("Couldn't compile shader: " + logStr);
                }
                GL.DeleteShader(shader);
                throw new InvalidOperationException("Unable to compile shader of type : " + type.ToString());
            }

            return shader;
        }

        private void PrepareShaderProgram()
        {
            string vertexShader = GLDataReader.ReadFile("vertexshader.glsl");
            string fragmentShader = GLDataReader.ReadFile("fragmentshader.glsl");

            int VertexShader = LoadShader(All.VertexShader, vertexShader);
            int FragmentShader = LoadShader(All.FragmentShader, fragmentShader);

            int locShaderProgram = GL.CreateProgram();
            if (locShaderProgram == 0)
            {
                throw new InvalidOperationException("Unable to create program");
            }
            GL.AttachShader(locShaderProgram, VertexShader);
            GL.AttachShader(locShaderProgram, FragmentShader);
            // Attribute locations take effect only if bound before linking; they match the indices
            // set up in CreateBuffers.
            GL.BindAttribLocation(locShaderProgram, 0, "iPosition");
            GL.BindAttribLocation(locShaderProgram, 1, "iNormal");
            GL.BindAttribLocation(locShaderProgram, 2, "iTexCoord");
            GL.LinkProgram(locShaderProgram);
            int linked = 0;
            GL.GetProgram(locShaderProgram, All.LinkStatus, out linked);
            if (linked == 0)
            {
                int length = 0;
                GL.GetProgram(locShaderProgram, All.InfoLogLength, out length);
                if (length > 0)
                {
                    var logStr = new System.Text.StringBuilder(length);
                    GL.GetProgramInfoLog(locShaderProgram, length, out length, logStr);
                    Console.WriteLine("Couldn't link program: " + logStr);
                }
                GL.DeleteProgram(locShaderProgram);
                throw new InvalidOperationException("Unable to link program");
            }
            else
            {
                GL.UseProgram(locShaderProgram);
                CheckGLState();

                int textureSampler, overlaySampler;
                textureSampler = GL.GetUniformLocation(locShaderProgram, "sTexture");
                overlaySampler = GL.GetUniformLocation(locShaderProgram, "oTexture");
                TransformUniform = GL.GetUniformLocation(locShaderProgram, "TransformMatrix");
                ViewPortUniform = GL.GetUniformLocation(locShaderProgram, "ViewPortMatrix");
                LocalTransformUniform = GL.GetUniformLocation(locShaderProgram, "LocalMatrix");
                LuminosityUniform = GL.GetUniformLocation(locShaderProgram, "Luminosity");
                AlphaUniform = GL.GetUniformLocation(locShaderProgram, "Alpha");
                ForceColorUniform = GL.GetUniformLocation(locShaderProgram, "ForceColor");
                TexTransformUniform[0] = GL.GetUniformLocation(locShaderProgram, "TexTrans");
                TexTransformUniform[1] = GL.GetUniformLocation(locShaderProgram, "OverTrans");
                CheckGLState();
                // Sampler sTexture reads unit 0 and oTexture unit 1, matching the units used in
                // OpenGLLoadTileInternal.
                GL.Uniform1(textureSampler, 0);
                GL.Uniform1(overlaySampler, 1);
                CheckGLState();

                // Generates 96 texture names into AvailableOpenGlBuffers while the program is
                // current.
                for (int i = 0; i < 96; i++)
                {
                    int texture;
                    GL.GenTextures(1, out texture);
                    CheckGLState();
                    AvailableOpenGlBuffers.Enqueue(texture);
                }
            }
        }

        /// <summary>
        /// Turns any pending GL error into an exception; inside Draw that abandons the rest of the
        /// frame.
        /// </summary>
        private void CheckGLState()
        {
            if (GL.GetError() != ErrorCode.NoError)
            {
                throw new Exception("GL Error");
            }
        }
    }
}
