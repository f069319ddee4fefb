/*
 * Hosts a native BSP engine in a WinForms window and drives it from menus, a timer and the mouse.
 * The constructor allocates and constructs the engine and builds the menus, whose handlers fetch
 * the engine or its BSP each time they run. Shown initialises the engine on the view panel's
 * window handle, loads any command-line map and starts the 15 ms render timer; FormClosed stops
 * the timer before destructing and freeing the engine. Each tick moves and turns the camera from
 * keyboard and cursor state, then renders. CEntityProperties copies the selected entity's pairs
 * into a grid and, on OK, sends an edited copy back by the entity's index.
 */
namespace BSPViewer
{
    using BSPViewer.Engine;
    using BSPViewer.Engine.Cameras;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The main window: a GL view of the engine over the whole client area, the File, View and
    /// Entity menus, and a render loop that moves the camera from the keys and the mouse.
    /// </summary>
    public unsafe class CBSPViewer : Form
    {
        /// <summary>
        /// Owned by this form: constructed in the constructor, destructed and freed in FormClosed
        /// and set to null after, which ResizeView checks.
        /// </summary>
        private CBSPEngine* Engine;
        private readonly string sMap;
        private readonly Panel pnlView = new Panel();
        private readonly MenuStrip mnuMain = new MenuStrip();
        private readonly ToolStripMenuItem mnuView = new ToolStripMenuItem("&View");
        private readonly ToolStripMenuItem mnuEntity = new ToolStripMenuItem("&Entity");
        private readonly Timer tmrRender = new Timer();
        /// <summary>
        /// Where the button went down, in panel coordinates; MouseUp compares against it to tell a
        /// click (pick) from a drag (look).
        /// </summary>
        private Point MouseDownPoint;
        /// <summary>
        /// True from MouseDown to MouseUp; RenderFrame turns the camera only while it is set and a
        /// mouse button is still held.
        /// </summary>
        private bool bLooking;
        /// <summary>
        /// Last cursor position in screen coordinates from GetCursorPos; each frame's turn is the
        /// difference to the next reading.
        /// </summary>
        private int iCursorX, iCursorY;

