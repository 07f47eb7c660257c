/*
 * Renders a 256-pixel land/sea raster tile as a PNG from polygons packed in per-tile data files.
 * Provide holds a lock and runs a fixed sequence over shared static state. GetReference picks the
 * ancestor tile whose file is read and sets the offset and scale that map its coordinates onto the
 * requested tile. SimplifyPolys fills polygons from that file, dropping points by detail level,
 * and GeneratePath turns them into lastPath. The path is then filled with earthColor over a
 * seaColor background and saved, and any exception in these steps is caught and printed.
 */
using GLData;
using NGraphics;
using NGraphicsExt;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GLWorldView
{
    public static class VectorTileProvider
    {
        /// <summary>
        /// Created on the first Provide call and reused for every later tile, always under
        /// providerLock.
        /// </summary>
        private static IImageCanvas reusableCanvas = null;

        /// <summary>
        /// An ancestor pixel coordinate c maps to (c - offsetX) / scale on the requested tile, and
        /// likewise for y.
        /// </summary>
        private static double offsetX = 0;
        private static double offsetY = 0;
        private static double scale = 1;

        internal static Color earthColor;
        internal static Color seaColor;

        private static TileDescription reference;

        private static List<Tuple<List<double>, List<double>>> polygons = new List<Tuple<List<double>, List<double>>>();

        private static List<PathOp> lastPath;

        private static object providerLock = new object();

        private static Color drawingColor = new Color(1.0, 0.5);

        /// <summary>
        /// Walks up from the tile to zoom 4, or to zoom 0 for tiles below zoom 4. Each step halves
        /// the offsets and scale, then adds 128 for an odd x or y, so the offsets end as the tile's
        /// origin in the ancestor's 256-pixel square. For example, a zoom 5 tile with odd x and
        /// even y gives offsetX 128, offsetY 0 and scale 0.5, so ancestor x from 128 to 256 maps to
        /// 0 to 256.
        /// </summary>
        private static void GetReference(TileDescription tileDesc, string fullPath)
        {
            offsetX = 0;
            offsetY = 0;
            scale = 1;

            reference = tileDesc.AsMap();

            int minZ = 4;

            if (tileDesc.z < 4)
            {
                minZ = 0;
            }

            while (reference.z > minZ)
            {
                offsetX /= 2;
                offsetY /= 2;
                scale /= 2;

                if (reference.x % 2 == 1)
                {
                    offsetX += 128;
                }

                if (reference.y % 2 == 1)
                {
                    offsetY += 128;
                }

                reference = reference.GetParent();
            }

        }

        /// <summary>
        /// Outline alpha is (z - 3) / 20, capped at 1; zoom 13 gives 0.5, and zoom 3 or lower gives
        /// 0 or less.
        /// </summary>
        private static void DrawBorder(IImageCanvas canvas, TileDescription tileDesc, Color color)
        {
            canvas.DrawPath(lastPath, new Pen(color.WithAlpha(Math.Min(1, (tileDesc.z - 3) / 20.0)), 1), null);
        }

        public static void Provide(TileDescription tileDesc, string fullPath)
        {
            // The whole build runs under the lock because the canvas, polygons, path and offsets
            // are static and shared between calls.
            lock (providerLock)
            {
                if (reusableCanvas == null)
                {
                    reusableCanvas = NGraphicsHelper.OverlayCanvas(new Size(256));
                }
                try
                {
                    // The reused canvas is wiped and refilled with sea before each tile.
                    NGraphicsHelper.CleanCanvas(reusableCanvas);

                    reusableCanvas.DrawRectangle(new Rect(reusableCanvas.Size), Size.Zero, null, new SolidBrush(seaColor));

                    GetReference(tileDesc, fullPath);

                    SimplifyPolys("gshhs", tileDesc);

                    GeneratePath(true);

                    reusableCanvas.DrawPath(lastPath, new Pen(Colors.Black.WithAlpha(0.4), 1), new SolidBrush(earthColor));

                    reusableCanvas.GetImage().SaveAsPng(fullPath);
                }
                catch (Exception)
                {
                    Console.WriteLine("Error in generating tile.");
                }
            }
        }

        /// <summary>
        /// True when all three points lie beyond the same edge of the 0..256 square, with the outer
        /// two needing to be at least one pixel further out.
        /// </summary>
        private static bool MiddleUnused(double p1x, double p2x, double p3x, double p1y, double p2y, double p3y)
        {
            if (p1x < -1 && p2x < 0 && p3x < -1)
            {
                return true;
            }

            if (p1x > 257 && p2x > 256 && p3x > 257)
            {
                return true;
            }

            if (p1y < -1 && p2y < 0 && p3y < -1)
            {
                return true;
            }

            if (p1y > 257 && p2y > 256 && p3y > 257)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each record is a minimum-level byte, a UInt32 point count and four packed coordinates
        /// (minX, minY, maxX, maxY), followed by count points of 7 bytes each. Reading stops at the
        /// end of the stream, or after the first record whose level exceeds the tile zoom; that
        /// record is skipped and later ones are never read.
        /// </summary>
        private static void SimplifyPolys(string folder, TileDescription tileDesc)
        {
            polygons.Clear();
            using (Stream stream = GLDataReader.ReadPackageStream(folder + "/" + reference.z + "-" + reference.x + "-" + reference.y + ".dat"))
            using (BinaryReader br = new BinaryReader(stream))
            {
                byte curMinLevel = 0;

                while (curMinLevel <= tileDesc.z)
                {
                    try
                    {
                        curMinLevel = br.ReadByte();
                        int count = (int)br.ReadUInt32();
                        double minX = (GetCoord(br) * 256 - offsetX) / scale;
                        double minY = (GetCoord(br) * 256 - offsetY) / scale;
                        double maxX = (GetCoord(br) * 256 - offsetX) / scale;
                        double maxY = (GetCoord(br) * 256 - offsetY) / scale;

                        // The whole polygon is skipped when its level is above the zoom or its box
                        // lies fully outside the 0..256 tile.
                        if (curMinLevel > tileDesc.z || minX > 256 || minY > 256 || maxX < 0 || maxY < 0)
                        {
                            SkipPoly(count, br);
                        }
                        else
                        {
                            Tuple<List<double>, List<double>> poly = new Tuple<List<double>, List<double>>(new List<double>(), new List<double>());
                            for (int i = 0; i < count; i++)
                            {
                                bool addPoint = false;
                                byte pointLevel = GetLevel(br);

                                ushort nextSame;

                                // Coordinates are always read, so the stream stays aligned even
                                // for points that are not kept.
                                if (pointLevel <= tileDesc.z)
                                {
                                    poly.Item1.Add((GetCoord(br) * 256 - offsetX) / scale);
                                    poly.Item2.Add((GetCoord(br) * 256 - offsetY) / scale);
                                    nextSame = br.ReadUInt16();

                                    if (pointLevel == tileDesc.z)
                                    {
                                        addPoint = true;
                                    }
                                    else
                                    {
                                        // These bounds are the minimum and maximum across both x
                                        // and y of the point just added.
                                        double lowerBound = Math.Min(poly.Item1.Last(), poly.Item2.Last());
                                        double upperBound = Math.Max(poly.Item1.Last(), poly.Item2.Last());

                                        // margin = 128 × 2^(zoom − pointLevel); zoom 6 with
                                        // pointLevel 4 gives 512, so the point counts only if a
                                        // coordinate lies below -512 or above 768.
                                        int margin = 128;

                                        for (int zLevel = pointLevel; zLevel < tileDesc.z; zLevel++)
                                        {
                                            margin *= 2;
                                        }

                                        if (lowerBound < -margin || upperBound > 256 + margin)
                                        {
                                            addPoint = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // A point above the zoom is read and discarded, and still sets
                                    // addPoint.
                                    addPoint = true;
                                    GetCoord(br);
                                    GetCoord(br);
                                    nextSame = br.ReadUInt16();
                                }

                                // When addPoint is set and nextSame > 1, the next nextSame - 1
                                // points are skipped in both the stream and i; nextSame 4 at i =
                                // 10 skips points 11 to 13, and the loop resumes at 14.
                                if (addPoint && nextSame > 1)
                                {
                                    SkipSubLevels(br, nextSame);
                                    i += nextSame - 1;
                                }
                            }
                            polygons.Add(poly);
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 7 bytes per point: a 1-byte level, two 2-byte coordinates and a 2-byte nextSame.
        /// </summary>
        private static void SkipPoly(int count, BinaryReader br)
        {
            // Skip Level, CoordX, CoordY, NextSame
            SkipBytes(br, count * 7);
        }

        private static void SkipPoint(BinaryReader br)
        {
            // Skip CoordX, CoordY
            SkipBytes(br, 6);
        }

        private static void SkipSubLevels(BinaryReader br, ushort nextSame)
        {
            // Skip Level, CoordX, CoordY, NextSame
            SkipBytes(br, (nextSame - 1) * 7);
        }

        private static void SkipBytes(BinaryReader br, int bytes)
        {
            br.BaseStream.Seek(bytes, SeekOrigin.Current);
        }

        /// <summary>
        /// Emits one subpath per polygon. A polygon with no kept points makes index [0] throw
        /// ArgumentOutOfRangeException, which Provide's catch receives.
        /// </summary>
        public static void GeneratePath(bool isClosed)
        {
            lastPath = new List<PathOp>();
            foreach (Tuple<List<double>, List<double>> curPoly in polygons)
            {
                lastPath.Add(new MoveTo(curPoly.Item1[0], curPoly.Item2[0]));
                for (int i = 1; i < curPoly.Item1.Count; i++)
                {
                    lastPath.Add(new LineTo(curPoly.Item1[i], curPoly.Item2[i]));
                }
                if (isClosed) lastPath.Add(new ClosePath());
            }
        }

        private static byte GetLevel(BinaryReader br)
        {
            return br.ReadByte();
        }

        private static double GetCoord(BinaryReader br)
        {
            // Maps 0..65535 onto -0.5..1.5: 16384 gives about 0 and 49151 about 1, so × 256 covers
            // the ancestor square plus half a tile on each side.
            return (br.ReadUInt16() / 65535.0 - 0.25) * 2;
        }
    }
}
