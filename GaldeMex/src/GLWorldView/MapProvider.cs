/*
 * Describes map tiles by type and x, y, z grid position, and maps them to cache file names, area
 * folders and download addresses. TileDescription classifies its type and finds parent and
 * neighbouring tiles, wrapping across the longitude seam but stopping at the top and bottom rows.
 * WorldMapProvider keeps a MapCache folder in the user's Personal folder with a sibling Area
 * folder of per-area subfolders. GetTileFullFileName prefers a copy already stored in an area
 * folder, then a caller-named area, then the shared cache.
 */
using System;
using System.IO;

namespace GLWorldView
{
    public struct TileDescription
    {
        public TileType type;
        public int x;
        public int y;
        public int z;

        public bool IsOverlay
        {
            get
            {
                return (type == TileType.DetailedOverlay) || (type==TileType.Overlay) || (type==TileType.VectorOverlay);
            }
        }

        public bool IsDetailed
        {
            get
            {
                return (type == TileType.DetailedOverlay) || (type == TileType.DetailedMap);
            }
        }

        public bool IsMap
        {
            get
            {
                return (type == TileType.DetailedMap) || (type == TileType.Sat) || (type == TileType.VectorMap);
            }
        }

        public bool IsVector
        {
            get
            {
                return (type == TileType.VectorMap || type == TileType.VectorOverlay);
            }
        }

        public TileDescription GetParent()
        {
           // Integer halving gives the parent one level up, e.g. x=5, y=3, z=3 becomes x=2, y=1,
           // z=2.
           return new TileDescription(){x=x/2, y=y/2, z=z-1, type = type };
        }

        public TileDescription GetLeft()
        {
            var power = 1 << z;
            var left = x-1;
            // Columns wrap: at z=2 there are 4, so left of x=0 is x=3, and GetRight turns x=3 into
            // x=0.
            if(left<0)left = power-1;

            return new TileDescription() { x = left, y = y, z = z, type = type };
        }

        public TileDescription GetRight()
        {
            var power = 1 << z;
            var right = x+1;
            if(right>power-1)right=0;

            return new TileDescription() { x = right, y = y, z = z, type = type };
        }

        public TileDescription GetTop()
        {
            // Rows do not wrap; on the top row this tile is returned unchanged, as GetBottom does
            // on the last row.
            if (y <= 0)
            {
                return this;
            }
            return new TileDescription() { x = x, y = y - 1, z = z, type = type };
        }

        public TileDescription AsMap()
        {
            return new TileDescription() { x = x, y = y, z = z, type = TileType.Map};
        }

        public TileDescription GetBottom()
        {
            var power = 1 << z;
            if (y >= power - 1)
            {
                return this;
            }
            return new TileDescription() { x = x, y = y + 1, z = z, type = type };
        }
    }

    public static class WorldMapProvider
    {

        static WorldMapProvider()
        {
            documents = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MapCache");
            Directory.CreateDirectory(documents);
            // The Area folder path is built by replacing MapCache in the cache path, so it sits
            // beside the cache; gshhs is created inside it.
            Directory.CreateDirectory(documents.Replace("MapCache", "Area"));
            Directory.CreateDirectory(System.IO.Path.Combine(documents, "gshhs"));
        }

        public static string documents;

        public static bool MustCombine(TileDescription tileDesc)
        {
            if (tileDesc.IsVector) return false;

            // True only for non-vector detailed tiles above zoom 8.
            if (tileDesc.IsDetailed && tileDesc.z > 8) return true;
            return false;
        }



        public static void CleanCache()
        {
            // Only files directly in the cache folder are deleted; subfolders such as gshhs are
            // left alone.
            var di = new DirectoryInfo(documents);
            var files = di.EnumerateFiles("*");
            foreach (var file in files)
            {
                file.Delete();
            }
        }

        public static void CleanOldCache(int months)
        {
            try
            {
              
                var files = Directory.GetFiles(documents);
                foreach (var file in files)
                {
                    var fi = new FileInfo(file);
                    // Age is judged by creation time, e.g. months=3 removes files created more
                    // than three months ago. Any exception ends the sweep silently, and files
                    // already deleted stay gone.
                    if (fi.CreationTime < DateTime.Now.AddMonths(-months))
                    {
                        fi.Delete();
                    }

                }
            }
            catch
            {
            }
        }

        public static string[] GetAreaFolders()
        {
            var areaDir = documents.Replace("MapCache", "Area"); 
            return Directory.GetDirectories(areaDir);
        }