        public CBSPViewer(string sCommandLine)
        {
            // Surrounding spaces go first, then quotes, so a quoted path padded with spaces
            // becomes the bare path; an empty result means Shown loads no map.
            this.sMap = sCommandLine.Trim().Trim('"');
            this.Text = "BSPViewer";
            this.ClientSize = new Size(800, 600);
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (s, e) => this.OpenMap());
            file.DropDownItems.Add("&Close", null, (s, e) => this.CloseMap());
            ToolStripItem export = file.DropDownItems.Add("&Export...", null, (s, e) => this.ExportMap());
            // Re-evaluated each time File opens, so Export is enabled only while the engine
            // reports a loaded map.
            file.DropDownOpening += (s, e) => export.Enabled = Module.CBSPEngine_IsMapLoaded(this.Engine);
            file.DropDownItems.Add("&Options...", null, (s, e) => this.ShowOptions());
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (s, e) => this.Close());
            this.mnuView.DropDownOpening += (s, e) => this.UpdateViewMenu();
            this.mnuEntity.DropDownItems.Add("&Properties...", null, (s, e) => this.EditEntity());
            // Properties is enabled only while the map has a selected entity; a double-click on
            // the panel reaches EditEntity regardless, which checks for null itself.
            this.mnuEntity.DropDownOpening += (s, e) => this.mnuEntity.DropDownItems[0].Enabled = Module.CBSP_GetSelectedEntity(Module.CBSPEngine_GetBSP(this.Engine)) != null;
            this.mnuMain.Items.AddRange(new ToolStripItem[] { file, this.mnuView, this.mnuEntity });
            this.pnlView.Dock = DockStyle.Fill;
            this.pnlView.BackColor = Color.Black;
            // Reading the cursor here sets the start of the first look delta, so a turn does not
            // jump by however far the cursor moved since the last drag.
            this.pnlView.MouseDown += (s, e) => { this.MouseDownPoint = e.Location; this.bLooking = true; this.ReadCursor(); };
            this.pnlView.MouseUp += this.pnlView_MouseUp;
            this.pnlView.DoubleClick += (s, e) => this.EditEntity();
            this.pnlView.Resize += (s, e) => this.ResizeView();
            this.Controls.Add(this.pnlView);
            this.Controls.Add(this.mnuMain);
            this.MainMenuStrip = this.mnuMain;
            // The View menu is built before the engine exists; its delegates read this.Engine only
            // when an item is clicked or the menu opens.
            this.BuildViewMenu();
            // A raw block of 232 bytes is constructed in place; FormClosed destructs it and then
            // deletes it, in that order.
            this.Engine = Module.CBSPEngine_Construct((CBSPEngine*)Module.@new(232u));
            // The WinForms timer ticks on the UI thread, so rendering never runs at the same time
            // as menu handlers calling into the engine.
            this.tmrRender.Interval = 15;
            this.tmrRender.Tick += (s, e) => this.RenderFrame();
            // Initialisation needs the panel's window handle, so it waits for Shown, and the timer
            // is started only after it.
            this.Shown += this.CBSPViewer_Shown;
            this.FormClosed += this.CBSPViewer_FormClosed;
        }

        private void CBSPViewer_Shown(object sender, EventArgs e)
        {
            Module.CBSPEngine_Initialize(this.Engine, (HWND__*)this.pnlView.Handle);
            // Sends the panel's current size right after initialisation, before any map loads or
            // frame renders.
            this.ResizeView();
            if (this.sMap.Length > 0)
            {
                this.LoadMap(this.sMap);
            }
            this.tmrRender.Start();
        }

        private void CBSPViewer_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer stops first so no tick reaches an engine that is already destructed.
            this.tmrRender.Stop();
            Module.CBSPEngine_Destruct(this.Engine);
            Module.delete(this.Engine);
            // Null keeps ResizeView from calling into the freed engine during teardown.
            this.Engine = null;
        }

        /// <summary>
        /// Uses the panel's client size, which excludes the menu strip docked above it.
        /// </summary>
        private void ResizeView()
        {
            if (this.Engine != null)
            {
                Module.CEngine_Resize((CEngine*)this.Engine, this.pnlView.ClientSize.Width, this.pnlView.ClientSize.Height);
            }
        }

        public void LoadMap(string sFile)
        {
            // The path goes to the engine as an ANSI copy freed right after the call; the title
            // names the file only when loading succeeded, so a failed load resets it.
            IntPtr file = Marshal.StringToHGlobalAnsi(sFile);
            bool loaded = Module.CBSPEngine_LoadMap(this.Engine, (sbyte*)file);
            Marshal.FreeHGlobal(file);
            this.Text = loaded ? "BSPViewer - " + Path.GetFileName(sFile) : "BSPViewer";
        }

        private void OpenMap()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "BSP Files (*.bsp)|*.bsp|All Files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.LoadMap(dialog.FileName);
                }
            }
        }

        private void CloseMap()
        {
            Module.CBSPEngine_UnloadMap(this.Engine);
            this.Text = "BSPViewer";
        }

        private void ExportMap()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "3D Studio Files (*.3ds)|*.3ds";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    IntPtr file = Marshal.StringToHGlobalAnsi(dialog.FileName);
                    // Writes the current BSP to the chosen path; only a false result is reported,
                    // in an error box.
                    bool saved = Module.CBSP_Export(Module.CBSPEngine_GetBSP(this.Engine), (sbyte*)file);
                    Marshal.FreeHGlobal(file);
                    if (!saved)
                    {
                        MessageBox.Show(this, "The map could not be exported to " + dialog.FileName + ".", "BSPViewer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void ShowOptions()
        {
            // The dialog works on the engine's own resource locator and special entity list; its
            // result is not read.
            using (COptions options = new COptions(Module.CBSPEngine_GetResourceLocator(this.Engine), Module.CBSPEngine_GetSpecialEntities(this.Engine)))
            {
                options.ShowDialog(this);
            }
        }

        /// <summary>Opens the selected entity's keys; OK applies them through CBSP_ApplyEntity.</summary>
        private void EditEntity()
        {
            CBSP* bsp = Module.CBSPEngine_GetBSP(this.Engine);
            CBSP.CBSPEntity* entity = Module.CBSP_GetSelectedEntity(bsp);
            // With no selected entity nothing opens, which covers double-clicks on empty space.
            if (entity != null)
            {
                using (CEntityProperties properties = new CEntityProperties(entity))
                {
                    if (properties.ShowDialog(this) == DialogResult.OK)
                    {
                        // Only OK applies; Cancel or closing the dialog discards the grid's edits.
                        properties.Apply(bsp);
                    }
                }
            }
        }

        /// <summary>A click (pressed and released without moving) picks the entity under it.</summary>
        private void pnlView_MouseUp(object sender, MouseEventArgs e)
        {
            this.bLooking = false;
            // Equal down and up points make a click; the pick runs only when the GL context could
            // be made current, and the context is released after it.
            if (e.Location == this.MouseDownPoint && Module.CEngine_MakeCurrent((CEngine*)this.Engine))
            {
                Module.CBSPEngine_MousePick(this.Engine, e.X, e.Y);
                Module.CEngine_ReleaseCurrent((CEngine*)this.Engine);
            }
        }

        private void ReadCursor()
        {
            tagPOINT point;
            Module.GetCursorPos(&point);
            // tagPOINT is read as two ints, x then y, as the Win32 POINT lays them out.
            this.iCursorX = ((int*)&point)[0];
            this.iCursorY = ((int*)&point)[1];
        }

        private static bool IsKeyDown(int iKey)
        {
            // GetKeyState sets the high bit, making the short negative, while the key or mouse
            // button is down.
            return Module.GetKeyState(iKey) < 0;
        }

        /// <summary>
        /// W/S or up/down walk, A/D or left/right strafe (200 units a second); while a mouse button
        /// is held, moving it turns the view.
        /// </summary>
        private void RenderFrame()
        {
            CFreeLookCamera* camera = Module.CBSPEngine_GetCamera(this.Engine);
            // The engine keeps its performance counter pointer at offset 168. Frame time is capped
            // at 0.1 s, so after a stall one frame moves at most 200 × 0.1 = 20 units.
            float time = Math.Min(Module.CPerformanceCounter_GetFrameTime(*(BSPViewer.Utils.CPerformanceCounter**)((byte*)this.Engine + 168)), 0.1f);
            // Movement keys count only while this form is the active form, so keys pressed in
            // other windows do not move the camera.
            if (Form.ActiveForm == this)
            {
                // Each axis is +1, -1 or 0; holding W and S together, or up and down, cancels to
                // 0.
                float walk = (IsKeyDown('W') || IsKeyDown(0x26) ? 1f : 0f) - (IsKeyDown('S') || IsKeyDown(0x28) ? 1f : 0f);
                float strafe = (IsKeyDown('D') || IsKeyDown(0x27) ? 1f : 0f) - (IsKeyDown('A') || IsKeyDown(0x25) ? 1f : 0f);
                if (walk != 0f || strafe != 0f)
                {
                    // Both axes move at 200 units a second, scaled by the frame time inside Move;
                    // with both pressed each still gets the full 200.
                    Module.CFreeLookCamera_Move(camera, walk * 200f, strafe * 200f, time);
                }
            }
            if (this.bLooking && (IsKeyDown(1) || IsKeyDown(2)))
            {
                // The previous reading is kept and the cursor re-read; only a change turns the
                // camera, e.g. 40 pixels right gives 40 × 0.005 = 0.2 as Rotate's first argument.
                int x = this.iCursorX, y = this.iCursorY;
                this.ReadCursor();
                if (x != this.iCursorX || y != this.iCursorY)
                {
                    Module.CFreeLookCamera_Rotate(camera, (this.iCursorX - x) * 0.005f, (this.iCursorY - y) * 0.005f);
                }
            }
            // Renders on every tick, with or without input.
            Module.CBSPEngine_Render(this.Engine);
        }

        /// <summary>
        /// The getter is kept in Tag for UpdateViewMenu; a click writes the negation of the current
        /// value, so the menu holds no state of its own.
        /// </summary>
        private void AddSwitch(string sText, Func<bool> Get, Action<bool> Set)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(sText);
            item.Tag = Get;
            item.Click += (s, e) => Set(!Get());
            this.mnuView.DropDownItems.Add(item);
        }

        /// <summary>A checked item per render setting over its Get/Set pair, and the gamma values.</summary>
        private void BuildViewMenu()
        {
            // The BSP pointer is fetched on each call rather than captured once, and travels as
            // IntPtr because a pointer type cannot be a generic argument of Func.
            Func<IntPtr> bsp = () => (IntPtr)Module.CBSPEngine_GetBSP(this.Engine);
            this.AddSwitch("&Textures", () => Module.CBSP_GetRenderTextures((CBSP*)bsp()), v => Module.CBSP_SetRenderTextures((CBSP*)bsp(), v));
            this.AddSwitch("&Lightmaps", () => Module.CBSP_GetRenderLightmaps((CBSP*)bsp()), v => Module.CBSP_SetRenderLightmaps((CBSP*)bsp(), v));
            this.AddSwitch("&Entities", () => Module.CBSP_GetRenderEntities((CBSP*)bsp()), v => Module.CBSP_SetRenderEntities((CBSP*)bsp(), v));
            this.AddSwitch("Special E&ntities", () => Module.CBSP_GetRenderSpecialEntities((CBSP*)bsp()), v => Module.CBSP_SetRenderSpecialEntities((CBSP*)bsp(), v));
            this.AddSwitch("T&ransparency", () => Module.CBSP_GetEnableTransparent((CBSP*)bsp()), v => Module.CBSP_SetEnableTransparent((CBSP*)bsp(), v));
            this.AddSwitch("S&ort Transparent", () => Module.CBSP_GetSortTransparent((CBSP*)bsp()), v => Module.CBSP_SetSortTransparent((CBSP*)bsp(), v));
            this.AddSwitch("S&pecial Textures", () => Module.CBSP_GetRenderSpecial((CBSP*)bsp()), v => Module.CBSP_SetRenderSpecial((CBSP*)bsp(), v));
            this.AddSwitch("E&dges", () => Module.CBSP_GetRenderEdges((CBSP*)bsp()), v => Module.CBSP_SetRenderEdges((CBSP*)bsp(), v));
            this.AddSwitch("&Clip Edges", () => Module.CBSP_GetClipEdges((CBSP*)bsp()), v => Module.CBSP_SetClipEdges((CBSP*)bsp(), v));
            this.AddSwitch("Cull &Backface", () => Module.CBSP_GetCullBackface((CBSP*)bsp()), v => Module.CBSP_SetCullBackface((CBSP*)bsp(), v));
            this.AddSwitch("Cull &Frustum", () => Module.CBSP_GetCullFrustum((CBSP*)bsp()), v => Module.CBSP_SetCullFrustum((CBSP*)bsp(), v));
            this.AddSwitch("Cull &VIS", () => Module.CBSP_GetCullVIS((CBSP*)bsp()), v => Module.CBSP_SetCullVIS((CBSP*)bsp(), v));
            this.AddSwitch("S&ky", () => Module.CBSPEngine_GetRenderSky(this.Engine), v => Module.CBSPEngine_SetRenderSky(this.Engine, v));
            this.AddSwitch("Scene &Info", () => Module.CBSPEngine_GetRenderSceneInfo(this.Engine), v => Module.CBSPEngine_SetRenderSceneInfo(this.Engine, v));
            this.AddSwitch("F&reeze Scene", () => Module.CBSPEngine_GetFreezeScene(this.Engine), v => Module.CBSPEngine_SetFreezeScene(this.Engine, v));
            ToolStripMenuItem gamma = new ToolStripMenuItem("&Gamma");
            foreach (float value in new float[] { 1f, 1.5f, 2f, 2.5f, 3f })
            {
                // Each gamma item's two lambdas capture their own value.
                float selected = value;
                // The invariant culture gives labels such as 1.5 whatever the user's locale.
                ToolStripMenuItem item = new ToolStripMenuItem(value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
                // Checked only when the stored gamma equals this value exactly; a gamma outside
                // these five checks none of them.
                item.Tag = (Func<bool>)(() => Module.CBSP_GetGammaCorrection((CBSP*)bsp()) == selected);
                item.Click += (s, e) => Module.CBSP_SetGammaCorrection((CBSP*)bsp(), selected);
                gamma.DropDownItems.Add(item);
            }
            this.mnuView.DropDownItems.Add(gamma);
        }

        /// <summary>
        /// Runs each time View opens: each top-level item with a Tag takes its check mark from its
        /// getter, and each submenu child (the gamma values) from its own; the Gamma item itself
        /// has no Tag and stays unchecked.
        /// </summary>
        private void UpdateViewMenu()
        {
            foreach (ToolStripItem item in this.mnuView.DropDownItems)
            {
                ToolStripMenuItem menuItem = (ToolStripMenuItem)item;
                if (menuItem.Tag != null)
                {
                    menuItem.Checked = ((Func<bool>)menuItem.Tag)();
                }
                foreach (ToolStripItem child in menuItem.DropDownItems)
                {
                    ((ToolStripMenuItem)child).Checked = ((Func<bool>)child.Tag)();
                }
            }
        }
    }

    /// <summary>
    /// The selected entity's keys and values, editable; Apply builds a CBSPEntity of the rows with
    /// the entity's index and hands it to CBSP_ApplyEntity.
    /// </summary>
    public unsafe class CEntityProperties : Form
    {
        private readonly DataGridView grdKeys = new DataGridView();
        /// <summary>
        /// The entity's index, kept instead of the pointer; Apply sends it so the map can find the
        /// entity to replace.
        /// </summary>
        private readonly int iIndex;

        public CEntityProperties(CBSP.CBSPEntity* Entity)
        {
            // The first int of a CBSPEntity is its index.
            this.iIndex = *(int*)Entity;
            this.Text = "Entity Properties";
            this.ClientSize = new Size(360, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.grdKeys.Location = new Point(8, 8);
            this.grdKeys.Size = new Size(344, 248);
            this.grdKeys.Columns.Add("Key", "Key");
            this.grdKeys.Columns.Add("Value", "Value");
            this.grdKeys.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Walks the pair list from its head, one grid row per pair in list order.
            for (CBSP.CBSPEntityPair* pair = Module.CBSPEntity_GetHead(Entity); pair != null; pair = Module.CBSPEntityPair_GetNext(pair))
            {
                // new string(sbyte*) decodes the native text with the system's default ANSI code
                // page, the same one StringToHGlobalAnsi uses in Apply.
                this.grdKeys.Rows.Add(new string(Module.CBSPEntityPair_GetKey(pair)), new string(Module.CBSPEntityPair_GetValue(pair)));
            }
            Button ok = new Button { Text = "&OK", DialogResult = DialogResult.OK, Location = new Point(192, 264), Size = new Size(75, 24) };
            Button cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel, Location = new Point(277, 264), Size = new Size(75, 24) };
            this.Controls.AddRange(new Control[] { this.grdKeys, ok, cancel });
            // Enter and Escape act as OK and Cancel; the buttons' DialogResult values end
            // ShowDialog.
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        public void Apply(CBSP* BSP)
        {
            // A 56-byte CBSPEntity is constructed in place and given the edited entity's index.
            CBSP.CBSPEntity* entity = Module.CBSPEntity_Construct((CBSP.CBSPEntity*)Module.@new(56u));
            *(int*)entity = this.iIndex;
            CBSP.CBSPEntityPair* last = null;
            foreach (DataGridViewRow row in this.grdKeys.Rows)
            {
                // The grid's blank new row and rows with an empty key are skipped; a row with only
                // its key filled gets an empty value.
                if (row.IsNewRow || row.Cells[0].Value == null || row.Cells[0].Value.ToString().Length == 0)
                {
                    continue;
                }
                IntPtr key = Marshal.StringToHGlobalAnsi(row.Cells[0].Value.ToString());
                IntPtr value = Marshal.StringToHGlobalAnsi(row.Cells[1].Value == null ? "" : row.Cells[1].Value.ToString());
                // Each call returns the pair just linked, which becomes Last for the next, so the
                // pairs keep the grid's row order.
                last = Module.CBSPEntity_AppendPair(entity, last, (sbyte*)key, (sbyte*)value);
                // Both ANSI buffers are freed as soon as the pair is linked.
                Marshal.FreeHGlobal(key);
                Marshal.FreeHGlobal(value);
            }
            Module.CBSP_ApplyEntity(BSP, entity);
            // Apply owns the temporary entity and deletes it once CBSP_ApplyEntity has returned.
            Module.CBSPEntity_ScalarDelete(entity, 1u);
        }
    }
}
