/*
 * Checks the renderer's culling switches, transparency order, VIS decompression, frustum
 * extraction and sky loading against the map TestMap writes. Counts renders a frame and then reads
 * the face and leaf counts the BSP kept for that frame. Each switch or camera move must therefore
 * be followed by a render before the counts mean anything.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BSPViewer.Engine;
using BSPViewer.Types;
using Xunit;

namespace BSPViewer.Tests
{
    /// <summary>The view switches, culling, transparency, special textures, the sky.</summary>
    public unsafe class ViewTests
    {
        private static int[] Counts(Engine engine)
        {
            engine.Render();
            return new[] { (int)Module.CBSP_GetFaceCount(engine.BSP), (int)Module.CBSP_GetLeafCount(engine.BSP) };
        }

        [Fact]
        public void VISAndFrustumCullingDropTheLeavesAndFreezeHoldsThem()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                // 16 is two leaves' 10 world faces plus the 6 box faces. Turning VIS off adds the
                // third leaf's 5 faces, giving 21.
                Assert.Equal(new[] { 16, 2 }, Counts(engine));
                Module.CBSP_SetCullVIS(engine.BSP, false);
                Assert.Equal(new[] { 21, 3 }, Counts(engine));
                // At x -96 with yaw pi, the frustum keeps leaf 1 alone, with its 5 faces.
                engine.Place(-96, 0, 0, (float)Math.PI);
                Assert.Equal(new[] { 5, 1 }, Counts(engine));
                Module.CBSP_SetCullFrustum(engine.BSP, false);
                Assert.Equal(new[] { 21, 3 }, Counts(engine));
                Module.CBSP_SetCullFrustum(engine.BSP, true);
                Module.CBSP_SetCullVIS(engine.BSP, true);
                Assert.Equal(new[] { 5, 1 }, Counts(engine));
                // While the scene is frozen, moving the camera must not change what is drawn, so
                // the counts stay those of the frozen view.
                Module.CBSPEngine_SetFreezeScene(engine.Self, true);
                engine.Place(100, 0, 0, (float)Math.PI);
                Assert.Equal(new[] { 5, 1 }, Counts(engine));
                Assert.Equal(1, engine.Int(288));
                Module.CBSPEngine_SetFreezeScene(engine.Self, false);
                // Unfrozen at x 100, the camera is in leaf 3, whose VIS row sees leaves 2 and 3,
                // giving 10 faces.
                Assert.Equal(new[] { 10, 2 }, Counts(engine));
                Assert.Equal(3, engine.Int(288));
            }
        }

        [Fact]
        public void SpecialTexturesAndEntitiesAreDrawnOnlyWhenSwitchedOn()
        {
            // aaatrigger replaces the fence texture, so that face stays hidden until special
            // textures are switched on. Switching entities off then drops the 6 box faces, taking
            // the count from 16 to 10.
            using (var engine = new Engine(null, "aaatrigger"))
            {
                Assert.True(engine.Load());
                Assert.Equal(16 - 1, Counts(engine)[0]);
                Module.CBSP_SetRenderSpecial(engine.BSP, true);
                Assert.Equal(16, Counts(engine)[0]);
                Module.CBSP_SetRenderEntities(engine.BSP, false);
                Assert.Equal(10, Counts(engine)[0]);
            }
        }

        [Fact]
        public void TransparentFacesAreSortedFarthestFirst()
        {
            // Each entry is a float distance followed by an int face index stored in the next
            // float slot.
            float* entries = stackalloc float[8];
            float[] distances = { 5f, 50f, 20f, 50f };
            for (int i = 0; i < 4; i++)
            {
                entries[i * 2] = distances[i];
                *(int*)(entries + i * 2 + 1) = i;
            }
            Module.CBSP_SortTransparent(entries, 4);
            // The entries are sorted farthest first, and the two 50s keep their input order, 1
            // before 3.
            Assert.Equal(new[] { 50f, 50f, 20f, 5f }, new[] { entries[0], entries[2], entries[4], entries[6] });
            Assert.Equal(new[] { 1, 3, 2, 0 }, new[] { *(int*)(entries + 1), *(int*)(entries + 3), *(int*)(entries + 5), *(int*)(entries + 7) });
        }

        [Fact]
        public void AVISRowIsDecompressedWithItsZeroRuns()
        {
            // Nonzero bytes are masks for 8 leaves, bit 0 first, starting at leaf 1, and a 0 is
            // followed by a count of zero bytes. Here 0x05 marks leaves 1 and 3, 0x00 0x02 skips
            // leaves 9 to 24, and 0x81 marks 25 and 32. Leaves 33 to 40 lie past the row and stay
            // 0.
            byte* row = stackalloc byte[4];
            row[0] = 0x05;
            row[1] = 0x00;
            row[2] = 0x02;
            row[3] = 0x81;
            // The visible array is indexed by leaf number starting at 1, so 40 leaves need 41
            // bytes.
            byte* visible = stackalloc byte[41];
            Module.CBSP_DecompressVIS(row, 4, 40, visible);
            for (int leaf = 1; leaf <= 40; leaf++)
            {
                Assert.Equal(leaf == 1 || leaf == 3 || leaf == 25 || leaf == 32 ? 1 : 0, visible[leaf]);
            }
        }

        [Fact]
        public void TheFrustumPlanesComeFromTheGLMatrices()
        {
            using (var engine = new Engine())
            {
                Assert.True(Module.CEngine_MakeCurrent((CEngine*)engine.Self));
                // This sets a 90-degree field of view, aspect 1, near 1 and far 100, with an
                // identity model-view. At z -50 the view then spans x from -50 to 50.
                Module.glMatrixMode(0x1701);
                Module.glLoadIdentity();
                Module.gluPerspective(90.0, 1.0, 1.0, 100.0);
                Module.glMatrixMode(0x1700);
                Module.glLoadIdentity();
                CFrustum* frustum = *(CFrustum**)((byte*)engine.Self + 120);
                // Update reads the current GL matrices, so it must run while the context is
                // current.
                Module.CFrustum_Update(frustum);
                Module.CEngine_ReleaseCurrent((CEngine*)engine.Self);
                CVector3 point;
                Assert.True(Module.CFrustum_ContainsPoint(frustum, Module.CVector3_Construct(&point, 0f, 0f, -50f)));
                Assert.True(Module.CFrustum_ContainsPoint(frustum, Module.CVector3_Construct(&point, 40f, 0f, -50f)));
                // x 60 is past the half-width of 50 at that depth. z 5 is behind the camera, and z
                // -150 is beyond the far plane.
                Assert.False(Module.CFrustum_ContainsPoint(frustum, Module.CVector3_Construct(&point, 60f, 0f, -50f)));
                Assert.False(Module.CFrustum_ContainsPoint(frustum, Module.CVector3_Construct(&point, 0f, 0f, 5f)));
                Assert.False(Module.CFrustum_ContainsPoint(frustum, Module.CVector3_Construct(&point, 0f, 0f, -150f)));
                float* plane = (float*)frustum + 16;
                // The planes are normalised, so the normal's length is 1 to 4 decimal places.
                Assert.Equal(1.0, Math.Sqrt(plane[0] * plane[0] + plane[1] * plane[1] + plane[2] * plane[2]), 4);
                float* box = stackalloc float[6];
                // A box from x 55 to 70 and z -60 to -40 overlaps the view, because at z -60 the
                // view allows x up to 60. Moving its min x to 61 puts the box wholly outside.
                box[0] = 55f; box[1] = -1f; box[2] = -60f; box[3] = 70f; box[4] = 1f; box[5] = -40f;
                Assert.True(Module.CFrustum_ContainsBox(frustum, (CBoundingBox*)box));
                box[0] = 61f;
                Assert.False(Module.CFrustum_ContainsBox(frustum, (CBoundingBox*)box));
            }
        }

        [Fact]
        public void TheSkyLoadsSixImagesAndAMissingOneIsLogged()
        {
            using (var engine = new Engine())
            {
                // The sky images go under the user path's valve folder, since valve is the default
                // MOD.
                string env = Path.Combine(engine.Folder, "game", "valve", "gfx", "env");
                Directory.CreateDirectory(env);
                foreach (string side in new[] { "rt", "bk", "lf", "ft", "up", "dn" })
                {
                    File.WriteAllBytes(Path.Combine(env, "test" + side + ".tga"), TestMap.Tga(10, 20, 200));
                }
                IntPtr user = Marshal.StringToHGlobalAnsi(Path.Combine(engine.Folder, "game"));
                Module.CResourceLocator_SetUserPath(Module.CBSPEngine_GetResourceLocator(engine.Self), (sbyte*)user);
                Marshal.FreeHGlobal(user);
                Assert.True(engine.Load());
                CSky* sky = Module.CBSPEngine_GetSky(engine.Self);
                Assert.True(Module.CSky_GetLoaded(sky));
                for (int i = 0; i < 6; i++)
                {
                    // Each of the six sides must hold a nonzero value once the sky is loaded.
                    Assert.NotEqual(0u, ((uint*)((byte*)sky + 4))[i]);
                }
                engine.Render();
                // Reloading after deleting one side must leave the sky unloaded and log the
                // missing path.
                File.Delete(Path.Combine(env, "testup.tga"));
                Assert.True(engine.Load());
                Assert.False(Module.CSky_GetLoaded(sky));
                Assert.Contains("gfx/env/testup.tga not found", engine.Log);
            }
        }
    }
}
