/*
 * Tests entity picking, edits to a loaded map and point file loading. Picking needs a rendered
 * frame and the engine's context made current around MousePick. Edits are built as standalone
 * entities by Edited, passed to CBSP_ApplyEntity or CBSP_SetEntity, and deleted right after. The
 * map is therefore expected to keep its own copy of whatever it takes from them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BSPViewer.Engine;
using Xunit;

namespace BSPViewer.Tests
{
    /// <summary>Picking, editing through CBSP_ApplyEntity, the point file.</summary>
    public unsafe class EntityTests
    {
        [Fact]
        public void AClickOnTheBrushEntitySelectsItAndAClickOnNothingClearsIt()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                // From (40, 64, -40) at yaw 0, the centre pixel of the 320 by 240 view should hit
                // the brush entity, the fourth in the list. A corner pixel hits nothing and clears
                // the selection.
                engine.Place(40, 64, -40, 0f);
                engine.Render();
                Assert.True(Module.CEngine_MakeCurrent((CEngine*)engine.Self));
                Module.CBSPEngine_MousePick(engine.Self, 160, 120);
                Assert.True(Module.CBSP_GetSelectedEntity(engine.BSP) == (CBSP.CBSPEntity*)engine.Entities[3]);
                Module.CBSPEngine_MousePick(engine.Self, 5, 5);
                Module.CEngine_ReleaseCurrent((CEngine*)engine.Self);
                Assert.True(Module.CBSP_GetSelectedEntity(engine.BSP) == null);
            }
        }

        private static CBSP.CBSPEntity* Edited(int index, params string[] pairs)
        {
            // A 56-byte entity gets its index in its first int. Each AppendPair call receives the
            // pair returned by the call before it, starting from null, so the pairs chain in the
            // order given.
            CBSP.CBSPEntity* entity = Module.CBSPEntity_Construct((CBSP.CBSPEntity*)Module.@new(56u));
            *(int*)entity = index;
            CBSP.CBSPEntityPair* last = null;
            for (int i = 0; i < pairs.Length; i += 2)
            {
                last = Module.CBSPEntity_AppendPair(entity, last, (sbyte*)Marshal.StringToHGlobalAnsi(pairs[i]), (sbyte*)Marshal.StringToHGlobalAnsi(pairs[i + 1]));
            }
            return entity;
        }

        [Fact]
        public void ApplyingAChangedOriginMovesOnlyThatEntity()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                // This changes only the origin of entity 3. Afterwards the rendercolor key must be
                // absent, and entity 2 must keep its origin of (-64, -64, 32).
                CBSP.CBSPEntity* edit = Edited(3, "classname", "func_wall", "model", "*1", "origin", "0 -64 8");
                Module.CBSP_ApplyEntity(engine.BSP, edit);
                Module.CBSPEntity_ScalarDelete(edit, 1u);
                Assert.Equal(new[] { 0f, -64f, 8f }, Engine.Origin(engine.Entities[3]));
                Assert.Equal("0 -64 8", Engine.Key(engine.Entities[3], "origin"));
                Assert.Null(Engine.Key(engine.Entities[3], "rendercolor"));
                Assert.Equal(new[] { -64f, -64f, 32f }, Engine.Origin(engine.Entities[2]));
                // The camera stands 40 units back on y from the new origin. A centre pick that
                // still selects entity 3 shows that the apply moved its drawn geometry, not just
                // its key.
                engine.Place(0, -64 - 40, 8, (float)Math.PI / 2);
                engine.Render();
                Assert.True(Module.CEngine_MakeCurrent((CEngine*)engine.Self));
                Module.CBSPEngine_MousePick(engine.Self, 160, 120);
                Module.CEngine_ReleaseCurrent((CEngine*)engine.Self);
                Assert.True(Module.CBSP_GetSelectedEntity(engine.BSP) == (CBSP.CBSPEntity*)engine.Entities[3]);
            }
        }

        [Fact]
        public void AnEntityOfAnIndexNotInTheMapChangesNothing()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                // Index 99 matches none of the map's four entities, so the count and the keys of
                // entities 1 and 2 must stay as they were.
                CBSP.CBSPEntity* edit = Edited(99, "classname", "light", "origin", "1 1 1");
                Module.CBSP_SetEntity(engine.BSP, edit);
                Module.CBSPEntity_ScalarDelete(edit, 1u);
                Assert.Equal(4, engine.Entities.Count);
                Assert.Equal("info_player_start", Engine.Key(engine.Entities[1], "classname"));
                Assert.Equal("-64 -64 32", Engine.Key(engine.Entities[2], "origin"));
            }
        }

        [Fact]
        public void ThePointFileBesideTheMapIsLoadedAndAMissingOneIsLogged()
        {
            using (var engine = new Engine())
            {
                // The point file has the map's name with a .pts extension. The blank line is
                // skipped, which leaves three points. The last point's coordinates are expected at
                // floats 8 to 10 of the array stored at offset 8.
                File.WriteAllText(Path.ChangeExtension(engine.Map, ".pts"), "-96 0 0\n0 0 0\n\n96 10.5 -8\n");
                Assert.True(engine.Load());
                CPTS* pts = Module.CBSPEngine_GetPTS(engine.Self);
                Assert.True(Module.CPTS_GetLoaded(pts));
                Assert.Equal(3, *(int*)((byte*)pts + 4));
                float* points = *(float**)((byte*)pts + 8);
                Assert.Equal(new[] { 96f, 10.5f, -8f }, new[] { points[8], points[9], points[10] });
                Assert.Contains("Loaded point file", engine.Log);
                IntPtr missing = Marshal.StringToHGlobalAnsi(Path.Combine(engine.Folder, "none.pts"));
                // A failed load returns false, clears the loaded flag and writes an error line to
                // the log.
                Assert.False(Module.CPTS_Load(pts, (sbyte*)missing));
                Marshal.FreeHGlobal(missing);
                Assert.False(Module.CPTS_GetLoaded(pts));
                Assert.Contains("Error loading point file", engine.Log);
            }
        }
    }
}
