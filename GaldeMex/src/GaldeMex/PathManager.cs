/*
 * Stitches loose line segments into connected polylines and emits them as path drawing operations.
 * Each point keeps up to two neighbour links, and the nested x/y dictionary holds only the points
 * that are still open ends of a chain. A new segment either starts a chain, extends one, or joins
 * two ends. When a join brings a chain back to itself, it becomes a closed loop. GetPath then
 * walks each open chain from one end and each loop from its recorded point.
 */
using System.Collections.Generic;
using NGraphics;
using System;

namespace GaldeMex
{
    // Build a list of (x1, y1, x2, y2) segments into a list of connex paths
    public class MPoint
    {
        /// <summary>
        /// Static, so IDs keep increasing across every PathManager and are not reset by Clear.
        /// </summary>
        public static int nextID = 0;

        public double x;
        public double y;
        public MPoint neighb1;
        public MPoint neighb2;
        public bool visited; // during path search
        public int myID; // each MPoint belongs to a path that is uniquely identified by this id

        public MPoint(double x1, double y1)
        {
            x = x1;
            y = y1;
            myID = nextID++;
        }

        /// <summary>
        /// Creates the next point with this point's ID and links the two both ways, so both belong
        /// to the same chain.
        /// </summary>
        public MPoint Extend(double x2, double y2)
        {
            var p2 = new MPoint(x2, y2);
            p2.myID = myID;
            Link(p2);
            p2.Link(this);
            return p2;
        }

        /// <summary>
        /// Fills neighb1 first, then neighb2.
        /// </summary>
        public void Link(MPoint neighbor)
        {
            if (neighb1 == null)
                neighb1 = neighbor;
            else
                neighb2 = neighbor;
        }
    }


    public class PathManager
    {
        // hold all disjoint paths
        Dictionary<double, Dictionary<double, MPoint>> endpoints = new Dictionary<double, Dictionary<double, MPoint>>();
        /// <summary>
        /// One point from each chain that closed on itself; these have no open ends left to start a
        /// walk from.
        /// </summary>
        List<MPoint> circles = new List<MPoint>();

        public void Add(double x1, double y1, double x2, double y2)
        {
            try
            {
                if (x1 == x2 && y1 == y2)
                    return; // i don't want null length segments

                if (!endpoints.ContainsKey(x1))
                    endpoints.Add(x1, new Dictionary<double, MPoint>());
                if (!endpoints.ContainsKey(x2))
                    endpoints.Add(x2, new Dictionary<double, MPoint>());

                // If both points already exist the chains are joined, if one exists that chain
                // grows, and otherwise a new two-point chain starts. For example, Add(0,0,1,0)
                // then Add(1,0,1,1) leaves ends (0,0) and (1,1).
                if (endpoints[x1].ContainsKey(y1))
                {
                    var p1 = endpoints[x1][y1];
                    if (endpoints[x2].ContainsKey(y2))
                        Merge(p1, endpoints[x2][y2]);
                    else
                        Extend(p1, x2, y2);
                }
                else
                {
                    if (endpoints[x2].ContainsKey(y2))
                        Extend(endpoints[x2][y2], x1, y1);
                    else
                    {
                        var p1 = new MPoint(x1, y1);
                        var p2 = p1.Extend(x2, y2);
                        AnchorPoint(p1);
                        AnchorPoint(p2);
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine(@"Impossible to add segment");
            }
        }

        private void Extend(MPoint p1, double x2, double y2)
        {
            var p2 = p1.Extend(x2, y2);

            MiddlePoint(p1);

            AnchorPoint(p2);
        }

        /// <summary>
        /// After linking, both points are interior and leave the endpoint map. Matching IDs mean
        /// the join closed a loop; otherwise the second chain takes on the first chain's ID.
        /// </summary>
        private void Merge(MPoint p1, MPoint p2)
        {
            p1.Link(p2);
            p2.Link(p1);

            MiddlePoint(p1);
            MiddlePoint(p2);

            if (p1.myID == p2.myID)
            {
                // we have a loop
                circles.Add(p1);
                return;
            }

            ChangeID(p2, p1.myID);
        }

        void ChangeID(MPoint p, int id)
        {
            // Stopping at points that already have the target ID ends the recursive walk, so it
            // never bounces back along the links it came from.
            if (p == null || p.myID == id)
                return;

            p.myID = id;

            ChangeID(p.neighb1, id);
            ChangeID(p.neighb2, id);
        }

        private void MiddlePoint(MPoint p)
        {
            endpoints[p.x].Remove(p.y);
        }
        private void AnchorPoint(MPoint p)
        {
            endpoints[p.x].Add(p.y, p);
        }

        public void Clear()
        {
            endpoints = new Dictionary<double, Dictionary<double, MPoint>>();
            circles = new List<MPoint>();
        }

        List<PathOp> path;

        public IEnumerable<PathOp> GetPath()
        {
            path = new List<PathOp>();
            foreach (var x in endpoints.Keys)
            foreach (var y in endpoints[x].Keys)
            {
                // The far end of an open chain is already marked visited by the walk, so each
                // chain is emitted only once.
                if (endpoints[x][y].visited)
                    continue;

                path.Add(new MoveTo(x, y));
                endpoints[x][y].visited = true;
                FollowPath(endpoints[x][y]);
            }
            foreach (var p in circles)
            {
                path.Add(new MoveTo(p.x, p.y));
                p.visited = true;
                FollowPath(p);
                path.Add(new ClosePath());
            }
            return path;
        }

        /// <summary>
        /// Moves to the first unvisited neighbour, preferring neighb1, and adds a LineTo for each
        /// step until no unvisited neighbour remains.
        /// </summary>
        void FollowPath(MPoint p)
        {
            MPoint next = null;
            if (p.neighb1 != null && !p.neighb1.visited)
                next = p.neighb1;
            else if (p.neighb2 != null && !p.neighb2.visited)
                next = p.neighb2;

            if (next == null)
                return;

            next.visited = true;
            path.Add(new LineTo(next.x, next.y));
            FollowPath(next);
        }
    }
}
