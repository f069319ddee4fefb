/*
 * Drives the options dialog and the engine's resource locator through their native entry points.
 * One test edits the dialog's private controls, runs its button handlers by reflection, and then
 * checks the locator and the special-entity list. Two other tests add packages straight to the
 * locator and check what loading and the log show. Each test owns an Engine whose Folder holds the
 * generated map and WAD. Native strings are passed as ANSI copies that are freed right after each
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BSPViewer.Engine;
using BSPViewer.Utils;
using Xunit;

namespace BSPViewer.Tests
{
    /// <summary>The options dialog on the engine's settings, and packages.</summary>
    public unsafe class OptionsTests
    {
        /// <summary>
        /// Reads a private instance field of the dialog by name. If the field is renamed, GetField
        /// returns null and the call throws, so these names must follow the dialog's fields.
        /// </summary>
        private static T Control<T>(COptions options, string name)
        {
            return (T)typeof(COptions).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
        }

        /// <summary>
        /// Runs a private click handler as if the button were pressed, with a null sender and empty
        /// event arguments, so the dialog never has to be shown.
        /// </summary>
        private static void Click(COptions options, string handler)
        {
            typeof(COptions).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(options, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Copies a null-terminated native ANSI string into a managed string for comparison.
        /// </summary>
        private static string Text(sbyte* text)
        {
            return new string(text);
        }

        [Fact]
        public void OKWritesTheSettingsBackAndCancelLeavesThem()
        {
            using (var engine = new Engine())
            {
                CResourceLocator* locator = Module.CBSPEngine_GetResourceLocator(engine.Self);
                CStringList* special = Module.CBSPEngine_GetSpecialEntities(engine.Self);
                string user = Path.Combine(engine.Folder, "game");
                Directory.CreateDirectory(Path.Combine(user, "mymod"));
                File.WriteAllText(Path.Combine(user, "mymod", "only.txt"), "here");
                string pak = Path.Combine(engine.Folder, "extra.pak");
                File.WriteAllBytes(pak, TestMap.Pak(new KeyValuePair<string, byte[]>("a.txt", new byte[] { 1 })));
                // The dialog is filled from the locator's and the list's current state, so the MOD
                // and the special entities it first shows are the engine defaults.
                using (var options = new COptions(locator, special))
                {
                    Assert.Equal("valve", Control<TextBox>(options, "txtMOD").Text);
                    Assert.Contains("info_player_start", Control<ListBox>(options, "lstSpecialEntities").Items.Cast());
                    Control<TextBox>(options, "txtMOD").Text = "mymod";
                    Control<TextBox>(options, "txtUserPath").Text = user;
                    Control<ListBox>(options, "lstPackages").Items.Add(pak);
                    Control<ListBox>(options, "lstSpecialEntities").Items.Clear();
                    Control<ListBox>(options, "lstSpecialEntities").Items.Add("func_wall");
                    // OK must copy every edited control back to the native objects before the
                    // dialog is disposed, because the asserts after the using block read them from
                    // the locator and the list.
                    Click(options, "btnOK_Click");
                    Assert.Equal(DialogResult.OK, options.DialogResult);
                }
                Assert.Equal("mymod", Text(Module.CResourceLocator_GetMOD(locator)));
                Assert.Equal(1u, Module.CResourceLocator_GetPackageCount(locator));
                Assert.Equal(pak, Text(Module.CResourceLocator_GetPackageName(locator, 0)));
                // The special list is replaced rather than merged: clearing it and adding one
                // entry leaves a count of 1.
                Assert.Equal(1u, Module.CStringList_GetCount(special));
                Assert.Equal("func_wall", Text(Module.CStringList_Get(special, 0)));
                // only.txt exists only under the user path's mymod folder, so finding it shows
                // that the new MOD and the new user path are both in effect.
                IntPtr file = Marshal.StringToHGlobalAnsi("only.txt");
                sbyte* path = stackalloc sbyte[260];
                Assert.True(Module.CResourceLocator_FindFile(locator, null, (sbyte*)file, path));
                Marshal.FreeHGlobal(file);
                // A second dialog must show the saved package list. Cancel must then drop its
                // edit, so the MOD stays mymod.
                using (var options = new COptions(locator, special))
                {
                    Assert.Equal(pak, Control<ListBox>(options, "lstPackages").Items[0]);
                    Control<TextBox>(options, "txtMOD").Text = "other";
                    Click(options, "btnCancel_Click");
                }
                Assert.Equal("mymod", Text(Module.CResourceLocator_GetMOD(locator)));
            }
        }

        [Fact]
        public void AWADAndASkyFoundOnlyInPackagesAreUsed()
        {
            using (var engine = new Engine())
            {
                CResourceLocator* locator = Module.CBSPEngine_GetResourceLocator(engine.Self);
                // test.wad is read and then deleted from the folder, so the WAD the map names can
                // be found only inside wad.pak.
                byte[] wad = File.ReadAllBytes(Path.Combine(engine.Folder, "test.wad"));
                File.Delete(Path.Combine(engine.Folder, "test.wad"));
                var sky = new List<KeyValuePair<string, byte[]>>();
                // These are the six faces of the sky named test in the map's worldspawn, each a 2
                // by 2 TGA, stored only in sky.pak.
                foreach (string side in new[] { "rt", "bk", "lf", "ft", "up", "dn" })
                {
                    sky.Add(new KeyValuePair<string, byte[]>("gfx/env/test" + side + ".tga", TestMap.Tga(1, 2, 3)));
                }
                File.WriteAllBytes(Path.Combine(engine.Folder, "sky.pak"), TestMap.Pak(sky.ToArray()));
                File.WriteAllBytes(Path.Combine(engine.Folder, "wad.pak"), TestMap.Pak(new KeyValuePair<string, byte[]>("test.wad", wad)));
                IntPtr path = Marshal.StringToHGlobalAnsi(Path.Combine(engine.Folder, "sky.pak"));
                Assert.True(Module.CResourceLocator_AddPackage(locator, (sbyte*)path));
                Marshal.FreeHGlobal(path);
                Module.CResourceLocator_SetFileMapping(locator, false);
                path = Marshal.StringToHGlobalAnsi(Path.Combine(engine.Folder, "wad.pak"));
                Assert.True(Module.CResourceLocator_AddPackage(locator, (sbyte*)path));
                Marshal.FreeHGlobal(path);
                // Loading must find the WAD and all six sky images through the packages, so no
                // "not found" line may reach the log.
                Assert.True(engine.Load());
                Assert.NotEqual(0u, *(uint*)(*(byte**)engine.Bytes(160) + 32));
                Assert.True(Module.CSky_GetLoaded(Module.CBSPEngine_GetSky(engine.Self)));
                Assert.DoesNotContain("not found", engine.Log);
            }
        }

        [Fact]
        public void APackageThatCannotBeOpenedIsLoggedAndSkipped()
        {
            using (var engine = new Engine())
            {
                CResourceLocator* locator = Module.CBSPEngine_GetResourceLocator(engine.Self);
                File.WriteAllText(Path.Combine(engine.Folder, "bad.pak"), "not a package");
                File.WriteAllText(Path.Combine(engine.Folder, "cache.gcf"), "a cache file");
                // Four failures are covered: a file without a PACK header, a GCF, a file that does
                // not exist, and an unknown extension. Each must be refused and logged without
                // adding a package.
                foreach (string name in new[] { "bad.pak", "cache.gcf", "none.pak", "list.txt" })
                {
                    IntPtr path = Marshal.StringToHGlobalAnsi(Path.Combine(engine.Folder, name));
                    Assert.False(Module.CResourceLocator_AddPackage(locator, (sbyte*)path));
                    Marshal.FreeHGlobal(path);
                }
                Assert.Equal(0u, Module.CResourceLocator_GetPackageCount(locator));
                Assert.Contains("bad.pak: Invalid PAK file (no PACK header).", engine.Log);
                Assert.Contains("GCF packages are not supported", engine.Log);
                Assert.Contains("none.pak: Error opening file", engine.Log);
                Assert.Contains("list.txt: unknown package type.", engine.Log);
            }
        }
    }

    internal static class ListExtensions
    {
        /// <summary>
        /// Turns the list box items into strings so Assert.Contains can search them.
        /// </summary>
        public static IEnumerable<string> Cast(this ListBox.ObjectCollection items)
        {
            foreach (object item in items)
            {
                yield return item.ToString();
            }
        }
    }
}
