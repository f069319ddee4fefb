/*
 * Tests the viewer end to end on the test map. The real program is started under mono with the map
 * on its command line. Other tests cover loading and unloading, refused and partly broken files,
 * entity text parsing, and gamma. The rest cover the locator's search order, camera movement and a
 * rendered frame. Most tests use an Engine fixture and read CBSP fields at raw offsets. The gamma
 * helper and the locator's search run without a loaded map.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using BSPViewer.Engine;
using BSPViewer.Types;
using BSPViewer.Utils;
using Xunit;

namespace BSPViewer.Tests
{
    /// <summary>Start, open a map, render and move, close.</summary>
    public unsafe class MapTests
    {
        [Fact]
        public void TheProgramStartsAndOpensTheMapOfItsCommandLine()
        {
            using (var engine = new Engine())
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BSPViewer.exe");
                // Runs BSPViewer.exe from the test output folder under mono, with the map path as
                // its only argument, and captures standard output.
                var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + engine.Map) { UseShellExecute = false, RedirectStandardOutput = true };
                using (Process process = Process.Start(start))
                {
                    var output = new System.Text.StringBuilder();
                    var loaded = new ManualResetEvent(false);
                    // The handler runs on a reader thread, so output is appended under a lock.
                    // Data is null when the stream closes, which is why null is tested before the
                    // prefix.
                    process.OutputDataReceived += (s, e) =>
                    {
                        lock (output)
                        {
                            output.AppendLine(e.Data);
                        }
                        if (e.Data != null && e.Data.StartsWith("Loaded " + engine.Map + ": 21 faces"))
                        {
                            loaded.Set();
                        }
                    };
                    process.BeginOutputReadLine();
                    // Waits up to 60 seconds for the load line with its face count, then one more
                    // second. A program still running at that point passes and is killed; one that
                    // has exited fails the second assert.
                    bool found = loaded.WaitOne(60000);
                    bool exited = process.WaitForExit(1000);
                    if (!exited)
                    {
                        process.Kill();
                    }
                    Assert.True(found, "no map loaded: " + output);
                    Assert.False(exited, "the window should stay open");
                }
            }
        }

        [Fact]
        public void OpeningTheMapFillsFacesTexturesEntitiesAndTheStart()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                Assert.True(Module.CBSPEngine_IsMapLoaded(engine.Self));
                // The int at offset 268 must equal 21, the same face count that the command-line
                // test waits for in the output.
                Assert.Equal(21, engine.Int(268));
                Assert.Equal(4, engine.Entities.Count);
                Assert.Equal("func_wall", Engine.Key(engine.Entities[3], "classname"));
                CVector3 start;
                // The start position is read through the returned pointer for x and through the
                // start local for y and z. These agree because the call fills start.
                Assert.Equal(new[] { -96f, 0f, 0f }, new[] { ((float*)Module.CBSP_GetStartPosition(engine.BSP, &start))[0], ((float*)&start)[1], ((float*)&start)[2] });
                CStringList* wads = Module.CBSP_GetWADList(engine.BSP);
                Assert.Equal(1u, Module.CStringList_GetCount(wads));
                Assert.Equal("test.wad", new string(Module.CStringList_Get(wads, 0)));
                // Three texture records at 32-byte steps must each have a non-zero first field,
                // matching the manager's count of three.
                byte* textures = *(byte**)engine.Bytes(160);
                for (int i = 0; i < 3; i++)
                {
                    Assert.NotEqual(0u, *(uint*)(textures + i * 32));
                }
                Assert.Equal(3u, Module.CTextureManager_GetTextureCount(*(CTextureManager**)((byte*)engine.Self + 128)));
                Assert.NotEqual(0u, *(uint*)(*(byte**)engine.Bytes(104) + 12));
                // Unloading clears the loaded flag and empties the entity list.
                Module.CBSPEngine_UnloadMap(engine.Self);
                Assert.False(Module.CBSPEngine_IsMapLoaded(engine.Self));
                Assert.Empty(engine.Entities);
            }
        }

        [Fact]
        public void FilesThatAreNotBSP30AreRefusedAndAMissingWADIsLogged()
        {
            using (var engine = new Engine())
            {
                string text = Path.Combine(engine.Folder, "notes.bsp");
                // The text is long enough for a header, so it is refused for its content, not for
                // being too short.
                File.WriteAllText(text, "not a map at all, but long enough to hold a BSP header of one hundred and twenty-four bytes...........");
                Assert.False(engine.Load(text));
                Assert.Contains("not a BSP file", engine.Log);
                Assert.False(engine.Load(Path.Combine(engine.Folder, "missing.bsp")));
                Assert.Contains("could not be opened", engine.Log);
                // A version 29 file is refused by its version. Afterwards the BSP is not loaded
                // and the int at offset 268 is back to 0.
                string old = TestMap.Write(Path.Combine(engine.Folder, "old"), null, 29);
                Assert.False(engine.Load(old));
                Assert.Contains("BSP version 29 is not supported", engine.Log);
                Assert.False(Module.CBSP_GetLoaded(engine.BSP));
                Assert.Equal(0, engine.Int(268));
                // With the WAD deleted, loading still succeeds. It logs the missing texture and
                // leaves the second record's first field at zero.
                File.Delete(Path.Combine(engine.Folder, "test.wad"));
                Assert.True(engine.Load());
                Assert.Contains("Texture wadtex not found.", engine.Log);
                Assert.Equal(0u, *(uint*)(*(byte**)engine.Bytes(160) + 32));
            }
        }

        [Fact]
        public void EntitiesAreParsedIntoPairsThatGetValueReads()
        {
            // The text holds three blocks: worldspawn, a light spread over several lines with
            // origin, _light and rendercolor keys, and an unterminated block. The unterminated
            // block still counts as an entity but has no classname.
            using (var engine = new Engine("{ \"classname\" \"worldspawn\" }\n{\n\"classname\" \"light\" \"origin\" \"1 2.5 -3\"\n\"_light\" \"x\"\n\"rendercolor\" \"10 20 30\" }\n{ \"broken"))
            {
                Assert.True(engine.Load());
                Assert.Equal(3, engine.Entities.Count);
                IntPtr light = engine.Entities[1];
                Assert.Equal(new[] { 1f, 2.5f, -3f }, Engine.Origin(light));
                IntPtr key = Marshal.StringToHGlobalAnsi("_LIGHT");
                // Asking for "_LIGHT" returns the value of "_light", so keys match regardless of
                // case.
                Assert.Equal("x", new string(Module.CBSPEntity_GetValue((CBSP.CBSPEntity*)light, (sbyte*)key)));
                Marshal.FreeHGlobal(key);
                // The rendercolor "10 20 30" is stored as three bytes at offsets 36 to 38 of the
                // entity.
                Assert.Equal(new byte[] { 10, 20, 30 }, new[] { ((byte*)light)[36], ((byte*)light)[37], ((byte*)light)[38] });
                Assert.Null(Engine.Key(engine.Entities[2], "classname"));
                IntPtr text = Marshal.StringToHGlobalAnsi("  x {");
                // With the flag false, the search gives up at the x before the brace and returns
                // null. With it true, it passes over the x to the brace at offset 4.
                Assert.True(Module.CBSP_FindToken(engine.BSP, (sbyte*)text, (sbyte)'{', false) == null);
                Assert.True(Module.CBSP_FindToken(engine.BSP, (sbyte*)text, (sbyte)'{', true) == (sbyte*)text + 4);
                Marshal.FreeHGlobal(text);
            }
        }

        [Fact]
        public void GammaBrightensTheLightmapsAndAChangeRemakesThem()
        {
            // Gamma 1 leaves 64 as it is, gamma 2 doubles it to 128, and 255 at gamma 3 stays at
            // 255 instead of passing the byte range.
            Assert.Equal(64, Module.CBSP_CorrectGamma(64, 1f));
            Assert.Equal(128, Module.CBSP_CorrectGamma(64, 2f));
            Assert.Equal(255, Module.CBSP_CorrectGamma(255, 3f));
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                // After the change, the next frame must leave the same field non-zero that loading
                // sets, and the engine's float at offset 224 must hold 2.5.
                Module.CBSP_SetGammaCorrection(engine.BSP, 2.5f);
                engine.Render();
                Assert.NotEqual(0u, *(uint*)(*(byte**)engine.Bytes(104) + 12));
                Assert.Equal(2.5f, *(float*)((byte*)engine.Self + 224));
            }
        }

        [Fact]
        public void TheLocatorSearchesTheMapFolderThenTheMODThenValve()
        {
            using (var engine = new Engine())
            {
                CResourceLocator* locator = Module.CBSPEngine_GetResourceLocator(engine.Self);
                string user = Path.Combine(engine.Folder, "game");
                // Each of mod, valve and map gets an a.txt holding its own folder name; b.txt
                // exists only in valve.
                foreach (string folder in new[] { "mod", "valve", "map" })
                {
                    Directory.CreateDirectory(Path.Combine(user, folder));
                    File.WriteAllText(Path.Combine(user, folder, "a.txt"), folder);
                }
                File.WriteAllText(Path.Combine(user, "valve", "b.txt"), "valve");
                IntPtr text = Marshal.StringToHGlobalAnsi(user);
                Module.CResourceLocator_SetUserPath(locator, (sbyte*)text);
                Marshal.FreeHGlobal(text);
                text = Marshal.StringToHGlobalAnsi("mod");
                Module.CResourceLocator_SetMOD(locator, (sbyte*)text);
                Marshal.FreeHGlobal(text);
                // Setting a MOD is expected to give two search paths.
                Assert.Equal(2u, Module.CResourceLocator_GetPathCount(locator));
                // The folder given to the search wins over both paths, the MOD wins over valve,
                // valve is the fallback, and a file found nowhere gives null.
                Assert.Equal("map", Find(locator, Path.Combine(user, "map"), "a.txt"));
                Assert.Equal("mod", Find(locator, null, "a.txt"));
                Assert.Equal("valve", Find(locator, Path.Combine(user, "map"), "b.txt"));
                Assert.Null(Find(locator, null, "c.txt"));
            }
        }

        private static string Find(CResourceLocator* locator, string folder, string file)
        {
            // A null folder is passed as a null pointer. FreeHGlobal does nothing for IntPtr.Zero,
            // so both buffers can be freed the same way.
            IntPtr folderText = folder == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(folder);
            IntPtr fileText = Marshal.StringToHGlobalAnsi(file);
            // The locator fills this buffer with the found path. Reading that file's content tells
            // the test which folder won.
            sbyte* result = stackalloc sbyte[260];
            bool found = Module.CResourceLocator_FindFile(locator, (sbyte*)folderText, (sbyte*)fileText, result);
            Marshal.FreeHGlobal(fileText);
            Marshal.FreeHGlobal(folderText);
            return found ? File.ReadAllText(new string(result)) : null;
        }

        [Fact]
        public void TheCameraWalksAlongTheYawStrafesAcrossAndClampsThePitch()
        {
            using (var engine = new Engine())
            {
                // From the origin at yaw π/2, Move(10, 0) followed by Move(0, 5, 2) must end with
                // x and y both at 10, to three places.
                engine.Place(0, 0, 0, (float)Math.PI / 2);
                Module.CFreeLookCamera_Move(engine.Camera, 10f, 0f);
                Module.CFreeLookCamera_Move(engine.Camera, 0f, 5f, 2f);
                CVector3 position;
                float* p = (float*)Module.CCamera_GetPosition((BSPViewer.Engine.Cameras.CCamera*)engine.Camera, &position);
                Assert.Equal(10f, p[0], 3);
                Assert.Equal(10f, p[1], 3);
                // Yaw drops by 0.5, while the pitch request of 3 ends at 1.5, so the pitch is
                // clamped. At that pitch the target lies below the camera.
                Module.CFreeLookCamera_Rotate(engine.Camera, 0.5f, 3f);
                CVector2 angles;
                float* a = (float*)Module.CFreeLookCamera_GetAngles(engine.Camera, &angles);
                Assert.Equal((float)Math.PI / 2 - 0.5f, a[0], 4);
                Assert.Equal(1.5f, a[1]);
                CVector3 target;
                Assert.True(((float*)Module.CCamera_GetTarget((BSPViewer.Engine.Cameras.CCamera*)engine.Camera, &target))[2] < p[2]);
            }
        }

        [Fact]
        public void AFrameDrawsTheVisibleFacesAndClosingEmptiesIt()
        {
            using (var engine = new Engine())
            {
                Assert.True(engine.Load());
                engine.Render();
                // One frame of the test map visits two leaves and draws 16 faces. After unloading,
                // the next frame draws none.
                Assert.Equal(2, (int)Module.CBSP_GetLeafCount(engine.BSP));
                Assert.Equal(10 + 6, (int)Module.CBSP_GetFaceCount(engine.BSP));
                Module.CBSPEngine_UnloadMap(engine.Self);
                engine.Render();
                Assert.Equal(0u, Module.CBSP_GetFaceCount(engine.BSP));
            }
        }
    }
}
