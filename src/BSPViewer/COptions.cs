/*
 * Lets the user edit a native resource locator's MOD name, user path and package list, and a
 * native string list of special entity names, in a modal dialog. The constructor copies the native
 * values into text boxes and list boxes. The buttons then change only those controls, checking for
 * duplicates without regard to case and keeping a valid selection after a removal. Nothing is
 * written back until OK, which clears the native package list and string list and rebuilds both
 * from the list boxes, copying each string through a 260-byte stack buffer. Both native pointers
 * are kept for the form's lifetime and are used again when OK is clicked.
 */
namespace BSPViewer
{
    using BSPViewer.Utils;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class COptions : Form
    {
        /// <summary>
        /// Stores both pointers, builds the controls, then fills them from the native objects.
        /// InitializeComponent must run before the loops because the list boxes do not exist until
        /// then. Each returned pointer is read as a null-terminated byte string.
        /// </summary>
        public unsafe COptions(CResourceLocator* ResourceLocator, CStringList* SpecialEntities)
        {
            this.ResourceLocator = ResourceLocator;
            this.SpecialEntities = SpecialEntities;
            this.InitializeComponent();
            for (uint i = 0; i < Module.CResourceLocator_GetPackageCount(this.ResourceLocator); i++)
            {
                this.lstPackages.Items.Add(new string(Module.CResourceLocator_GetPackageName(this.ResourceLocator, i)));
            }
            this.txtMOD.Text = new string(Module.CResourceLocator_GetMOD(this.ResourceLocator));
            this.txtUserPath.Text = new string(Module.CResourceLocator_GetUserPath(this.ResourceLocator));
            for (uint i = 0; i < Module.CStringList_GetCount(this.SpecialEntities); i++)
            {
                this.lstSpecialEntities.Items.Add(new string(Module.CStringList_Get(this.SpecialEntities, i)));
            }
        }

        /// <summary>
        /// Does nothing when an entry already matches ignoring case, so "Light" is not added after
        /// "light". Selecting the new entry raises lstSpecialEntities_SelectedIndexChanged, which
        /// copies it back into txtEntity.
        /// </summary>
        private void btnAddEntity_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.lstSpecialEntities.Items.Count; i++)
            {
                if (this.lstSpecialEntities.Items[i].ToString().ToLower().CompareTo(this.txtEntity.Text.ToLower()) == 0)
                {
                    return;
                }
            }
            int index = this.lstSpecialEntities.Items.Add(this.txtEntity.Text);
            this.lstSpecialEntities.SelectedIndex = index;
        }

        /// <summary>
        /// Compares whole file names ignoring case. A duplicate returns without changing the
        /// current selection.
        /// </summary>
        private void btnAddPackage_Click(object sender, EventArgs e)
        {
            if (this.dlgOpenPackage.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < this.lstPackages.Items.Count; i++)
                {
                    if (this.lstPackages.Items[i].ToString().ToLower().CompareTo(this.dlgOpenPackage.FileName.ToLower()) == 0)
                    {
                        return;
                    }
                }
                int index = this.lstPackages.Items.Add(this.dlgOpenPackage.FileName);
                this.lstPackages.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal form. btnCancel also carries DialogResult.Cancel
        /// from InitializeComponent.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Writes MOD, user path, packages and special entities back into the locator and the
        /// list; the packages are reopened to match the list.
        /// </summary>
        private unsafe void btnOK_Click(object sender, EventArgs e)
        {
            // One buffer is reused for every value, so each native call gets the buffer only until
            // the next StringToCharPointer overwrites it.
            sbyte* buffer = stackalloc sbyte[260];
            this.StringToCharPointer(this.txtMOD.Text, buffer, 260);
            Module.CResourceLocator_SetMOD(this.ResourceLocator, buffer);
            this.StringToCharPointer(this.txtUserPath.Text, buffer, 260);
            Module.CResourceLocator_SetUserPath(this.ResourceLocator, buffer);
            // Clearing first leaves the locator with exactly the list box entries, in list order.
            Module.CResourceLocator_ClearPackages(this.ResourceLocator);
            for (int i = 0; i < this.lstPackages.Items.Count; i++)
            {
                this.StringToCharPointer(this.lstPackages.Items[i].ToString(), buffer, 260);
                Module.CResourceLocator_AddPackage(this.ResourceLocator, buffer);
            }
            Module.CStringList_Clear(this.SpecialEntities);
            for (int i = 0; i < this.lstSpecialEntities.Items.Count; i++)
            {
                this.StringToCharPointer(this.lstSpecialEntities.Items[i].ToString(), buffer, 260);
                Module.CStringList_Add(this.SpecialEntities, buffer);
            }
            // Set last so the dialog closes only after every value has been written.
            base.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Keeps an item selected after removal. With 3 items and index 2 removed, the count
        /// becomes 2 and equals the old index, so index 1 is selected. Otherwise the item that
        /// moved into the slot is selected. An emptied list leaves nothing selected.
        /// </summary>
        private void btnRemoveEntity_Click(object sender, EventArgs e)
        {
            if (this.lstSpecialEntities.SelectedItem != null)
            {
                int selectedIndex = this.lstSpecialEntities.SelectedIndex;
                this.lstSpecialEntities.Items.RemoveAt(selectedIndex);
                if (this.lstSpecialEntities.Items.Count != 0)
                {
                    this.lstSpecialEntities.SelectedIndex = (selectedIndex != this.lstSpecialEntities.Items.Count) ? selectedIndex : (selectedIndex - 1);
                }
            }
        }

        /// <summary>
        /// Same selection rule as btnRemoveEntity_Click, applied to packages.
        /// </summary>
        private void btnRemovePackage_Click(object sender, EventArgs e)
        {
            if (this.lstPackages.SelectedItem != null)
            {
                int selectedIndex = this.lstPackages.SelectedIndex;
                this.lstPackages.Items.RemoveAt(selectedIndex);
                if (this.lstPackages.Items.Count != 0)
                {
                    this.lstPackages.SelectedIndex = (selectedIndex != this.lstPackages.Items.Count) ? selectedIndex : (selectedIndex - 1);
                }
            }
        }

        /// <summary>
        /// Replaces the selected entry at the same index with the text box value, then reselects
        /// it. This raises SelectedIndexChanged, so Update and Remove stay enabled.
        /// </summary>
        private void btnUpdateEntity_Click(object sender, EventArgs e)
        {
            if (this.lstSpecialEntities.SelectedItem != null)
            {
                int selectedIndex = this.lstSpecialEntities.SelectedIndex;
                this.lstSpecialEntities.Items.RemoveAt(selectedIndex);
                this.lstSpecialEntities.Items.Insert(selectedIndex, this.txtEntity.Text);
                this.lstSpecialEntities.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// The browser opens at the current path. Cancelling leaves the text unchanged, and because
        /// txtUserPath is read-only this button is the only way to change it.
        /// </summary>
        private void btnUserPath_Click(object sender, EventArgs e)
        {
            this.dlgOpenUserPath.SelectedPath = this.txtUserPath.Text;
            if (this.dlgOpenUserPath.ShowDialog() == DialogResult.OK)
            {
                this.txtUserPath.Text = this.dlgOpenUserPath.SelectedPath;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Remove Package, Add Entity, Remove Entity and Update Entity start disabled and are
        /// enabled by the selection and text handlers. AcceptButton and CancelButton map Enter and
        /// Escape to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceManager manager = new ResourceManager(typeof(COptions));
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.dlgOpenPackage = new OpenFileDialog();
            this.dlgOpenUserPath = new FolderBrowserDialog();
            this.tabOptions = new TabControl();
            this.tabPaths = new TabPage();
            this.grpPaths = new GroupBox();
            this.btnUserPath = new Button();
            this.txtUserPath = new TextBox();
            this.txtMOD = new TextBox();
            this.lblUserPath = new Label();
            this.lblMOD = new Label();
            this.grpPackages = new GroupBox();
            this.btnAddPackage = new Button();
            this.btnRemovePackage = new Button();
            this.lstPackages = new ListBox();
            this.tabEntities = new TabPage();
            this.grpSpecialEntities = new GroupBox();
            this.txtEntity = new TextBox();
            this.lblEntity = new Label();
            this.btnUpdateEntity = new Button();
            this.btnAddEntity = new Button();
            this.btnRemoveEntity = new Button();
            this.lstSpecialEntities = new ListBox();
            this.tabOptions.SuspendLayout();
            this.tabPaths.SuspendLayout();
            this.grpPaths.SuspendLayout();
            this.grpPackages.SuspendLayout();
            this.tabEntities.SuspendLayout();
            this.grpSpecialEntities.SuspendLayout();
            base.SuspendLayout();
            this.btnOK.FlatStyle = FlatStyle.System;
            this.btnOK.Location = new Point(0x88, 0x160);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 0x18);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.FlatStyle = FlatStyle.System;
            this.btnCancel.Location = new Point(0xe0, 0x160);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 0x18);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.dlgOpenPackage.Filter = "Packages (*.gcf;*.pak)|*.gcf;*.pak|GCF Files (*.gcf)|*.gcf|PAK Files (*.pak)|*.pak";
            this.dlgOpenPackage.Title = "Open Package";
            this.dlgOpenUserPath.Description = "User Path:";
            this.tabOptions.Controls.Add(this.tabPaths);
            this.tabOptions.Controls.Add(this.tabEntities);
            this.tabOptions.Location = new Point(8, 8);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.SelectedIndex = 0;
            this.tabOptions.Size = new System.Drawing.Size(0x128, 0x150);
            this.tabOptions.TabIndex = 0;
            this.tabPaths.Controls.Add(this.grpPaths);
            this.tabPaths.Controls.Add(this.grpPackages);
            this.tabPaths.Location = new Point(4, 0x16);
            this.tabPaths.Name = "tabPaths";
            this.tabPaths.Size = new System.Drawing.Size(0x120, 0x136);
            this.tabPaths.TabIndex = 0;
            this.tabPaths.Text = "Paths";
            this.grpPaths.Controls.Add(this.btnUserPath);
            this.grpPaths.Controls.Add(this.txtUserPath);
            this.grpPaths.Controls.Add(this.txtMOD);
            this.grpPaths.Controls.Add(this.lblUserPath);
            this.grpPaths.Controls.Add(this.lblMOD);
            this.grpPaths.FlatStyle = FlatStyle.System;
            this.grpPaths.Location = new Point(8, 8);
            this.grpPaths.Name = "grpPaths";
            this.grpPaths.Size = new System.Drawing.Size(0x110, 80);
            this.grpPaths.TabIndex = 2;
            this.grpPaths.TabStop = false;
            this.grpPaths.Text = "Paths:";
            this.btnUserPath.FlatStyle = FlatStyle.System;
            this.btnUserPath.Location = new Point(240, 0x30);
            this.btnUserPath.Name = "btnUserPath";
            this.btnUserPath.Size = new System.Drawing.Size(0x18, 0x17);
            this.btnUserPath.TabIndex = 4;
            this.btnUserPath.Text = "...";
            this.btnUserPath.Click += new EventHandler(this.btnUserPath_Click);
            this.txtUserPath.Location = new Point(0x40, 0x30);
            this.txtUserPath.Name = "txtUserPath";
            this.txtUserPath.ReadOnly = true;
            this.txtUserPath.Size = new System.Drawing.Size(0xa8, 20);
            this.txtUserPath.TabIndex = 3;
            this.txtUserPath.Text = "";
            this.txtMOD.Location = new Point(0x40, 0x18);
            this.txtMOD.Name = "txtMOD";
            this.txtMOD.Size = new System.Drawing.Size(200, 20);
            this.txtMOD.TabIndex = 1;
            this.txtMOD.Text = "";
            this.lblUserPath.FlatStyle = FlatStyle.System;
            this.lblUserPath.Location = new Point(8, 0x30);
            this.lblUserPath.Name = "lblUserPath";
            this.lblUserPath.Size = new System.Drawing.Size(0x38, 0x10);
            this.lblUserPath.TabIndex = 2;
            this.lblUserPath.Text = "User Path:";
            this.lblMOD.FlatStyle = FlatStyle.System;
            this.lblMOD.Location = new Point(8, 0x18);
            this.lblMOD.Name = "lblMOD";
            this.lblMOD.Size = new System.Drawing.Size(0x38, 0x10);
            this.lblMOD.TabIndex = 0;
            this.lblMOD.Text = "MOD:";
            this.grpPackages.Controls.Add(this.btnAddPackage);
            this.grpPackages.Controls.Add(this.btnRemovePackage);
            this.grpPackages.Controls.Add(this.lstPackages);
            this.grpPackages.FlatStyle = FlatStyle.System;
            this.grpPackages.Location = new Point(8, 0x60);
            this.grpPackages.Name = "grpPackages";
            this.grpPackages.Size = new System.Drawing.Size(0x110, 0xd0);
            this.grpPackages.TabIndex = 3;
            this.grpPackages.TabStop = false;
            this.grpPackages.Text = "Packages:";
            this.btnAddPackage.FlatStyle = FlatStyle.System;
            this.btnAddPackage.Location = new Point(0x60, 0xb0);
            this.btnAddPackage.Name = "btnAddPackage";
            this.btnAddPackage.Size = new System.Drawing.Size(80, 0x18);
            this.btnAddPackage.TabIndex = 1;
            this.btnAddPackage.Text = "&Add";
            this.btnAddPackage.Click += new EventHandler(this.btnAddPackage_Click);
            this.btnRemovePackage.Enabled = false;
            this.btnRemovePackage.FlatStyle = FlatStyle.System;
            this.btnRemovePackage.Location = new Point(0xb8, 0xb0);
            this.btnRemovePackage.Name = "btnRemovePackage";
            this.btnRemovePackage.Size = new System.Drawing.Size(80, 0x18);
            this.btnRemovePackage.TabIndex = 2;
            this.btnRemovePackage.Text = "&Remove";
            this.btnRemovePackage.Click += new EventHandler(this.btnRemovePackage_Click);
            this.lstPackages.Location = new Point(8, 0x10);
            this.lstPackages.Name = "lstPackages";
            this.lstPackages.Size = new System.Drawing.Size(0x100, 0x93);
            this.lstPackages.TabIndex = 0;
            this.lstPackages.SelectedIndexChanged += new EventHandler(this.lstPackages_SelectedIndexChanged);
            this.tabEntities.Controls.Add(this.grpSpecialEntities);
            this.tabEntities.Location = new Point(4, 0x16);
            this.tabEntities.Name = "tabEntities";
            this.tabEntities.Size = new System.Drawing.Size(0x120, 0x136);
            this.tabEntities.TabIndex = 1;
            this.tabEntities.Text = "Entities";
            this.grpSpecialEntities.Controls.Add(this.txtEntity);
            this.grpSpecialEntities.Controls.Add(this.lblEntity);
            this.grpSpecialEntities.Controls.Add(this.btnUpdateEntity);
            this.grpSpecialEntities.Controls.Add(this.btnAddEntity);
            this.grpSpecialEntities.Controls.Add(this.btnRemoveEntity);
            this.grpSpecialEntities.Controls.Add(this.lstSpecialEntities);
            this.grpSpecialEntities.FlatStyle = FlatStyle.System;
            this.grpSpecialEntities.Location = new Point(8, 8);
            this.grpSpecialEntities.Name = "grpSpecialEntities";
            this.grpSpecialEntities.Size = new System.Drawing.Size(0x110, 0x128);
            this.grpSpecialEntities.TabIndex = 0;
            this.grpSpecialEntities.TabStop = false;
            this.grpSpecialEntities.Text = "Special Entities:";
            this.txtEntity.Location = new Point(0x40, 0xe8);
            this.txtEntity.Name = "txtEntity";
            this.txtEntity.Size = new System.Drawing.Size(200, 20);
            this.txtEntity.TabIndex = 7;
            this.txtEntity.Text = "";
            this.txtEntity.TextChanged += new EventHandler(this.txtEntity_TextChanged);
            this.lblEntity.FlatStyle = FlatStyle.System;
            this.lblEntity.Location = new Point(8, 0xe8);
            this.lblEntity.Name = "lblEntity";
            this.lblEntity.Size = new System.Drawing.Size(0x38, 0x10);
            this.lblEntity.TabIndex = 6;
            this.lblEntity.Text = "Entity:";
            this.btnUpdateEntity.Enabled = false;
            this.btnUpdateEntity.FlatStyle = FlatStyle.System;
            this.btnUpdateEntity.Location = new Point(0x60, 0x108);
            this.btnUpdateEntity.Name = "btnUpdateEntity";
            this.btnUpdateEntity.Size = new System.Drawing.Size(80, 0x18);
            this.btnUpdateEntity.TabIndex = 5;
            this.btnUpdateEntity.Text = "&Update";
            this.btnUpdateEntity.Click += new EventHandler(this.btnUpdateEntity_Click);
            this.btnAddEntity.Enabled = false;
            this.btnAddEntity.FlatStyle = FlatStyle.System;
            this.btnAddEntity.Location = new Point(8, 0x108);
            this.btnAddEntity.Name = "btnAddEntity";
            this.btnAddEntity.Size = new System.Drawing.Size(80, 0x18);
            this.btnAddEntity.TabIndex = 3;
            this.btnAddEntity.Text = "&Add";
            this.btnAddEntity.Click += new EventHandler(this.btnAddEntity_Click);
            this.btnRemoveEntity.Enabled = false;
            this.btnRemoveEntity.FlatStyle = FlatStyle.System;
            this.btnRemoveEntity.Location = new Point(0xb8, 0x108);
            this.btnRemoveEntity.Name = "btnRemoveEntity";
            this.btnRemoveEntity.Size = new System.Drawing.Size(80, 0x18);
            this.btnRemoveEntity.TabIndex = 4;
            this.btnRemoveEntity.Text = "&Remove";
            this.btnRemoveEntity.Click += new EventHandler(this.btnRemoveEntity_Click);
            this.lstSpecialEntities.Location = new Point(8, 0x18);
            this.lstSpecialEntities.Name = "lstSpecialEntities";
            this.lstSpecialEntities.Size = new System.Drawing.Size(0x100, 199);
            this.lstSpecialEntities.TabIndex = 0;
            this.lstSpecialEntities.SelectedIndexChanged += new EventHandler(this.lstSpecialEntities_SelectedIndexChanged);
            base.AcceptButton = this.btnOK;
            base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            base.CancelButton = this.btnCancel;
            base.ClientSize = new System.Drawing.Size(0x13a, 0x180);
            base.Controls.Add(this.tabOptions);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "COptions";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "BSP Viewer Options";
            this.tabOptions.ResumeLayout(false);
            this.tabPaths.ResumeLayout(false);
            this.grpPaths.ResumeLayout(false);
            this.grpPackages.ResumeLayout(false);
            this.tabEntities.ResumeLayout(false);
            this.grpSpecialEntities.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Remove is enabled only while an item is selected, so it turns off again when a removal
        /// empties the list.
        /// </summary>
        private void lstPackages_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lstPackages.SelectedItem == null)
            {
                this.btnRemovePackage.Enabled = false;
            }
            else
            {
                this.btnRemovePackage.Enabled = true;
            }
        }

        /// <summary>
        /// Copying the selection into txtEntity raises txtEntity_TextChanged, which sets Add and
        /// Update. This handler then sets Update and Remove again from the selection. Selecting all
        /// the text and focusing it lets typing replace the copied name.
        /// </summary>
        private void lstSpecialEntities_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lstSpecialEntities.SelectedItem != null)
            {
                this.txtEntity.Text = this.lstSpecialEntities.SelectedItem.ToString();
            }
            if ((this.lstSpecialEntities.SelectedItem != null) && (this.txtEntity.Text.Trim().Length > 0))
            {
                this.btnUpdateEntity.Enabled = true;
            }
            else
            {
                this.btnUpdateEntity.Enabled = false;
            }
            if (this.lstSpecialEntities.SelectedItem == null)
            {
                this.btnRemoveEntity.Enabled = false;
            }
            else
            {
                this.btnRemoveEntity.Enabled = true;
            }
            this.txtEntity.SelectAll();
            this.txtEntity.Focus();
        }

        /// <summary>
        /// Converts to ANSI in unmanaged memory, copies at most iLength bytes into cString with
        /// strncpy (which zero-fills when the source is shorter), then frees the temporary copy.
        /// cString must hold at least iLength bytes.
        /// </summary>
        private unsafe void StringToCharPointer(string sString, sbyte* cString, int iLength)
        {
            IntPtr hglobal = Marshal.StringToHGlobalAnsi(sString);
            Module.strncpy(cString, (sbyte*)hglobal.ToPointer(), (uint)iLength);
            Marshal.FreeHGlobal(hglobal);
        }

        /// <summary>
        /// Text made only of spaces, such as "  ", counts as empty. Add needs non-empty text, and
        /// Update also needs a selected entry.
        /// </summary>
        private void txtEntity_TextChanged(object sender, EventArgs e)
        {
            if (this.txtEntity.Text.Trim().Length == 0)
            {
                this.btnAddEntity.Enabled = false;
            }
            else
            {
                this.btnAddEntity.Enabled = true;
            }
            if ((this.lstSpecialEntities.SelectedItem != null) && (this.txtEntity.Text.Trim().Length > 0))
            {
                this.btnUpdateEntity.Enabled = true;
            }
            else
            {
                this.btnUpdateEntity.Enabled = false;
            }
        }

        private Button btnAddEntity;
        private Button btnAddPackage;
        private Button btnCancel;
        private Button btnOK;
        private Button btnRemoveEntity;
        private Button btnRemovePackage;
        private Button btnUpdateEntity;
        private Button btnUserPath;
        private Container components;
        private OpenFileDialog dlgOpenPackage;
        private FolderBrowserDialog dlgOpenUserPath;
        private GroupBox grpPackages;
        private GroupBox grpPaths;
        private GroupBox grpSpecialEntities;
        private Label lblEntity;
        private Label lblMOD;
        private Label lblUserPath;
        private ListBox lstPackages;
        private ListBox lstSpecialEntities;
        /// <summary>
        /// Native objects read in the constructor and written only in btnOK_Click.
        /// </summary>
        private unsafe CResourceLocator* ResourceLocator;
        private unsafe CStringList* SpecialEntities;
        private TabControl tabOptions;
        private TabPage tabPaths;
        private TabPage tabEntities;
        private TextBox txtEntity;
        private TextBox txtMOD;
        private TextBox txtUserPath;
    }
}
