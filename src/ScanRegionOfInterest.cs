/*
 * Describes a scan region either as a triangulated hull (corner points plus index triples into
 * them) or as a contour with its profile, the two kept in separate members. The ScanBox
 * constructor seeds the hull from a box's corners and standard triangle list. OrderTrianglesByEdge
 * then walks triangles across shared edges and may rewrite their orientation in place. Triangles
 * resolves each index triple into actual points.
 */
using LaserScanLib.Util;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System;

namespace LaserScanLib
{
    public class ScanRegionOfInterest
    {
        public List<Point3D> BoundingPoints = new List<Point3D>();
        public List<TriangleIndices> TriangleIndices = new List<TriangleIndices>();

        public ScanRegionOfInterest()
        {

        }

        /// <summary>
        /// Both lists are copied so that OrderTrianglesByEdge, which writes entries back into
        /// TriangleIndices, never alters ScanBox.TriangleIndicesStandard itself.
        /// </summary>
        public ScanRegionOfInterest(ScanBox sb)
        {
            // make a copy of the standard triangle list and the standard corners
            BoundingPoints = new List<Point3D>(sb.Corners);
            TriangleIndices = new List<TriangleIndices>(ScanBox.TriangleIndicesStandard);
        }

        /// <summary>
        /// Builds chains of edge-adjacent triangles. Each chain starts at the lowest-index unused
        /// triangle and steps to the first unused triangle sharing an edge with the current one,
        /// until none is left; the outer loop repeats until every triangle is used. The list order
        /// is not changed: the walk only decides which neighbours get their orientation inverted. A
        /// null, empty or single-triangle list returns at once.
        /// </summary>
        public void OrderTrianglesByEdge()
        {
            if (TriangleIndices == null || TriangleIndices.Count <= 1)
                return;

            List<int> followingTriangles = new List<int>();
            List<int> usedTriangles = new List<int>();
            while (usedTriangles.Count < TriangleIndices.Count)
            {
                // find an unused triangle -> start a new order of triangles sharing edges
                int startTriangle = -1;
                for (int ti = 0; ti < TriangleIndices.Count; ti++)
                {
                    if(!usedTriangles.Contains(ti))
                    {
                        startTriangle = ti;
                        break;
                    }
                }
                if (startTriangle < 0)
                    throw new Exception();
                followingTriangles.Clear();
                usedTriangles.Add(startTriangle);
                var tri = TriangleIndices[startTriangle];
                bool nextTriangleFound = false;
                do
                {
                    tri = TriangleIndices[startTriangle];
                    nextTriangleFound = false;
                    for (int ti = 0; ti < TriangleIndices.Count; ti++)
                    {
                        if (usedTriangles.Contains(ti))
                            continue;
                        var tri2 = TriangleIndices[ti];
                        int a0, a1, b0;
                        a0 = a1 = b0 = 0;
                        // if shared edge was found then add triangle to list
                        if (tri.SharedEdgeIndex(tri2, ref a0, ref a1, ref b0))
                        {
                            // A nonzero b0 from the shared-edge check marks a neighbour that is
                            // flipped here using a1; the result is stored back at index ti so
                            // later steps see the flipped entry.
                            if (b0 > 0)
                            {
                                tri2.InvertOrientation(a1);
                                TriangleIndices[ti] = tri2;
                            }

                            nextTriangleFound = true;
                            // The found neighbour becomes the current triangle, so the chain grows
                            // from its newest member rather than from the start triangle.
                            startTriangle = ti;
                            usedTriangles.Add(ti);
                            break;
                        }
                    }
                }
                while (nextTriangleFound);
            }
        }

        /// <summary>
        /// Resolves each index triple against BoundingPoints; a null TriangleIndices gives an empty
        /// array, and every index must lie within BoundingPoints.
        /// </summary>
        public Triangle[] Triangles
        {
            get
            {
                Triangle[] triangles = new Triangle[ (this.TriangleIndices == null) ? 0 : this.TriangleIndices.Count];

                for (int i = 0; i < triangles.Length; i++)
                {
                    TriangleIndices triIndex = this.TriangleIndices[i];

                    triangles[i] = new Triangle
                    (
                        BoundingPoints[triIndex.I0],
                        BoundingPoints[triIndex.I1],
                        BoundingPoints[triIndex.I2]
                    );
                }

                return triangles;
            }
        }

        public float3[] Contour { get; set; }
        public float3[] ContourProfile { get; set; }

        /// <summary>
        /// Leaves BoundingPoints and TriangleIndices as their empty initial lists, so Triangles
        /// returns no entries for a contour-only region.
        /// </summary>
        public ScanRegionOfInterest(float3[] contour, float3[] contourProfile)
        {
            this.Contour = contour;
            this.ContourProfile = contourProfile;
        }
    }
}
