/*
 * Defines the overlay contracts for the world view. Every IWorldOverlay reports a draw order.
 * Global overlays either paint into a canvas rectangle or return GL objects. Tile overlays are
 * first asked whether they cover a tile before drawing into it. IDynamicOverlay stands apart and
 * takes a time value.
 */
using System.Collections.Generic;
using NGraphics;

namespace GLWorldView
{
    public enum TileType
    {
        Map,
        Overlay,
        DetailedMap,
        DetailedOverlay,
        Sat,
        VectorMap,
        VectorOverlay
    }

    public interface IWorldOverlay
    {
        int GetOrder();
    }

    public interface IGlobalOverlay : IWorldOverlay
    {
        bool Draw(ICanvas canvas, Rect area, WorldEngine engine, double zoom, bool isDetailed, bool isVector, double factor);
    }

    public interface IGlobalGLOverlay : IWorldOverlay
    {
        List<GlobalGLObject> Draw(WorldEngine engine, double zoom, bool isDetailed, bool isVector);
    }

    public interface ITileOverlay : IWorldOverlay
    {
        bool CoversArea(TileDescription description);
        void Draw(ICanvas canvas, Rect area, TileDescription description);
    }

    public interface IDynamicOverlay
    {
        void SetTime(long duration);
        bool DynamicPrecision();
    }
}
