/*
 * Builds test assets as byte arrays in their on-disk layouts: a version-30 BSP with its 15 lumps,
 * miptex textures, a one-texture WAD3, a PAK archive and a small TGA image. Write lays out the
 * faces with Quad and keeps a face list for each leaf. It then serialises vertices, edges,
 * surfedges, faces and lightmaps in a single pass over the faces, so the running indices and
 * lighting offsets stay in step. Finally it writes a header of offsets followed by the lumps, each
 * aligned to 4 bytes. Every number goes through Put, which relies on BinaryWriter's little-endian
 * encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BSPViewer.Tests
{
    /// <summary>
    /// Writes a small BSP 30 map: a room from x -128 to 128 in three VIS leaves (x below 0, 0 to
    /// 64, above 64; leaf 1 does not see leaf 3), lit, with an embedded texture "brick" on floor,
    /// ceiling and the long walls, the WAD texture "wadtex" on the end walls, a "{fence" face in
    /// the middle, a brush entity (a 16-unit box, model *1), info_player_start, a light, and the
    /// WAD beside it.
    /// </summary>
    public static class TestMap
    {
        /// <summary>
        /// Faces 0 to 14 belong to the world model, and the six box faces of model 1 follow from
        /// index 15.
        /// </summary>
        public const int WorldFaces = 15;

        private class Face { public List<float[]> Points = new List<float[]>(); public int Texinfo; public int Plane; }

        /// <summary>
        /// entities replaces DefaultEntities, version goes into the header unchecked, and third
        /// names the texture on the middle face so tests can give that face a special name.
        /// </summary>
        public static string Write(string folder, string entities = null, int version = 30, string third = "{fence")
        {
            Directory.CreateDirectory(folder);
            var faces = new List<Face>();
            float[] xs = { -128, 0, 64, 128 };
            var leafFaces = new List<int>[3] { new List<int>(), new List<int>(), new List<int>() };
            // Each of the three x slabs adds a floor, a ceiling and two y walls with texinfo 0 or
            // 1, so each leaf owns its own four faces.
            for (int i = 0; i < 3; i++)
            {
                float a = xs[i], b = xs[i + 1];
                leafFaces[i].Add(Quad(faces, 0, 0, new[] { a, -128, -64 }, new[] { b, -128, -64 }, new[] { b, 128, -64 }, new[] { a, 128, -64 }, 0, 0, 1));
                leafFaces[i].Add(Quad(faces, 0, 1, new[] { a, -128, 64 }, new[] { b, -128, 64 }, new[] { b, 128, 64 }, new[] { a, 128, 64 }, 0, 0, -1));
                leafFaces[i].Add(Quad(faces, 1, 2, new[] { a, -128, -64 }, new[] { b, -128, -64 }, new[] { b, -128, 64 }, new[] { a, -128, 64 }, 0, 1, 0));
                leafFaces[i].Add(Quad(faces, 1, 3, new[] { a, 128, -64 }, new[] { b, 128, -64 }, new[] { b, 128, 64 }, new[] { a, 128, 64 }, 0, -1, 0));
            }
            // The two end walls go only to the outer leaves, and the fence face at x 32 goes to
            // the middle leaf. That gives 5 faces per leaf and 15 in all.
            leafFaces[0].Add(Quad(faces, 2, 4, new[] { -128f, -128, -64 }, new[] { -128f, 128, -64 }, new[] { -128f, 128, 64 }, new[] { -128f, -128, 64 }, 1, 0, 0));
            leafFaces[2].Add(Quad(faces, 2, 5, new[] { 128f, -128, -64 }, new[] { 128f, 128, -64 }, new[] { 128f, 128, 64 }, new[] { 128f, -128, 64 }, -1, 0, 0));
            leafFaces[1].Add(Quad(faces, 3, 6, new[] { 32f, -32, -64 }, new[] { 32f, 32, -64 }, new[] { 32f, 32, 0 }, new[] { 32f, -32, 0 }, -1, 0, 0));
            // Model 1: a box 16 units each way around its origin.
            for (int axis = 0; axis < 3; axis++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    var corners = new List<float[]>();
                    // u and v are the two axes other than axis, so the four corners span the
                    // square face that lies at side*16 on that axis.
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    foreach (var uv in new[] { new[] { -1, -1 }, new[] { 1, -1 }, new[] { 1, 1 }, new[] { -1, 1 } })
                    {
                        var p = new float[3];
                        p[axis] = side * 16;
                        p[u] = uv[0] * 16;
                        p[v] = uv[1] * 16;
                        corners.Add(p);
                    }
                    var n = new float[3];
                    n[axis] = side;
                    // All six box faces use plane 7 and pick their texinfo by axis; their indices
                    // run from 15 to 20.
                    Quad(faces, axis == 2 ? 0 : axis == 1 ? 1 : 2, 7, corners[0], corners[1], corners[2], corners[3], n[0], n[1], n[2]);
                }
            }
            var lumps = new byte[15][];
            // The entity text ends with a NUL terminator, which the lump length includes.
            lumps[0] = Encoding.ASCII.GetBytes((entities ?? DefaultEntities) + "\0");
            lumps[1] = Planes();
            lumps[2] = Textures(third);
            var vertices = new MemoryStream();
            var edges = new MemoryStream();
            var surfedges = new MemoryStream();
            var faceLump = new MemoryStream();
            var lighting = new MemoryStream();
            // Edge 0 is written as a placeholder, so real edges start at 1 and every surfedge
            // stays positive.
            edges.Write(new byte[4], 0, 4);
            int vertex = 0, edge = 1, surfedge = 0;
            // Every face gets its own vertices and edges rather than sharing them, so vertex, edge
            // and surfedge all advance by that face's point count.
            for (int i = 0; i < faces.Count; i++)
            {
                Face face = faces[i];
                float[][] texinfo = TexinfoVectors[face.Texinfo];
                float minS = float.MaxValue, maxS = float.MinValue, minT = float.MaxValue, maxT = float.MinValue;
                foreach (float[] p in face.Points)
                {
                    Put(vertices, p[0], p[1], p[2]);
                    float s = Dot(p, texinfo[0]), t = Dot(p, texinfo[1]);
                    minS = Math.Min(minS, s); maxS = Math.Max(maxS, s); minT = Math.Min(minT, t); maxT = Math.Max(maxT, t);
                }
                for (int j = 0; j < face.Points.Count; j++)
                {
                    // Edge j joins point j to the next point, and the last point wraps back to the
                    // first.
                    Put(edges, (ushort)(vertex + j), (ushort)(vertex + (j + 1) % face.Points.Count));
                    Put(surfedges, edge + j);
                }
                // The lightmap is sized in 16-unit steps over the texture extent. For example, the
                // first floor face spans s from -128 to 0 and t from -128 to 128, giving width 0 -
                // (-8) + 1 = 9 and height 8 - (-8) + 1 = 17. So 9*17*3 = 459 RGB bytes follow.
                int width = (int)Math.Ceiling(maxS / 16) - (int)Math.Floor(minS / 16) + 1;
                int height = (int)Math.Ceiling(maxT / 16) - (int)Math.Floor(minT / 16) + 1;
                // Each face record holds the plane index, side 0, the first surfedge, the edge
                // count, the texinfo, four style bytes written as one zero int, and the lightmap's
                // byte offset. That offset is taken before the face's lighting bytes are appended.
                Put(faceLump, (ushort)face.Plane, (short)0);
                Put(faceLump, surfedge);
                Put(faceLump, (short)face.Points.Count, (short)face.Texinfo);
                Put(faceLump, 0, (int)lighting.Length);
                for (int j = 0; j < width * height * 3; j++)
                {
                    // The lightmap bytes cycle between 64 and 191.
                    lighting.WriteByte((byte)(64 + (j * 7) % 128));
                }
                vertex += face.Points.Count;
                edge += face.Points.Count;
                surfedge += face.Points.Count;
            }
            lumps[3] = vertices.ToArray();
            // VIS rows of one byte: leaf 1 sees 1 and 2, leaf 2 all, leaf 3 sees 2 and 3.
            lumps[4] = new byte[] { 0x03, 0x07, 0x06 };
            var nodes = new MemoryStream();
            // Node 0 splits on plane 8 (x = 0). Its front child is node 1, and its back child is
            // -2, which means leaf 1, because leaf n is stored as -(n + 1).
            Put(nodes, 8);
            Put(nodes, (short)1, (short)-2, (short)-128, (short)-128, (short)-64, (short)128, (short)128, (short)64, (short)0, (short)0);
            // Node 1 splits on plane 7 (x = 64), with leaf 3 in front and leaf 2 behind. The
            // shorts after the children are the node's bounds followed by an empty face range.
            Put(nodes, 7);
            Put(nodes, (short)-4, (short)-3, (short)0, (short)-128, (short)-64, (short)128, (short)128, (short)64, (short)0, (short)0);
            lumps[5] = nodes.ToArray();
            var texinfos = new MemoryStream();
            // Each texinfo holds the s and t axes with zero offsets, then the miptex index, then
            // flags 0. The end walls use miptex 1 (wadtex), the fence uses 2 (third), and
            // everything else uses 0 (brick).
            for (int i = 0; i < 4; i++)
            {
                Put(texinfos, TexinfoVectors[i][0][0], TexinfoVectors[i][0][1], TexinfoVectors[i][0][2], 0f);
                Put(texinfos, TexinfoVectors[i][1][0], TexinfoVectors[i][1][1], TexinfoVectors[i][1][2], 0f);
                Put(texinfos, i == 2 ? 1 : i == 3 ? 2 : 0, 0);
            }
            lumps[6] = texinfos.ToArray();
            lumps[7] = faceLump.ToArray();
            lumps[8] = lighting.ToArray();
            lumps[9] = new byte[0];
            var leaves = new MemoryStream();
            var marks = new MemoryStream();
            // Leaf 0 is the solid leaf, with no VIS row and no faces. Its trailing zeros are the
            // bounds, the mark range and the ambient bytes.
            Put(leaves, -2, -1);
            Put(leaves, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, 0);
            for (int i = 0; i < 3; i++)
            {
                // These are empty leaves 1 to 3. The VIS offset i points at byte i of the VIS
                // lump, which holds one byte per row.
                Put(leaves, -1, i);
                Put(leaves, (short)xs[i], (short)-128, (short)-64, (short)xs[i + 1], (short)128, (short)64);
                // The mark range is counted in ushort entries, which is why the stream length is
                // halved.
                Put(leaves, (ushort)(marks.Length / 2), (ushort)leafFaces[i].Count);
                Put(leaves, 0);
                foreach (int f in leafFaces[i])
                {
                    Put(marks, (ushort)f);
                }
            }
            lumps[10] = leaves.ToArray();
            lumps[11] = marks.ToArray();
            lumps[12] = edges.ToArray();
            lumps[13] = surfedges.ToArray();
            var models = new MemoryStream();
            // The world model has the room's bounds, a zero origin, head node 0, 3 visible leaves,
            // and faces 0 to 14.
            Put(models, -128f, -128f, -64f, 128f, 128f, 64f, 0f, 0f, 0f);
            Put(models, 0, 0, 0, 0, 3, 0, WorldFaces);
            // Model 1 has the 16-unit box bounds, head node 0, no leaves, and six faces starting
            // at 15.
            Put(models, -16f, -16f, -16f, 16f, 16f, 16f, 0f, 0f, 0f);
            Put(models, 0, 0, 0, 0, 0, WorldFaces, 6);
            lumps[14] = models.ToArray();
            string map = Path.Combine(folder, "test.bsp");
            using (var file = new BinaryWriter(File.Create(map)))
            {
                file.Write(version);
                // Lump data starts after the version int and the 15 offset/length pairs, at byte
                // 124. Each lump is padded to a multiple of 4 bytes, so the 3-byte VIS lump takes
                // 4.
                int offset = 4 + 15 * 8;
                foreach (byte[] lump in lumps)
                {
                    file.Write(offset);
                    file.Write(lump.Length);
                    offset += (lump.Length + 3) & ~3;
                }
                foreach (byte[] lump in lumps)
                {
                    file.Write(lump);
                    file.Write(new byte[((lump.Length + 3) & ~3) - lump.Length]);
                }
            }
            // The WAD written beside the map holds wadtex, which the map itself does not embed.
            File.WriteAllBytes(Path.Combine(folder, "test.wad"), Wad("wadtex"));
            return map;
        }

        /// <summary>
        /// The worldspawn names test.wad by a full path and names the sky test. The func_wall
        /// origin 96 64 -40 puts the model-1 box in leaf 3, where x is above 64.
        /// </summary>
        public const string DefaultEntities =
            "{\n\"classname\" \"worldspawn\"\n\"wad\" \"\\sierra\\half-life\\valve\\test.wad\"\n\"skyname\" \"test\"\n}\n" +
            "{\n\"classname\" \"info_player_start\"\n\"origin\" \"-96 0 0\"\n}\n" +
            "{\n\"classname\" \"light\"\n\"origin\" \"-64 -64 32\"\n\"_light\" \"255 255 128 200\"\n}\n" +
            "{\n\"classname\" \"func_wall\"\n\"model\" \"*1\"\n\"origin\" \"96 64 -40\"\n\"rendercolor\" \"0 255 0\"\n}\n";

        // Texture axes (s, t): floor and ceiling, the y walls, the x walls, the fence.
        private static readonly float[][][] TexinfoVectors =
        {
            new[] { new[] { 1f, 0, 0 }, new[] { 0f, 1, 0 } },
            new[] { new[] { 1f, 0, 0 }, new[] { 0f, 0, -1 } },
            new[] { new[] { 0f, 1, 0 }, new[] { 0f, 0, -1 } },
            new[] { new[] { 0f, 1, 0 }, new[] { 0f, 0, -1 } },
        };

        /// <summary>Adds a quad wound clockwise as seen from its normal's side; returns its index.</summary>
        private static int Quad(List<Face> faces, int texinfo, int plane, float[] a, float[] b, float[] c, float[] d, float nx, float ny, float nz)
        {
            // If the winding a, b, c turns counter-clockwise about the given normal, the cross
            // product points along that normal and the points are reversed. Callers may therefore
            // pass the corners in either order.
            float[] n = { nx, ny, nz };
            var face = new Face { Texinfo = texinfo, Plane = plane };
            face.Points.AddRange(new[] { a, b, c, d });
            float[] e1 = { b[0] - a[0], b[1] - a[1], b[2] - a[2] }, e2 = { c[0] - a[0], c[1] - a[1], c[2] - a[2] };
            float[] cross = { e1[1] * e2[2] - e1[2] * e2[1], e1[2] * e2[0] - e1[0] * e2[2], e1[0] * e2[1] - e1[1] * e2[0] };
            if (Dot(cross, n) > 0)
            {
                face.Points.Reverse();
            }
            faces.Add(face);
            return faces.Count - 1;
        }

        private static float Dot(float[] a, float[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }

        private static byte[] Planes()
        {
            var planes = new MemoryStream();
            float[][] list =
            {
                new[] { 0f, 0, 1, -64 }, new[] { 0f, 0, 1, 64 }, new[] { 0f, 1, 0, -128 }, new[] { 0f, 1, 0, 128 },
                new[] { 1f, 0, 0, -128 }, new[] { 1f, 0, 0, 128 }, new[] { 1f, 0, 0, 32 }, new[] { 1f, 0, 0, 64 }, new[] { 1f, 0, 0, 0 },
            };
            // Each plane is written as its normal and distance, then a type int of 0. A plane's
            // position in this list is the plane number that faces and nodes use.
            foreach (float[] p in list)
            {
                Put(planes, p[0], p[1], p[2], p[3]);
                Put(planes, 0);
            }
            return planes.ToArray();
        }

        /// <summary>A 16 by 16 miptex: name, size, four mip offsets, the mips, then the palette.</summary>
        public static byte[] Miptex(string name, bool embedded, byte shade)
        {
            var miptex = new MemoryStream();
            var nameBytes = new byte[16];
            Encoding.ASCII.GetBytes(name, 0, name.Length, nameBytes, 0);
            miptex.Write(nameBytes, 0, 16);
            // The header is a 16-byte name, width and height of 16, and then four mip offsets. A
            // texture stored elsewhere has all four offsets set to 0 and no pixels.
            Put(miptex, 16, 16);
            if (!embedded)
            {
                Put(miptex, 0, 0, 0, 0);
                return miptex.ToArray();
            }
            // Mips of 256, 64, 16 and 4 bytes follow the 40-byte header, at offsets 40, 296, 360
            // and 376.
            Put(miptex, 40, 40 + 256, 40 + 320, 40 + 336);
            for (int i = 0; i < 256 + 64 + 16 + 4; i++)
            {
                // Mip 0 is a checkerboard of palette indices 1 and 255, and the smaller mips are
                // all index 1.
                miptex.WriteByte((byte)(i < 256 ? ((i / 16 + i % 16) % 2 == 0 ? 1 : 255) : 1));
            }
            // A 256-entry palette follows: entry 1 is (shade, shade/2, 64), entry 255 is (0, 0,
            // 255), and every other entry is grey 32. Two padding bytes end the texture.
            Put(miptex, (short)256);
            for (int i = 0; i < 256; i++)
            {
                miptex.WriteByte((byte)(i == 1 ? shade : i == 255 ? 0 : 32));
                miptex.WriteByte((byte)(i == 1 ? shade / 2 : 32));
                miptex.WriteByte((byte)(i == 1 ? 64 : i == 255 ? 255 : 32));
            }
            miptex.Write(new byte[2], 0, 2);
            return miptex.ToArray();
        }

        private static byte[] Textures(string third)
        {
            byte[][] textures = { Miptex("brick", true, 200), Miptex("wadtex", false, 0), Miptex(third, true, 120) };
            var lump = new MemoryStream();
            Put(lump, textures.Length);
            // Offsets are measured from the lump start. The first texture begins past the count
            // and the offset table, and each later texture follows the previous one.
            int offset = 4 + 4 * textures.Length;
            foreach (byte[] texture in textures)
            {
                Put(lump, offset);
                offset += texture.Length;
            }
            foreach (byte[] texture in textures)
            {
                lump.Write(texture, 0, texture.Length);
            }
            return lump.ToArray();
        }

        /// <summary>A WAD3 holding one embedded miptex of the name.</summary>
        public static byte[] Wad(string texture)
        {
            byte[] miptex = Miptex(texture, true, 90);
            var wad = new MemoryStream();
            wad.Write(Encoding.ASCII.GetBytes("WAD3"), 0, 4);
            // The header declares one lump, with the directory placed after the 12-byte header and
            // the miptex.
            Put(wad, 1, 12 + miptex.Length);
            wad.Write(miptex, 0, miptex.Length);
            // The directory entry gives the data position 12 and equal stored and full sizes, then
            // four type, compression and padding bytes, then the 16-byte name.
            Put(wad, 12, miptex.Length, miptex.Length);
            wad.Write(new byte[] { 0x43, 0, 0, 0 }, 0, 4);
            var name = new byte[16];
            Encoding.ASCII.GetBytes(texture, 0, texture.Length, name, 0);
            wad.Write(name, 0, 16);
            return wad.ToArray();
        }

        /// <summary>A PAK holding the files, their paths relative to its root.</summary>
        public static byte[] Pak(params KeyValuePair<string, byte[]>[] files)
        {
            var pak = new MemoryStream();
            var data = new MemoryStream();
            foreach (var file in files)
            {
                data.Write(file.Value, 0, file.Value.Length);
            }
            pak.Write(Encoding.ASCII.GetBytes("PACK"), 0, 4);
            // The header gives the directory offset, past the 12-byte header and all the file
            // data, and the directory size at 64 bytes per entry. For example, one 1-byte file
            // puts the directory at 13 and makes a 77-byte archive.
            Put(pak, 12 + (int)data.Length, files.Length * 64);
            data.WriteTo(pak);
            int offset = 12;
            foreach (var file in files)
            {
                // Each entry is a 56-byte NUL-padded name, the data offset and the length. Offsets
                // accumulate in the same order the file data was written.
                var name = new byte[56];
                Encoding.ASCII.GetBytes(file.Key, 0, file.Key.Length, name, 0);
                pak.Write(name, 0, 56);
                Put(pak, offset, file.Value.Length);
                offset += file.Value.Length;
            }
            return pak.ToArray();
        }

        /// <summary>An uncompressed 2 by 2 true-colour TGA of one colour.</summary>
        public static byte[] Tga(byte r, byte g, byte b)
        {
            var tga = new MemoryStream();
            // This header describes an uncompressed true-colour image, 2 pixels wide and 2 high at
            // 24 bits per pixel. The pixels follow in blue, green, red order.
            tga.Write(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 2, 0, 24, 0 }, 0, 18);
            for (int i = 0; i < 4; i++)
            {
                tga.Write(new[] { b, g, r }, 0, 3);
            }
            return tga.ToArray();
        }

        private static void Put(Stream stream, params object[] values)
        {
            // The writer is flushed but not disposed, because disposing it would close the stream
            // that later calls still write to. Any value that is not an int, float, short or
            // ushort writes nothing.
            var writer = new BinaryWriter(stream);
            foreach (object value in values)
            {
                if (value is int) writer.Write((int)value);
                else if (value is float) writer.Write((float)value);
                else if (value is short) writer.Write((short)value);
                else if (value is ushort) writer.Write((ushort)value);
            }
            writer.Flush();
        }
    }
}
