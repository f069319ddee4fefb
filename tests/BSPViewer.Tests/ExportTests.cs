/*
 * Exports the loaded test map to a .3ds file through CBSP_Export and reads it back with lib3ds's
 * own loader. The check walks the loaded file's mesh, material and light lists by raw offsets. A
 * second test checks that export fails when no map is loaded and when the path cannot be written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace BSPViewer.Tests
{
    /// <summary>The export to .3ds, read back with lib3ds's own loader.</summary>
    public unsafe class ExportTests
    {
        /// <summary>
        /// A file returned by lib3ds_file_load must be released with lib3ds_file_free, not with the
        /// module's delete.
        /// </summary>
        [DllImport("lib3ds-1.so.3")]
        private static extern byte* lib3ds_file_load(sbyte* filename);

        [DllImport("lib3ds-1.so.3")]
        private static extern void lib3ds_file_free(byte* file);

        private static bool Export(Engine engine, string file)
        {
            IntPtr path = Marshal.StringToHGlobalAnsi(file);
            bool saved = Module.CBSP_Export(engine.BSP, (sbyte*)path);
            Marshal.FreeHGlobal(path);
            return saved;
        }

        [Fact]
        public void TheMapIsWrittenWithItsMeshesMaterialsAndLight()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                string file = Path.Combine(engine.Folder, "test.3ds");
                Assert.True(Export(engine, file));
                IntPtr path = Marshal.StringToHGlobalAnsi(file);
                byte* loaded = lib3ds_file_load((sbyte*)path);
                Marshal.FreeHGlobal(path);
                Assert.True(loaded != null);
                var meshes = new List<string>();
                // Each list is singly linked, with its next pointer at offset 8 and its name at
                // offset 16, and ends at null.
                for (byte* mesh = *(byte**)(loaded + 576); mesh != null; mesh = *(byte**)(mesh + 8))
                {
                    meshes.Add(new string((sbyte*)(mesh + 16)) + " " + *(uint*)(mesh + 152) + " " + *(uint*)(mesh + 184) + " " + *(uint*)(mesh + 200));
                    byte* faces = *(byte**)(mesh + 208);
                    // The first face of each mesh must name one of the two solid textures as its
                    // material.
                    Assert.Contains(new string((sbyte*)(faces + 8)), new[] { "brick", "wadtex" });
                    Assert.True(*(ushort*)(faces + 76) < *(uint*)(mesh + 152));
                }
                // The meshes are sorted so that the check does not depend on the order in which
                // they were written.
                meshes.Sort();
                Assert.Equal(new[] { "model0 60 60 30", "model1 24 24 12" }, meshes);
                var materials = new List<string>();
                for (byte* material = *(byte**)(loaded + 568); material != null; material = *(byte**)(material + 8))
                {
                    materials.Add(new string((sbyte*)(material + 16)));
                }
                // Ordinal order puts "{fence" last, because '{' comes after the lowercase letters.
                materials.Sort(StringComparer.Ordinal);
                Assert.Equal(new[] { "brick", "wadtex", "{fence" }, materials);
                byte* light = *(byte**)(loaded + 592);
                // There must be exactly one light. Its position equals the origin of entity 2 in
                // the test map.
                Assert.True(light != null && *(byte**)light == null);
                Assert.Equal(new[] { -64f, -64f, 32f }, new[] { *(float*)(light + 96), *(float*)(light + 100), *(float*)(light + 104) });
                Assert.Equal(128f / 255f, *(float*)(light + 92), 4);
                lib3ds_file_free(loaded);
                Assert.Contains("Exported the map to " + file, engine.Log);
            }
        }

        [Fact]
        public void APathThatCannotBeWrittenReportsFailure()
        {
            using (var engine = new Engine())
            {
                // Export before any map is loaded must fail. After loading, writing into a folder
                // that does not exist must also fail and log an error.
                Assert.False(Export(engine, Path.Combine(engine.Folder, "test.3ds")));
                Assert.True(engine.Load());
                Assert.False(Export(engine, Path.Combine(engine.Folder, "no", "such", "folder.3ds")));
                Assert.Contains("Error exporting the map to", engine.Log);
            }
        }
    }
}
