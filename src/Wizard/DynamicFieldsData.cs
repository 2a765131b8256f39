/*
 * Finds the border edges of a planar alpha shape over a point set, using X and Y only. For every
 * pair of points no more than 2*alpha apart, it builds the two circles of radius alpha that pass
 * through both points. If at least one of those circles has no other point strictly inside it, the
 * pair becomes a border edge. Every pair is checked against every point, which is cubic in the
 * point count.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wizard
{
    public class Edge
    {
        public Rhino.Geometry.Point3d A { get; set; }
        public Rhino.Geometry.Point3d B { get; set; }
    }

    public class AlphaShape
    {
        public List<Edge> BorderEdges { get; private set; }

        public AlphaShape(List<Rhino.Geometry.Point3d> points, double alpha)
        {
            // AlphaShape needs at least 2 points
            if (points == null || points.Count < 2)
            {
                // Null input or fewer than two points throws before any work.
                throw new ArgumentException("AlphaShape needs at least 2 points");
            }

            BorderEdges = new List<Edge>();

            // Squared radius, compared against squared distances in the emptiness test so no
            // square root is needed there.
            double alpha2 = alpha * alpha;

            for (int i = 0; i<points.Count-1; i++)
            {
                for (int j = i + 1; j < points.Count; j++)
                {
                    // AlphaShape needs pairwise distinct points
                    if (points[i] == points[j])
                    {
                        // Equality compares the full point including Z; any repeated point throws,
                        // because every pair is visited.
                        throw new ArgumentException("AlphaShape needs pairwise distinct points");
                    }

                    // skip pairs further apart than 2*alpha
                    double distance = Dist(points[i], points[j]);

                    

                    // A circle of radius alpha can pass through both points only when their
                    // distance is at most 2*alpha; beyond that the square root below would be of a
                    // negative number.
                    if (distance > 2 * alpha)
                    {
                        continue;
                    }

                    // calculate middle point
                    var MP = new Rhino.Geometry.Point3d((points[i].X + points[j].X) / 2.0, (points[i].Y + points[j].Y) / 2.0, 0);

                    // calculate sqrt(pow(alpha,2) - pow(distance/2,2))*(points[i].y-points[j].y)/distance and change x
                    var L_C1 = new Rhino.Geometry.Point3d(MP.X + Math.Sqrt(alpha2 - distance / 2 * (distance / 2)) * (points[i].Y - points[j].Y) / distance,
                        MP.Y + Math.Sqrt(alpha2 - distance / 2 * (distance / 2)) * (points[j].X - points[i].X) / distance, 0);
                    // change sign of y
                    var L_C2 = new Rhino.Geometry.Point3d(MP.X - Math.Sqrt(alpha2 - distance / 2 * (distance / 2)) * (points[i].Y - points[j].Y) / distance,
                        MP.Y - Math.Sqrt(alpha2 - distance / 2 * (distance / 2)) * (points[j].X - points[i].X) / distance, 0);

                    // Each flag stays true while its circle still holds no other point. For (0,0),
                    // (2,0) and alpha 2, the centres are (1, √3) and (1, -√3).
                    bool flagC1 = true;
                    bool flagC2 = true;

                    // Stops early once both circles are known to contain a point.
                    for (int k = 0; k < points.Count && (flagC1 | flagC2); k++)
                    {
                        // The pair's own endpoints lie on both circles, so they are excluded from
                        // the test.
                        if (points[k] == points[i] || points[k] == points[j])
                        {
                            continue;
                        }

                        // The test uses a strict less-than, so a point lying exactly on the circle
                        // does not disqualify it.
                        if ((L_C1.X - points[k].X) * (L_C1.X - points[k].X) + (L_C1.Y - points[k].Y) * (L_C1.Y - points[k].Y) < alpha2)
                        {
                            flagC1 = false;
                        }

                        if ((L_C2.X - points[k].X) * (L_C2.X - points[k].X) + (L_C2.Y - points[k].Y) * (L_C2.Y - points[k].Y) < alpha2)
                        {
                            flagC2 = false;
                        }
                    }

                    // push if no points inside the circle
                    if (flagC1 | flagC2)
                    {
                        // Each unordered pair is stored at most once, with A taken from the lower
                        // index.
                        BorderEdges.Add(new Edge { A = points[i], B = points[j] });
                    }
                }
            }
        }

        /// <summary>
        /// Planar distance; Z is ignored.
        /// </summary>
        public static double Dist(Rhino.Geometry.Point3d A, Rhino.Geometry.Point3d B)
        {
            return Math.Sqrt((A.X - B.X) * (A.X - B.X) + (A.Y - B.Y) * (A.Y - B.Y));
        }
    }
}
