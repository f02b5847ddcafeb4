/*
 * Holds a triangle mesh as plain arrays and writes it out as a Wavefront OBJ text file. Faces is a
 * flat index array whose layout depends on whether normals are present: three vertex indices per
 * triangle without normals, or three vertex and normal index pairs with them.
 */
using System;
using System.IO;

namespace LaserScanLib
{
    public class Mesh
    {
        private LaserScanLib.Util.float3[] _vertices;
        private LaserScanLib.Util.float3[] _normals;
        private uint[] _faces;
        public LaserScanLib.Util.float3[] Vertices { get { return _vertices; } set { _vertices = value; } }
        public LaserScanLib.Util.float3[] Normals { get { return _normals; } set { _normals = value; } }
        public uint[] Faces { get { return _faces; } set { _faces = value; } }

        public Mesh()
        {
        }

        /// <summary>
        /// The arrays are stored as given, not copied, so later changes by the caller show up in
        /// the mesh.
        /// </summary>
        public Mesh( LaserScanLib.Util.float3[] vertices, LaserScanLib.Util.float3[] normals, uint[] faces)
        {
            this._vertices = vertices;
            this._normals = normals;
            this._faces = faces;
        }

        public void WriteToFileOBJ(string filename)
        {
            using (StreamWriter writer = new System.IO.StreamWriter(filename))
            {
                writer.WriteLine("# powered by welnodor. Mesh writeout as Wavefront .obj file");
                // Without vertices or faces the file still gets the header line, followed by an
                // empty-mesh comment and nothing else.
                if (_vertices == null || _faces == null)
                {
                    writer.WriteLine("# empty mesh");
                    writer.Flush();
                    writer.Close();
                    return;
                }
                String s;
                for (int i = 0; i < _vertices.Length; i++)
                {
                    writer.Write("v ");
                    // The invariant culture keeps the decimal point a dot whatever the machine's
                    // locale, as OBJ readers expect.
                    s = Convert.ToString(_vertices[i].x, System.Globalization.CultureInfo.InvariantCulture);
                    writer.Write(s + " ");
                    s = Convert.ToString(_vertices[i].y, System.Globalization.CultureInfo.InvariantCulture);
                    writer.Write(s + " ");
                    s = Convert.ToString(_vertices[i].z, System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteLine(s);
                }
                if (_normals != null)
                {
                    for (int i = 0; i < _normals.Length; i++)
                    {
                        writer.Write("vn ");
                        s = Convert.ToString(_normals[i].x, System.Globalization.CultureInfo.InvariantCulture);
                        writer.Write(s + " ");
                        s = Convert.ToString(_normals[i].y, System.Globalization.CultureInfo.InvariantCulture);
                        writer.Write(s + " ");
                        s = Convert.ToString(_normals[i].z, System.Globalization.CultureInfo.InvariantCulture);
                        writer.WriteLine(s);
                    }
                }
                if (_normals == null)
                {
                    // OBJ indices start at 1, hence the + 1; integer division ignores any trailing
                    // indices that do not make a full triangle.
                    for (int i = 0; i < _faces.Length / 3; i++)
                    {
                        writer.Write("f ");
                        s = Convert.ToString(_faces[i * 3] + 1, System.Globalization.CultureInfo.InvariantCulture);
                        writer.Write(s + " ");
                        s = Convert.ToString(_faces[i * 3 + 1] + 1, System.Globalization.CultureInfo.InvariantCulture);
                        writer.Write(s + " ");
                        s = Convert.ToString(_faces[i * 3 + 2] + 1, System.Globalization.CultureInfo.InvariantCulture);
                        writer.WriteLine(s);
                    }
                }
                else
                {
                    // Each triangle uses six entries, alternating vertex and normal index, written
                    // as vertex//normal; for example 0,0,1,1,2,2 becomes f 1//1 2//2 3//3 with a
                    // trailing space, and leftover entries short of six are skipped.
                    for (int i = 0; i < _faces.Length / 6; i++)
                    {
                        writer.Write("f ");
                        for (int j = 0; j < 6; j += 2)
                        {
                            s = Convert.ToString(_faces[i * 6 + j] + 1, System.Globalization.CultureInfo.InvariantCulture);
                            writer.Write(s + "//");
                            s = Convert.ToString(_faces[i * 6 + j + 1] + 1, System.Globalization.CultureInfo.InvariantCulture);
                            writer.Write(s + " ");
                        }
                        writer.WriteLine("");
                    }
                }
                writer.Flush();
                writer.Close();
            }
        }
    }
}
