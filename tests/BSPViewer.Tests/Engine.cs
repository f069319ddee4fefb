/*
 * Fixture shared by the engine suites. Each instance writes a fresh test map into its own temp
 * folder, then builds and initialises a CBSPEngine on a panel that all instances share. It sizes
 * the engine to the panel and sets the locator's user path to the folder's game subfolder. Helpers
 * load a map, render, and place the camera. Others read the log, the entity list and entity fields
 * by raw offsets. Dispose frees the engine and then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BSPViewer.Engine;
using BSPViewer.Engine.Cameras;
using BSPViewer.Types;
using BSPViewer.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BSPViewer.Tests
{
    /// <summary>
    /// A CBSPEngine made and initialised as the main window does, on a 320 by 240 panel under
    /// the test's X display, with a fresh test map in its own folder and the user path below it.
    /// </summary>
    public unsafe class Engine : IDisposable
    {
        private static Form Window;
        private static Panel View;
        public readonly CBSPEngine* Self;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bspviewer-" + Guid.NewGuid().ToString("N"));
        public readonly string Map;

        public Engine(string entities = null, string third = "{fence")
        {
            // The window is created and shown only by the first Engine, then kept for the rest of
            // the run.
            if (Window == null)
            {
                Window = new Form { ClientSize = new System.Drawing.Size(320, 240) };
                View = new Panel { Dock = DockStyle.Fill };
                Window.Controls.Add(View);
                Window.Show();
                Application.DoEvents();
            }
            this.Map = TestMap.Write(this.Folder, entities, 30, third);
            // The 232 bytes come from the module's own new, and Dispose releases them with its
            // delete after the destructor runs.
            this.Self = Module.CBSPEngine_Construct((CBSPEngine*)Module.@new(232u));
            Assert.True(Module.CBSPEngine_Initialize(this.Self, (HWND__*)View.Handle));
            Module.CEngine_Resize((CEngine*)this.Self, 320, 240);
            // The text buffer is freed right after the call, so the locator is expected to keep
            // its own copy of the path.
            IntPtr user = Marshal.StringToHGlobalAnsi(Path.Combine(this.Folder, "game"));
            Module.CResourceLocator_SetUserPath(Module.CBSPEngine_GetResourceLocator(this.Self), (sbyte*)user);
            Marshal.FreeHGlobal(user);
        }

        public CBSP* BSP { get { return Module.CBSPEngine_GetBSP(this.Self); } }
        public CFreeLookCamera* Camera { get { return Module.CBSPEngine_GetCamera(this.Self); } }
        public byte* Bytes(int offset) { return (byte*)this.BSP + offset; }
        public int Int(int offset) { return *(int*)this.Bytes(offset); }

        public bool Load(string file = null)
        {
            IntPtr path = Marshal.StringToHGlobalAnsi(file ?? this.Map);
            bool loaded = Module.CBSPEngine_LoadMap(this.Self, (sbyte*)path);
            Marshal.FreeHGlobal(path);
            return loaded;
        }

        public void Render()
        {
            Module.CBSPEngine_Render(this.Self);
        }

        /// <summary>Puts the camera at (x, y, z) with the yaw, level.</summary>
        public void Place(float x, float y, float z, float yaw)
        {
            CVector3 position;
            CVector2 angles;
            // Runs the camera constructor again on the existing camera, resetting its position and
            // its angles with a pitch of 0.
            Module.CFreeLookCamera_Construct(this.Camera, Module.CVector3_Construct(&position, x, y, z), Module.CVector2_Construct(&angles, yaw, 0f));
        }

        /// <summary>The log's lines, oldest first.</summary>
        public string Log
        {
            get
            {
                var lines = new List<string>();
                // The log's node ring starts at the head pointer at offset 16. Each node's first
                // field links to the next node, and its log object pointer sits at offset 16. The
                // walk stops when it returns to the head.
                byte* head = *(byte**)((byte*)Module.CBSPEngine_GetLog(this.Self) + 16);
                for (byte* node = *(byte**)head; node != head; node = *(byte**)node)
                {
                    lines.Add(new string(Module.CLogObject_GetString(*(CLogObject**)(node + 16))));
                }
                return string.Join("\n", lines);
            }
        }

        /// <summary>The map's entities in order.</summary>
        public List<IntPtr> Entities
        {
            get
            {
                var entities = new List<IntPtr>();
                // Walks the same kind of ring from the head pointer at offset 224 of the BSP; each
                // node holds an entity pointer at offset 16.
                byte* head = *(byte**)this.Bytes(224);
                for (byte* node = *(byte**)head; node != head; node = *(byte**)node)
                {
                    entities.Add((IntPtr)(*(void**)(node + 16)));
                }
                return entities;
            }
        }

        public static string Key(IntPtr entity, string key)
        {
            return Module.CBSP_GetKey((CBSP.CBSPEntity*)entity, key, null);
        }

        public static float[] Origin(IntPtr entity)
        {
            // The three origin floats follow the int at offset 0, which Edited sets to the
            // entity's index.
            float* origin = (float*)((byte*)entity + 4);
            return new[] { origin[0], origin[1], origin[2] };
        }

        public void Dispose()
        {
            // The engine is destructed before its memory is deleted, and the folder and everything
            // in it are removed last.
            Module.CBSPEngine_Destruct(this.Self);
            Module.delete(this.Self);
            Directory.Delete(this.Folder, true);
        }
    }
}