        public static string GetTileFullFileName(TileDescription tileDesc, bool intermediateTile, int variant, string toArea=null)
        {
            var areas = GetAreaFolders();
            foreach (var area in areas)
            {
                // Below zoom 8 area folders are searched for the name with vec turned into sat and
                // png into jpg; from zoom 8 only vec becomes map. Example: a VectorMap tile z=9,
                // x=10, y=20 is named vec.9-10-20.png and looked up as map.9-10-20.png.
                if (tileDesc.z < 8)
                {
                    if (File.Exists(System.IO.Path.Combine(area, GetTileFileName(tileDesc, intermediateTile, variant, ".").Replace("vec", "sat").Replace("png", "jpg"))))
                    {
                        return System.IO.Path.Combine(area, GetTileFileName(tileDesc, intermediateTile, variant, ".").Replace("vec", "sat").Replace("png", "jpg"));
                    }
                }
                else
                {
                    if (File.Exists(System.IO.Path.Combine(area, GetTileFileName(tileDesc, intermediateTile, variant, ".").Replace("vec", "map"))))
                    {
                        return System.IO.Path.Combine(area, GetTileFileName(tileDesc, intermediateTile, variant, ".").Replace("vec", "map"));
                    }
                }
            }
            // With no stored copy, a named area gets its folder created and receives the unchanged
            // name; otherwise the path is in the shared cache.
            if (toArea != null)
            {
                var areaDir = documents.Replace("MapCache", "Area");
                var folderPath = System.IO.Path.Combine(areaDir, toArea);
                Directory.CreateDirectory(folderPath);
                return System.IO.Path.Combine(documents.Replace("MapCache", "Area/" + toArea), GetTileFileName(tileDesc, intermediateTile, variant, "."));
            }
            return System.IO.Path.Combine(documents, GetTileFileName(tileDesc, intermediateTile, variant,"."));
        }

        
        public static string GetTileFileName(TileDescription tileDesc, bool intermediateTile, int variant, string sep = "/")
        {
            // Sat and VectorMap have their own prefixes, every other type uses map. Example: Sat
            // z=3 x=1 y=2 with the default separator gives sat/3-1-2.jpg, and as an intermediate
            // tile with variant 2 it becomes temp2-sat/3-1-2.jpg.
            string toReturn= "map";

            if (tileDesc.type == TileType.Sat) toReturn= "sat";
            if(tileDesc.type==TileType.VectorMap)toReturn = "vec";

            toReturn = toReturn + sep + tileDesc.z + "-" + tileDesc.x + "-" + tileDesc.y + "." + GetTileExt(tileDesc,intermediateTile,variant);

            if (intermediateTile == true)
            {
                toReturn = "temp" + variant + "-" + toReturn;
            }

            return toReturn;
        }

        public static string GetTileUrl(TileDescription tileDesc, int variant)
        {
            var baseUrl = "http://osm.chartserver.example/map2/";
            // Non-detailed tiles get a different base, and any variant above 1 overrides both
            // choices.
            if (!tileDesc.IsDetailed)
            {
                baseUrl = "http://osm.chartserver.example/sat/";
            }
            if (variant > 1) baseUrl = "http://osm.chartserver.example/seamark/";

            return baseUrl;
        }

        public static string GetTileFullUrl(TileDescription tileDesc, int variant)
        {
            // Appends z/x/y to the base (z=3 x=1 y=2 adds 3/1/2) and passes the result through
            // Constants.Server.
            return GaldeMex.Constants.Server(GetTileUrl(tileDesc, variant) + tileDesc.z + "/" + tileDesc.x + "/" + tileDesc.y);
        }

        public static string GetTileExt(TileDescription tileDesc, bool intermediateTile, int variant)
        {
            // Only the tile type matters: vector tiles are png, other non-detailed tiles jpg,
            // detailed tiles png.
            if (tileDesc.IsVector) return "png";
            if (!tileDesc.IsDetailed) return "jpg";

            return "png";
        }

        public static bool IsZoomOK(TileDescription tileDesc)
        {
            // Overlays pass at any zoom; other tiles only up to zoom 12.
            if (tileDesc.IsOverlay)
            {
                return true;
            }
            

            if (tileDesc.z > 12)return false;

            return true;
        }

        public static int GetTopZoom(TileType inType)
        {
            if (inType == TileType.DetailedMap) return 6;
            return 2;
        }
    }
}
