/*
 * Loads a version 30 BSP map into a CBSP object and draws it with fixed-function OpenGL. CBSP_Load
 * copies the lumps, parses the entities (worldspawn's "wad" key names the WADs), builds texture
 * records, turns faces into one shared vertex array with texture and lightmap coordinates, makes
 * lightmaps and builds each leaf's face list; CBSP_Unload frees all of it and runs first on every
 * load. Each frame CBSP_Render finds the camera's leaf, marks visible leaves and faces from VIS
 * and the frustum, and draws opaque world faces, then entities, then transparent faces, then
 * edges. CBSP_RenderPick and CBSP_ProcessPick select entities by their index used as a GL name.
 * All records are reached through the byte offsets in CBSP_Construct's summary.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using BSPViewer.Engine;
using BSPViewer.Types;
using BSPViewer.Utils;

internal partial class Module
{
    /// <summary>
    /// CBSP, 312 bytes: initialised byte at 0, loaded at 1, log at 8, resource locator at 16,
    /// texture count at 24, render flags at 32 to 43, gamma at 44, start position at 48, faces
    /// and leaves drawn at 60 and 64, VIS leaf count at 68; pointers: texture manager 72, frustum
    /// 80, special entity list 88, vertices (7 floats: position, texture and lightmap coordinates)
    /// 96, faces 104, planes 112, nodes 120, leaves 128, visibility 136, models 144, VIS leaves
    /// 152, textures 160 (32 bytes each: GL name, transparent, special and sky bytes at 4 to 6,
    /// width at 12, height at 14, name at 16), visible leaf bytes 168, texture info 176, lighting
    /// 184, marked face bytes 192; the entity list at 216 (sentinel at 224, size at 232), WAD list
    /// 240, selected entity 248; counts: planes 256, nodes 260, leaves 264, faces 268, models 272,
    /// visibility bytes 276, lighting bytes 280, vertices 284; the camera's leaf at 288; mouse
    /// picker at 296.
    /// CBSPFace, 48 bytes: first vertex 0, vertex count 4, texture 8, lightmap GL name 12, 16 left
    /// at -1, lightmap width and height 20 and 22 (shorts), opaque byte 24, special 25, sky 26,
    /// centre 28, colour 40, lighting offset 44.
    /// </summary>
    [SpecialName]
    public static unsafe CBSP* CBSP_Construct(CBSP* self, CLog* Log, CResourceLocator* ResourceLocator, CTextureManager* TextureManager, CFrustum* Frustum, CStringList* SpecialEntities, CMousePicker* MousePicker)
    {
        // Zeroing all 312 bytes leaves every pointer null, every count 0 and every render switch
        // off here, so unloading a never-loaded map finds no records to walk.
        memset(self, 0, 312u);
        *(CMousePicker**)((byte*)self + 296) = MousePicker;
        *(CLog**)((byte*)self + 8) = Log;
        *(CResourceLocator**)((byte*)self + 16) = ResourceLocator;
        *(CTextureManager**)((byte*)self + 72) = TextureManager;
        *(CFrustum**)((byte*)self + 80) = Frustum;
        *(CStringList**)((byte*)self + 88) = SpecialEntities;
        // The WAD list is allocated here and owned by the CBSP, which deletes it in CBSP_Destruct;
        // the other collaborators are only stored.
        CStringList* wadList = (CStringList*)@new(32u);
        *(CStringList**)((byte*)self + 240) = CStringList_Construct(wadList);
        // The entity list lives inside the object at offset 216, so it is constructed in place
        // rather than allocated.
        EntityList_Construct((std.entity_list*)((byte*)self + 216));
        // Gamma starts at 1.5, one of the values the View menu offers.
        CBSP_SetGammaCorrection(self, 1.5f);
        *(byte*)self = 1;
        return self;
    }

    /// <summary>
    /// Unloads first, while the entity list and WAD list it walks still exist, then releases those
    /// two.
    /// </summary>
    public static unsafe void CBSP_Destruct(CBSP* self)
    {
        CBSP_Unload(self);
        CStringList_ScalarDelete(CBSP_GetWADList(self), 1u);
        EntityList_Destruct((std.entity_list*)((byte*)self + 216));
    }

    private static unsafe void CBSP_Log(CBSP* self, string sText, bool bError)
    {
        CLog_Write(*(CLog**)((byte*)self + 8), sText, 255, (byte)(bError ? 64 : 255), (byte)(bError ? 64 : 255));
    }

    /// <summary>Frees the map's records; the textures and lightmaps go with the texture manager.</summary>
    public static unsafe void CBSP_Unload(CBSP* self)
    {
        byte* bsp = (byte*)self;
        std.entity_list* entities = (std.entity_list*)(bsp + 216);
        // The node at 224 is the list's sentinel: iteration starts at its next node and stops on
        // coming back to it.
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)(bsp + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            // Each entity is deleted before the list is cleared, as clearing drops only the node
            // pointers.
            CBSPEntity_ScalarDelete(*EntityList_NodeValue(node), 1u);
        }
        EntityList_Clear(entities);
        CBSP.CBSPVISLeaf* visLeaves = *(CBSP.CBSPVISLeaf**)(bsp + 152);
        // There is one VIS leaf per leaf, so the leaf count bounds this loop; a null array,
        // nothing loaded, skips it.
        for (int i = 0; visLeaves != null && i < *(int*)(bsp + 264); i++)
        {
            CBSPVISLeaf_Destruct((CBSP.CBSPVISLeaf*)((byte*)visLeaves + i * 16));
        }
        // Each face's lightmap GL name at face offset 12 is deleted before the face array is freed
        // below; GL ignores names of 0, faces that had no lightmap.
        for (int i = 0; *(byte**)(bsp + 104) != null && i < *(int*)(bsp + 268); i++)
        {
            glDeleteTextures(1, (uint*)(*(byte**)(bsp + 104) + i * 48 + 12));
        }
        // Frees the thirteen array pointers from 96 to 192, vertices through marked face bytes,
        // and nulls each so the next load or unload starts from null.
        for (int offset = 96; offset <= 192; offset += 8)
        {
            free(*(void**)(bsp + offset));
            *(void**)(bsp + offset) = null;
        }
        *(int*)(bsp + 268) = 0;
        *(int*)(bsp + 264) = 0;
        // The selected entity is dropped because its entity was just deleted, and the loaded byte
        // is cleared so Render and RenderPick draw nothing.
        CStringList_Clear(CBSP_GetWADList(self));
        CBSP_SetSelectedEntity(self, null);
        bsp[1] = 0;
    }

    /// <summary>
    /// Copies one lump out of the file image. The header holds 15 (offset, length) pairs after the
    /// version int, so lump n's offset is at 4 + 8n and its length at 8 + 8n: lump 5 reads 44 and
    /// 48. The count is length / iSize truncated, so a 250-byte lump of 24-byte nodes gives 10. One
    /// spare byte means a zero-length lump still asks malloc for a block.
    /// </summary>
    private static unsafe byte* CBSP_CopyLump(byte* lpData, int iLump, int iSize, int* iCount)
    {
        int offset = *(int*)(lpData + 4 + iLump * 8);
        int length = *(int*)(lpData + 8 + iLump * 8);
        *iCount = length / iSize;
        return (byte*)memmove(malloc((uint)length + 1u), lpData + offset, (uint)length);
    }

    /// <summary>
    /// Loads a BSP version 30 map. A missing file, another format or another version is refused
    /// with a log line, leaving the map unloaded.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_Load(CBSP* self, sbyte* cFile)
    {
        byte* bsp = (byte*)self;
        // Any map already loaded is freed first, so a failed load leaves nothing loaded.
        CBSP_Unload(self);
        string name = new string(cFile);
        uint size;
        // ReadFile returns the whole file and its size; this block is freed on every exit below,
        // as everything kept is copied or built from it.
        byte* data = ReadFile(cFile, &size);
        if (data == null)
        {
            CBSP_Log(self, "Error loading " + name + ": the file could not be opened.", true);
            return false;
        }
        // 124 bytes is the version int plus 15 lumps of 8 bytes; a shorter file cannot hold the
        // header, and any version but 30 is refused.
        if (size < 124u || *(int*)data != 30)
        {
            CBSP_Log(self, "Error loading " + name + ": " + (size < 124u ? "not a BSP file." : "BSP version " + *(int*)data + " is not supported (30 is)."), true);
            free(data);
            return false;
        }
        for (int lump = 0; lump < 15; lump++)
        {
            // Offset is tested first, then length against size minus offset, so the unsigned
            // subtraction cannot wrap: offset 900 with length 200 in a 1000-byte file fails
            // because 200 > 100.
            if (*(uint*)(data + 4 + lump * 8) > size || *(uint*)(data + 8 + lump * 8) > size - *(uint*)(data + 4 + lump * 8))
            {
                CBSP_Log(self, "Error loading " + name + ": lump " + lump + " lies outside the file.", true);
                free(data);
                return false;
            }
        }
        CBSP_Log(self, "Loading " + name + "...", false);
        // The texture info count is not kept; faces index texture info directly.
        int count;
        *(byte**)(bsp + 112) = CBSP_CopyLump(data, 1, 20, (int*)(bsp + 256));
        *(byte**)(bsp + 120) = CBSP_CopyLump(data, 5, 24, (int*)(bsp + 260));
        *(byte**)(bsp + 128) = CBSP_CopyLump(data, 10, 28, (int*)(bsp + 264));
        *(byte**)(bsp + 136) = CBSP_CopyLump(data, 4, 1, (int*)(bsp + 276));
        *(byte**)(bsp + 144) = CBSP_CopyLump(data, 14, 64, (int*)(bsp + 272));
        *(byte**)(bsp + 176) = CBSP_CopyLump(data, 6, 40, &count);
        *(byte**)(bsp + 184) = CBSP_CopyLump(data, 8, 1, (int*)(bsp + 280));
        // Faces (lump 7, 20 bytes each), vertices (lump 3), edges (lump 12) and surfedges (lump
        // 13) are read in place from the file image rather than copied, so they are used only
        // before it is freed.
        byte* lump7 = data + *(int*)(data + 60);
        int faceCount = *(int*)(data + 64) / 20;
        *(int*)(bsp + 268) = faceCount;
        byte* vertices = data + *(int*)(data + 28);
        byte* edges = data + *(int*)(data + 100);
        int* surfedges = (int*)(data + *(int*)(data + 108));
        // Entities load before textures because the WAD list comes from worldspawn's "wad" key,
        // and textures before faces because each face reads its texture's size and flags.
        CBSP_LoadEntities(self, data + *(int*)(data + 4), *(int*)(data + 8));
        CBSP_Log(self, "Loaded " + *(int*)(bsp + 232) + " entities.", false);
        CBSP_LoadTextures(self, data, name);
        CBSP_Log(self, "Loaded " + *(int*)(bsp + 24) + " textures (" + CStringList_GetCount(CBSP_GetWADList(self)) + " WADs listed).", false);
        // Each face's polygon from its surfedges, with texture and lightmap coordinates.
        int vertexTotal = 0;
        // Sums each face's edge count, a short at source offset 8 that is also its vertex count,
        // to size the shared vertex array.
        for (int i = 0; i < faceCount; i++)
        {
            vertexTotal += *(short*)(lump7 + i * 20 + 8);
        }
        // Seven floats (28 bytes) per vertex and 48 bytes per face, each with one spare record.
        float* vertexArray = (float*)malloc((uint)(vertexTotal * 28 + 28));
        byte* faces = (byte*)malloc((uint)(faceCount * 48 + 48));
        *(float**)(bsp + 96) = vertexArray;
        *(byte**)(bsp + 104) = faces;
        *(int*)(bsp + 284) = vertexTotal;
        // Running index of each face's first vertex in the shared array: after faces of 3 and 5
        // vertices the next face starts at 8.
        int next = 0;
        for (int i = 0; i < faceCount; i++)
        {
            byte* source = lump7 + i * 20;
            byte* face = faces + i * 48;
            CBSPFace_Construct((CBSP.CBSPFace*)face);
            // The face's texture info is found by the short at source offset 10; its texture index
            // is the int after its eight floats.
            float* texinfo = (float*)(*(byte**)(bsp + 176) + *(short*)(source + 10) * 40);
            int texture = *(int*)(texinfo + 8);
            byte* textureRecord = *(byte**)(bsp + 160) + texture * 32;
            float width = *(ushort*)(textureRecord + 12), height = *(ushort*)(textureRecord + 14);
            *(int*)face = next;
            *(int*)(face + 4) = *(short*)(source + 8);
            *(int*)(face + 8) = texture;
            // The opaque byte is the inverse of the texture's transparent byte; the special and
            // sky bytes are copied as they are.
            face[24] = (byte)(textureRecord[4] == 0 ? 1 : 0);
            face[25] = textureRecord[5];
            face[26] = textureRecord[6];
            *(int*)(face + 44) = *(int*)(source + 16);
            // The range of s and t over the face's vertices sizes its lightmap below.
            float minS = float.MaxValue, minT = float.MaxValue, maxS = float.MinValue, maxT = float.MinValue;
            float* centre = (float*)(face + 28);
            for (int j = 0; j < *(int*)(face + 4); j++)
            {
                // A negative surfedge uses edge -n reversed, taking the second vertex index
                // (offset 2 of the 4-byte edge) instead of the first: surfedge -7 reads the ushort
                // at edges + 28 + 2.
                int surfedge = surfedges[*(int*)(source + 4) + j];
                ushort vertex = *(ushort*)(edges + (surfedge < 0 ? -surfedge : surfedge) * 4 + (surfedge < 0 ? 2 : 0));
                float* position = (float*)(vertices + vertex * 12);
                float* target = vertexArray + (next + j) * 7;
                target[0] = position[0];
                target[1] = position[1];
                target[2] = position[2];
                // s and t are the position dotted with the texture axes plus their offsets, in
                // texels; dividing by the texture's size gives texture coordinates, while the raw
                // values stay in slots 5 and 6 for the lightmap pass.
                float s = position[0] * texinfo[0] + position[1] * texinfo[1] + position[2] * texinfo[2] + texinfo[3];
                float t = position[0] * texinfo[4] + position[1] * texinfo[5] + position[2] * texinfo[6] + texinfo[7];
                target[3] = s / width;
                target[4] = t / height;
                target[5] = s;
                target[6] = t;
                minS = Math.Min(minS, s);
                minT = Math.Min(minT, t);
                maxS = Math.Max(maxS, s);
                maxT = Math.Max(maxT, t);
                // The centre ends as the mean of the positions, each added already divided by the
                // vertex count.
                centre[0] += position[0] / *(int*)(face + 4);
                centre[1] += position[1] / *(int*)(face + 4);
                centre[2] += position[2] / *(int*)(face + 4);
            }
            // Lightmaps have a sample every 16 texels, from the floor of the extents' minimum.
            float baseS = floorf(minS / 16f), baseT = floorf(minT / 16f);
            // For s from -8 to 40, baseS = floor(-0.5) = -1 and ceil(2.5) = 3, so the lightmap is
            // 3 - (-1) + 1 = 5 samples wide.
            int lightWidth = (int)ceilf(maxS / 16f) - (int)baseS + 1;
            int lightHeight = (int)ceilf(maxT / 16f) - (int)baseT + 1;
            *(short*)(face + 20) = (short)lightWidth;
            *(short*)(face + 22) = (short)lightHeight;
            for (int j = 0; j < *(int*)(face + 4); j++)
            {
                float* target = vertexArray + (next + j) * 7;
                // Raw s becomes a 0 to 1 coordinate across the lightmap, shifted by half a sample:
                // in the example above s = -8 gives (-8 + 16 + 8) / 80 = 0.2 and s = 40 gives 64 /
                // 80 = 0.8.
                target[5] = (target[5] - baseS * 16f + 8f) / (lightWidth * 16f);
                target[6] = (target[6] - baseT * 16f + 8f) / (lightHeight * 16f);
            }
            next += *(int*)(face + 4);
        }
        // Needs each face's lightmap size and lighting offset, set just above, and the lighting
        // lump copied earlier.
        CBSP_LoadLightmaps(self);
        CBSP_Log(self, "Loaded the faces and their lightmaps (gamma " + CBSP_GetGammaCorrection(self).ToString(System.Globalization.CultureInfo.InvariantCulture) + ").", false);
        // The VIS leaves hold each leaf's faces from the mark surfaces.
        ushort* marks = (ushort*)(data + *(int*)(data + 92));
        // VIS leaf i lists the face indices of leaf i: its mark count (ushort at leaf offset 22)
        // entries of the mark surface lump, from its first mark (ushort at 20).
        int leafCount = *(int*)(bsp + 264);
        byte* visLeaves = (byte*)malloc((uint)(leafCount * 16 + 16));
        *(byte**)(bsp + 152) = visLeaves;
        for (int i = 0; i < leafCount; i++)
        {
            byte* leaf = *(byte**)(bsp + 128) + i * 28;
            CBSP.CBSPVISLeaf* visLeaf = CBSPVISLeaf_Construct((CBSP.CBSPVISLeaf*)(visLeaves + i * 16));
            int marked = *(ushort*)(leaf + 22);
            // One spare int keeps a leaf without marks from asking for zero bytes.
            int* indices = (int*)NewArray((uint)(marked * 4 + 4));
            for (int j = 0; j < marked; j++)
            {
                indices[j] = marks[*(ushort*)(leaf + 20) + j];
            }
            *(int*)visLeaf = marked;
            *(int**)((byte*)visLeaf + 8) = indices;
        }
        *(int*)(bsp + 68) = *(int*)(bsp + 272) > 0 ? *(int*)(*(byte**)(bsp + 144) + 52) : 0;
        *(byte**)(bsp + 168) = (byte*)malloc((uint)leafCount + 1u);
        *(byte**)(bsp + 192) = (byte*)malloc((uint)faceCount + 1u);
        CBSP_Log(self, "Loaded " + leafCount + " leaves and " + *(int*)(bsp + 276) + " bytes of VIS data.", false);
        // The file image is freed only here, after the last read of faces, edges, marks and entity
        // text.
        free(data);
        // Set last, so the map counts as loaded only once every step above has run.
        bsp[1] = 1;
        CBSP_Log(self, "Loaded " + name + ": " + faceCount + " faces, " + leafCount + " leaves, " + *(int*)(bsp + 272) + " models.", false);
        return true;
    }

    /// <summary>
    /// Reads the miptex lump into the texture records. Embedded textures are decoded at once; the
    /// others are looked up in the WADs that worldspawn names.
    /// </summary>
    private static unsafe void CBSP_LoadTextures(CBSP* self, byte* lpData, string sName)
    {
        byte* bsp = (byte*)self;
        // The miptex lump starts with a texture count, then one int offset per texture relative to
        // the lump's start.
        byte* lump = lpData + *(int*)(lpData + 20);
        // A lump shorter than 4 bytes holds no count and gives 0 textures.
        int count = *(int*)(lpData + 24) >= 4 ? *(int*)lump : 0;
        *(int*)(bsp + 24) = count;
        // Records are zeroed, so a texture that is skipped or not found keeps GL name 0 and all
        // flags off; one spare record is allocated.
        byte* records = (byte*)malloc((uint)(count * 32 + 32));
        memset(records, 0, (uint)(count * 32 + 32));
        *(byte**)(bsp + 160) = records;
        // The WAD list comes first, from worldspawn's "wad" key split on ';'.
        CBSP.CBSPEntity* worldspawn = CBSP_GetWorldspawn(self);
        if (worldspawn != null && CBSP_GetKey(worldspawn, "wad", null) != null)
        {
            // strtok writes terminators into the string it splits, so the key is split in an
            // unmanaged copy freed afterwards.
            sbyte* wadKey = (sbyte*)Marshal.StringToHGlobalAnsi(CBSP_GetKey(worldspawn, "wad", null));
            sbyte* separators = (sbyte*)Marshal.StringToHGlobalAnsi(";");
            for (sbyte* token = strtok(wadKey, separators); token != null; token = strtok(null, separators))
            {
                // Only the file name is listed: the text after the last backslash, or else after
                // the last slash, so maps\base.wad becomes base.wad.
                sbyte* file = strrchr(token, '\\');
                file = file == null ? strrchr(token, '/') : file;
                CStringList_Add(CBSP_GetWADList(self), file == null ? token : file + 1);
            }
            Marshal.FreeHGlobal((IntPtr)separators);
            Marshal.FreeHGlobal((IntPtr)wadKey);
        }
        // The map's folder, from its full path, is handed to CBSP_LoadWADTexture for the resource
        // locator; strncpy copies at most 260 bytes.
        sbyte* folder = stackalloc sbyte[260];
        IntPtr mapFolder = Marshal.StringToHGlobalAnsi(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(sName)));
        strncpy(folder, (sbyte*)mapFolder, 260u);
        Marshal.FreeHGlobal(mapFolder);
        for (int i = 0; i < count; i++)
        {
            int offset = *(int*)(lump + 4 + i * 4);
            byte* record = records + i * 32;
            // A negative offset marks a texture absent from the lump; its record stays zeroed.
            if (offset < 0)
            {
                continue;
            }
            byte* miptex = lump + offset;
            sbyte* textureName = (sbyte*)miptex;
            // The name takes at most 15 bytes into the 16-byte slot at 16; the record was zeroed,
            // so byte 31 keeps it terminated.
            strncpy((sbyte*)(record + 16), textureName, 15u);
            *(ushort*)(record + 12) = (ushort)*(uint*)(miptex + 16);
            *(ushort*)(record + 14) = (ushort)*(uint*)(miptex + 20);
            // A name starting with '{' marks a transparent texture; the prefix tests below ignore
            // case through ToLowerInvariant.
            record[4] = (byte)(textureName[0] == '{' ? 1 : 0);
            string texture = new string(textureName).ToLowerInvariant();
            record[6] = (byte)(texture.StartsWith("sky") ? 1 : 0);
            // Sky textures count as special too, as do names starting with the listed prefixes,
            // such as clip or hint.
            record[5] = (byte)(record[6] != 0 || texture.StartsWith("aaatrigger") || texture.StartsWith("clip") || texture.StartsWith("origin") || texture.StartsWith("null") || texture.StartsWith("hint") || texture.StartsWith("skip") || texture.StartsWith("bevel") ? 1 : 0);
            // A texture the manager already holds is reused by GL name. Otherwise a nonzero first
            // mip offset (at 24) means the pixels are in the lump; the palette follows mip level 3
            // (offset at 36), which is (w >> 3) × (h >> 3) bytes, plus 2 bytes, so for 64 × 64 it
            // starts 66 bytes past level 3. With no embedded pixels the WADs are searched.
            CTextureManager.TextureInfo* known = CTextureManager_FindTexture(*(CTextureManager**)(bsp + 72), textureName);
            if (known != null)
            {
                *(uint*)record = *(uint*)known;
            }
            else if (*(int*)(miptex + 24) != 0)
            {
                *(uint*)record = CBSP_MakeTexture(self, textureName, *(uint*)(miptex + 16), *(uint*)(miptex + 20), miptex + *(int*)(miptex + 24),
                    miptex + *(int*)(miptex + 36) + (*(int*)(miptex + 16) >> 3) * (*(int*)(miptex + 20) >> 3) + 2);
            }
            else
            {
                *(uint*)record = CBSP_LoadWADTexture(self, folder, textureName);
                // 0 from the WAD search means no WAD held it; the record keeps GL name 0, so
                // RenderFace draws the face untextured.
                if (*(uint*)record == 0u)
                {
                    CBSP_Log(self, "Texture " + new string(textureName) + " not found.", true);
                }
            }
        }
    }

    /// <summary>
    /// Palette indices become RGBA; in a '{' texture the last palette entry is transparent.
    /// </summary>
    private static unsafe uint CBSP_MakeTexture(CBSP* self, sbyte* cName, uint uiWidth, uint uiHeight, byte* lpIndices, byte* lpPalette)
    {
        // Four bytes per pixel for width × height palette indices; each index picks three palette
        // bytes.
        byte* rgba = (byte*)malloc(uiWidth * uiHeight * 4u);
        for (uint i = 0u; i < uiWidth * uiHeight; i++)
        {
            byte index = lpIndices[i];
            rgba[i * 4] = lpPalette[index * 3];
            rgba[i * 4 + 1] = lpPalette[index * 3 + 1];
            rgba[i * 4 + 2] = lpPalette[index * 3 + 2];
            // Alpha is 0 only for index 255 in a texture named with '{'; every other pixel is
            // opaque.
            rgba[i * 4 + 3] = (byte)(cName[0] == '{' && index == 255 ? 0 : 255);
        }
        // The RGBA buffer is freed as soon as the texture manager returns its GL name.
        uint id = CTextureManager_AddTexture(*(CTextureManager**)((byte*)self + 72), cName, (ushort)uiWidth, (ushort)uiHeight, rgba, true);
        free(rgba);
        return id;
    }

    /// <summary>
    /// Looks for the texture in each WAD of the WAD list, found through the resource locator (the
    /// map's folder first) and read with HLLib's CWADFile.
    /// </summary>
    private static unsafe uint CBSP_LoadWADTexture(CBSP* self, sbyte* cFolder, sbyte* cName)
    {
        CStringList* wads = CBSP_GetWADList(self);
        for (uint i = 0u; i < CStringList_GetCount(wads); i++)
        {
            uint size;
            // Each WAD name is read through the resource locator with the map's folder; a WAD that
            // cannot be read is skipped.
            byte* data = CResourceLocator_ReadFile(*(CResourceLocator**)((byte*)self + 16), cFolder, CStringList_Get(wads, i), &size);
            if (data == null)
            {
                continue;
            }
            // A 256-byte CWADFile is constructed for each WAD and destructed and deleted at the
            // end of the same pass.
            CWADFile* wad = CWADFile_Construct((CWADFile*)@new(256u));
            uint id = 0u;
            // A nonzero result means the package opened; the root folder's items are the WAD's
            // images.
            if (CMappedPackage_Open((CMappedPackage*)wad, data, size, CStringList_Get(wads, i)) != 0)
            {
                CDirectoryFolder* root = CPackage_GetRoot((CPackage*)wad);
                // The search stops at the first item whose name matches without regard to case and
                // whose level-0 image size can be read.
                for (uint j = 0u; j < CDirectoryFolder_GetItemCount(root) && id == 0u; j++)
                {
                    CDirectoryItem* item = CDirectoryFolder_GetItem(root, j);
                    uint width, height;
                    if (stricmp(CDirectoryItem_GetName(item), cName) == 0 && CWADFile_GetImageSize(wad, (CDirectoryFile*)item, 0u, &width, &height) != 0)
                    {
                        // 768 bytes hold 256 RGB palette entries; pixels get one index byte each.
                        byte* palette = stackalloc byte[768];
                        byte* pixels = (byte*)malloc(width * height);
                        if (CWADFile_GetImageData(wad, (CDirectoryFile*)item, 0u, &width, &height, palette, pixels) != 0)
                        {
                            id = CBSP_MakeTexture(self, cName, width, height, pixels, palette);
                        }
                        free(pixels);
                    }
                }
            }
            else
            {
                // On a failed open the error text comes from the CError at offset 16 of the WAD
                // object.
                CBSP_Log(self, "Error loading WAD " + new string(CStringList_Get(wads, i)) + ": " + new string(CError_GetMessage((CError*)((byte*)wad + 16))), true);
            }
            // The package and file data are released before returning, whether or not the texture
            // was found.
            CWADFile_Destruct(wad);
            delete(wad);
            free(data);
            // The first WAD holding the texture wins; later WADs are not read.
            if (id != 0u)
            {
                return id;
            }
        }
        return 0u;
    }

    /// <summary>
    /// Makes each face's lightmap texture from the lighting lump (RGB samples), brightened by the
    /// gamma correction. Faces without lighting keep no lightmap.
    /// </summary>
    public static unsafe void CBSP_LoadLightmaps(CBSP* self)
    {
        // Public and repeatable: each face's previous lightmap is deleted first, so another call
        // rebuilds every lightmap with the current gamma.
        byte* bsp = (byte*)self;
        byte* lighting = *(byte**)(bsp + 184);
        float gamma = CBSP_GetGammaCorrection(self);
        for (int i = 0; i < *(int*)(bsp + 268); i++)
        {
            byte* face = *(byte**)(bsp + 104) + i * 48;
            if (*(uint*)(face + 12) != 0u)
            {
                glDeleteTextures(1, (uint*)(face + 12));
                *(uint*)(face + 12) = 0u;
            }
            int width = *(short*)(face + 20), height = *(short*)(face + 22), offset = *(int*)(face + 44);
            // Faces are skipped for no lighting (negative offset), an empty size, or samples past
            // the lighting lump; a 5 × 3 lightmap needs 45 bytes from its offset. Such faces keep
            // GL name 0 and draw without a lightmap.
            if (offset < 0 || width <= 0 || height <= 0 || offset + width * height * 3 > *(int*)(bsp + 280))
            {
                continue;
            }
            byte* rgba = (byte*)malloc((uint)(width * height * 4));
            for (int j = 0; j < width * height; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    rgba[j * 4 + k] = CBSP_CorrectGamma(lighting[offset + j * 3 + k], gamma);
                }
                rgba[j * 4 + 3] = 255;
            }
            uint id;
            glGenTextures(1, &id);
            glBindTexture(GL_TEXTURE_2D, id);
            glPixelStorei(GL_UNPACK_ALIGNMENT, 1);
            // Linear filtering blends between samples, and clamping keeps edge samples from
            // wrapping to the opposite side.
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)GL_LINEAR);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, (int)GL_LINEAR);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, (int)GL_CLAMP_TO_EDGE);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, (int)GL_CLAMP_TO_EDGE);
            // Internal format 4 takes the four RGBA bytes per sample; the staging buffer is freed
            // once uploaded.
            glTexImage2D(GL_TEXTURE_2D, 0, 4, width, height, 0, GL_RGBA, GL_UNSIGNED_BYTE, rgba);
            *(uint*)(face + 12) = id;
            free(rgba);
        }
    }

    /// <summary>A sample v becomes 255 * (v / 255) ^ (1 / gamma); a gamma of 1 leaves it as it is.</summary>
    public static byte CBSP_CorrectGamma(byte ucValue, float fGamma)
    {
        // With gamma 2 a sample of 64 gives 255 × sqrt(64 / 255) ≈ 127.75, rounded to 128.
        return (byte)Math.Min(255.0, Math.Round(255.0 * Math.Pow(ucValue / 255.0, 1.0 / fGamma)));
    }

    /// <summary>
    /// Parses the entity lump: each "{ ... }" block of "key" "value" pairs becomes a CBSPEntity
    /// with its index; info_player_start's origin becomes the start position.
    /// </summary>
    public static unsafe void CBSP_LoadEntities(CBSP* self, byte* lpText, int iLength)
    {
        // The lump is copied into a zero-terminated buffer because parsing writes terminators over
        // closing quotes; the buffer is freed at the end.
        sbyte* text = (sbyte*)malloc((uint)iLength + 1u);
        memmove(text, lpText, (uint)iLength);
        text[iLength] = 0;
        sbyte* position = text;
        int index = 0;
        // The start position is cleared first, so a map without info_player_start starts at 0 0 0.
        float* start = (float*)((byte*)self + 48);
        start[0] = start[1] = start[2] = 0f;
        // Each '{' found opens a new entity; indices count up from 0 in lump order, so the first
        // block gets 0.
        while ((position = CBSP_FindToken(self, position, (sbyte)'{', true)) != null)
        {
            CBSP.CBSPEntity* entity = CBSPEntity_Construct((CBSP.CBSPEntity*)@new(56u));
            *(int*)entity = index++;
            CBSP.CBSPEntityPair* last = null;
            // Past the '{', quoted strings are read in pairs: key, then value.
            position++;
            sbyte* key;
            while ((key = CBSP_FindToken(self, position, (sbyte)'"', false)) != null)
            {
                sbyte* keyEnd = CBSP_FindToken(self, key + 1, (sbyte)'"', true);
                sbyte* value = keyEnd == null ? null : CBSP_FindToken(self, keyEnd + 1, (sbyte)'"', false);
                sbyte* valueEnd = value == null ? null : CBSP_FindToken(self, value + 1, (sbyte)'"', true);
                // An unterminated key or value ends the pair loop for this entity.
                if (valueEnd == null)
                {
                    break;
                }
                *keyEnd = 0;
                *valueEnd = 0;
                // The closing quotes were overwritten with 0, so key + 1 and value + 1 are
                // terminated strings inside the buffer.
                last = CBSPEntity_AppendPair(entity, last, key + 1, value + 1);
                position = valueEnd + 1;
            }
            // The entity joins the list even when its pairs stopped early.
            EntityList_PushBack((std.entity_list*)((byte*)self + 216), entity);
            // A missing '}' ends parsing after this entity.
            sbyte* end = CBSP_FindToken(self, position, (sbyte)'}', true);
            if (end == null)
            {
                break;
            }
            position = end + 1;
        }
        free(text);
        // Fills each entity's parsed fields and the start position from the pairs just read.
        CBSP_RebuildEntities(self);
    }

    /// <summary>
    /// Reads each entity's keys into its fields: origin, angles, model ("*n" is a brush model),
    /// rendercolor, rendermode and renderamt; info_player_start's origin is the start position.
    /// </summary>
    public static unsafe void CBSP_RebuildEntities(CBSP* self)
    {
        // Walks every entity from the sentinel at 224; it is public, so it can run again after
        // pairs change.
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)self + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            byte* entity = (byte*)*EntityList_NodeValue(node);
            // Missing keys take these defaults; origin lands at entity offset 4 and angles at 16,
            // three floats each.
            string origin = CBSP_GetKey((CBSP.CBSPEntity*)entity, "origin", "0 0 0");
            string angles = CBSP_GetKey((CBSP.CBSPEntity*)entity, "angles", "0 0 0");
            string model = CBSP_GetKey((CBSP.CBSPEntity*)entity, "model", "");
            string color = CBSP_GetKey((CBSP.CBSPEntity*)entity, "rendercolor", "255 255 255");
            CBSP_ParseFloats(origin, (float*)(entity + 4), 3);
            CBSP_ParseFloats(angles, (float*)(entity + 16), 3);
            // A rendercolor of "300 -5 128" clamps to 255, 0, 128 in the bytes at 36 to 38.
            float* rgb = stackalloc float[3];
            CBSP_ParseFloats(color, rgb, 3);
            for (int i = 0; i < 3; i++)
            {
                entity[36 + i] = (byte)Math.Max(0f, Math.Min(255f, rgb[i]));
            }
            int modelIndex;
            // "*3" is a brush model only if 3 parses and 0 < 3 < the model count; "*0" and plain
            // names are not, and their model index is 0.
            entity[28] = (byte)(model.StartsWith("*") && int.TryParse(model.Substring(1), out modelIndex) && modelIndex > 0 && modelIndex < *(int*)((byte*)self + 272) ? 1 : 0);
            *(int*)(entity + 32) = entity[28] != 0 ? int.Parse(model.Substring(1)) : 0;
            // TryParse sets the out value to 0 when the text is not a number, so an unreadable
            // rendermode reads as 0.
            int.TryParse(CBSP_GetKey((CBSP.CBSPEntity*)entity, "rendermode", "0"), out *(int*)(entity + 48));
            // renderamt falls back to 255 when unparsable; CBSP_RenderEntities clamps it to 0 to
            // 255 before use.
            int amount;
            *(int*)(entity + 52) = int.TryParse(CBSP_GetKey((CBSP.CBSPEntity*)entity, "renderamt", "255"), out amount) ? amount : 255;
            // With several info_player_start entities, the last in the list sets the start
            // position.
            if (CBSP_GetKey((CBSP.CBSPEntity*)entity, "classname", "") == "info_player_start")
            {
                CVector3_Construct((CVector3*)((byte*)self + 48), (float*)(entity + 4));
            }
        }
    }

    /// <summary>
    /// Looks sKey up through an ANSI copy freed right after; sDefault is returned when the entity
    /// lacks the key, and found text is copied into a managed string.
    /// </summary>
    public static unsafe string CBSP_GetKey(CBSP.CBSPEntity* Entity, string sKey, string sDefault)
    {
        IntPtr key = Marshal.StringToHGlobalAnsi(sKey);
        sbyte* value = CBSPEntity_GetValue(Entity, (sbyte*)key);
        Marshal.FreeHGlobal(key);
        return value == null ? sDefault : new string(value);
    }

    /// <summary>
    /// Splits on spaces and tabs; missing or unparsable parts become 0, so "16 -32" read as 3
    /// values gives 16, -32, 0. The invariant culture reads '.' as the decimal point on every
    /// locale.
    /// </summary>
    private static unsafe void CBSP_ParseFloats(string sText, float* lpValues, int iCount)
    {
        string[] parts = sText.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < iCount; i++)
        {
            float value;
            lpValues[i] = i < parts.Length && float.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0f;
        }
    }

    /// <summary>
    /// Replaces the map's entity of BSPEntity's index with a copy of its pairs; an index that is
    /// not in the map changes nothing.
    /// </summary>
    public static unsafe void CBSP_SetEntity(CBSP* self, CBSP.CBSPEntity* BSPEntity)
    {
        // Matches by the index in each entity's first int; only the first match is rebuilt.
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)self + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            CBSP.CBSPEntity* entity = *EntityList_NodeValue(node);
            if (*(int*)entity != *(int*)BSPEntity)
            {
                continue;
            }
            // The entity is destructed and reconstructed at the same address, so its list node and
            // a selected-entity pointer still point at it while its pairs are replaced.
            CBSPEntity_Destruct(entity);
            CBSPEntity_Construct(entity);
            *(int*)entity = *(int*)BSPEntity;
            // Pairs are copied in list order; parsed fields such as origin keep their old values
            // here, since only CBSP_RebuildEntities refreshes them.
            CBSP.CBSPEntityPair* last = null;
            for (CBSP.CBSPEntityPair* pair = CBSPEntity_GetHead(BSPEntity); pair != null; pair = CBSPEntityPair_GetNext(pair))
            {
                last = CBSPEntity_AppendPair(entity, last, CBSPEntityPair_GetKey(pair), CBSPEntityPair_GetValue(pair));
            }
            return;
        }
    }

    /// <summary>Links a pair of copies of cKey and cValue after Last (or first); returns it.</summary>
    public static unsafe CBSP.CBSPEntityPair* CBSPEntity_AppendPair(CBSP.CBSPEntity* self, CBSP.CBSPEntityPair* Last, sbyte* cKey, sbyte* cValue)
    {
        // A 32-byte pair holds its key pointer at 0 and its value pointer at 8.
        CBSP.CBSPEntityPair* pair = CBSPEntityPair_Construct((CBSP.CBSPEntityPair*)@new(32u));
        *(sbyte**)pair = CopyString(cKey);
        *(sbyte**)((byte*)pair + 8) = CopyString(cValue);
        CBSPEntityPair_SetPrevious(pair, Last);
        // With no Last the new pair becomes the entity's head at offset 40; callers start from
        // null and pass each returned pair back as Last.
        if (Last == null)
        {
            *(CBSP.CBSPEntityPair**)((byte*)self + 40) = pair;
        }
        else
        {
            CBSPEntityPair_SetNext(Last, pair);
        }
        return pair;
    }

    /// <summary>The map's first entity, worldspawn; null when the map has none.</summary>
    public static unsafe CBSP.CBSPEntity* CBSP_GetWorldspawn(CBSP* self)
    {
        std.entity_list.iterator first;
        std.entity_list.iterator end;
        CBSP_GetEntitiesBegin(self, &first);
        CBSP_GetEntitiesEnd(self, &end);
        // Begin equal to end means the list is empty.
        return *(void**)&first == *(void**)&end ? null : *EntityListIterator_Dereference(&first);
    }

    /// <summary>
    /// The first node is read from the sentinel's first field, its next link; on an empty list this
    /// equals the end iterator.
    /// </summary>
    public static unsafe std.entity_list.iterator* CBSP_GetEntitiesBegin(CBSP* self, std.entity_list.iterator* result)
    {
        *(void**)result = *(void**)*(byte**)((byte*)self + 224);
        return result;
    }

    /// <summary>Finds the leaf holding Position by walking the nodes from the world's head node.</summary>
    public static unsafe int CBSP_FindLeaf(CBSP* self, CVector3* Position)
    {
        byte* bsp = (byte*)self;
        // Starts at model 0's first head node (offset 36); with no models the node is -1, which
        // gives leaf 0.
        int node = *(int*)(bsp + 272) > 0 ? *(int*)(*(byte**)(bsp + 144) + 36) : -1;
        // Node records are 24 bytes: plane index at 0, front and back child shorts at 4 and 6.
        while (node >= 0 && node < *(int*)(bsp + 260))
        {
            byte* record = *(byte**)(bsp + 120) + node * 24;
            float* plane = (float*)(*(byte**)(bsp + 112) + *(int*)record * 20);
            float distance = DotProduct((CVector3*)plane, Position) - plane[3];
            // Points on or in front of the plane go to the front child; a negative child ends the
            // walk at a leaf.
            node = *(short*)(record + (distance >= 0f ? 4 : 6));
        }
        // A negative child c names leaf -c - 1: -1 is leaf 0 and -5 is leaf 4.
        return -node - 1;
    }

    /// <summary>
    /// Decompresses a run-length-coded VIS row into one byte per leaf (leaf 0 is never visible):
    /// a zero byte is followed by a count of zero bytes.
    /// </summary>
    public static unsafe void CBSP_DecompressVIS(byte* lpRow, int iRowLength, int iLeafCount, byte* lpVisible)
    {
        // Clears iLeafCount + 1 bytes, so slot 0 and any leaves past the row's end stay invisible.
        memset(lpVisible, 0, (uint)iLeafCount + 1u);
        // Row bits start at leaf 1, each byte's lowest bit being its lowest-numbered leaf.
        int leaf = 1, i = 0;
        while (leaf <= iLeafCount && i < iRowLength)
        {
            if (lpRow[i] == 0)
            {
                // With 30 leaves and the row 05 00 02 01: 05 makes leaves 1 and 3 visible, 00 02
                // skips 16 leaves from 9 to 25, and 01 makes leaf 25 visible.
                leaf += 8 * (i + 1 < iRowLength ? lpRow[i + 1] : 0);
                i += 2;
                continue;
            }
            for (int bit = 0; bit < 8 && leaf <= iLeafCount; bit++, leaf++)
            {
                lpVisible[leaf] = (byte)((lpRow[i] >> bit) & 1);
            }
            i++;
        }
    }

    /// <summary>
    /// Marks the visible leaves and their faces: all world leaves, or those of the camera leaf's
    /// VIS row when VIS culling is on, less those outside the frustum when frustum culling is on.
    /// </summary>
    public static unsafe void CBSP_UpdateVisibility(CBSP* self, CVector3* Position)
    {
        byte* bsp = (byte*)self;
        // The VIS leaf count comes from model 0 at load (offset 68); it sizes the row decode and
        // the leaves walked here.
        int leafCount = *(int*)(bsp + 68);
        byte* visible = *(byte**)(bsp + 168);
        // The camera's leaf is also stored at 288.
        int cameraLeaf = CBSP_FindLeaf(self, Position);
        *(int*)(bsp + 288) = cameraLeaf;
        // Leaf 0 and out-of-range leaves get no VIS row; -1 then marks every leaf visible.
        int visOffset = cameraLeaf > 0 && cameraLeaf < *(int*)(bsp + 264) ? *(int*)(*(byte**)(bsp + 128) + cameraLeaf * 28 + 4) : -1;
        // VIS is used only when its culling is on and the row offset lies inside the visibility
        // lump; the row is allowed to run to the lump's end.
        if (CBSP_GetCullVIS(self) && visOffset >= 0 && visOffset < *(int*)(bsp + 276))
        {
            CBSP_DecompressVIS(*(byte**)(bsp + 136) + visOffset, *(int*)(bsp + 276) - visOffset, leafCount, visible);
        }
        else
        {
            memset(visible, 1, (uint)leafCount + 1u);
        }
        // Leaf 0 is never drawn, whichever branch filled the bytes.
        visible[0] = 0;
        // Marked face bytes are cleared on each update; a face listed by several visible leaves is
        // simply marked again.
        memset(*(byte**)(bsp + 192), 0, (uint)*(int*)(bsp + 268) + 1u);
        int leaves = 0;
        // Walks leaves 1 up to the VIS leaf count, also bounded by the total leaf count.
        for (int i = 1; i <= leafCount && i < *(int*)(bsp + 264); i++)
        {
            byte* leaf = *(byte**)(bsp + 128) + i * 28;
            // Frustum culling tests only leaves that VIS left visible, using each leaf's box of
            // six shorts at offset 8, and clears those outside.
            if (visible[i] != 0 && CBSP_GetCullFrustum(self) && !CBSP_ContainsShortBox(self, (short*)(leaf + 8)))
            {
                visible[i] = 0;
            }
            if (visible[i] == 0)
            {
                continue;
            }
            leaves++;
            // Each visible leaf marks the faces in its list; the count of visible leaves is stored
            // at 64.
            byte* visLeaf = *(byte**)(bsp + 152) + i * 16;
            int* faces = *(int**)(visLeaf + 8);
            for (int j = 0; j < *(int*)visLeaf; j++)
            {
                (*(byte**)(bsp + 192))[faces[j]] = 1;
            }
        }
        *(int*)(bsp + 64) = leaves;
    }

    /// <summary>
    /// Widens a leaf's six short coordinates to floats, in stored order, for CFrustum_ContainsBox.
    /// </summary>
    private static unsafe bool CBSP_ContainsShortBox(CBSP* self, short* lpBox)
    {
        float* box = stackalloc float[6];
        for (int i = 0; i < 6; i++)
        {
            box[i] = lpBox[i];
        }
        return CFrustum_ContainsBox(*(CFrustum**)((byte*)self + 80), (CBoundingBox*)box);
    }

    /// <summary>
    /// Draws the world's marked faces and each brush entity's model, then the edges. With
    /// bUpdate false the marks of the last update are drawn again (the frozen scene). Transparent
    /// faces go last, farthest first when sorting is on.
    /// </summary>
    public static unsafe void CBSP_Render(CBSP* self, CVector3* Position, [MarshalAs(UnmanagedType.U1)] bool bUpdate)
    {
        // The faces-drawn count at 60 is reset on each call and counted up by CBSP_RenderFace.
        byte* bsp = (byte*)self;
        *(int*)(bsp + 60) = 0;
        // With nothing loaded the leaves-drawn count is zeroed too and nothing is drawn.
        if (bsp[1] == 0)
        {
            *(int*)(bsp + 64) = 0;
            return;
        }
        // With bUpdate false the visible leaves, marked faces and camera leaf stay as the last
        // update left them.
        if (bUpdate)
        {
            CBSP_UpdateVisibility(self, Position);
        }
        // LEQUAL lets fragments at equal depth pass, as when edges are drawn over the faces they
        // outline.
        glEnable(GL_DEPTH_TEST);
        glDepthFunc(GL_LEQUAL);
        if (CBSP_GetCullBackface(self))
        {
            glEnable(GL_CULL_FACE);
        }
        else
        {
            glDisable(GL_CULL_FACE);
        }
        int faceCount = *(int*)(bsp + 268);
        // Two 4-byte slots per face (distance, face index), enough to queue every face, plus a
        // spare.
        float* transparent = (float*)malloc((uint)(faceCount * 8 + 8));
        int transparentCount = 0;
        byte* model = *(byte**)(bsp + 144);
        // Only model 0's face range is the world; other models' faces are drawn by
        // CBSP_RenderEntities.
        for (int i = *(int*)(model + 56); i < *(int*)(model + 56) + *(int*)(model + 60) && i < faceCount; i++)
        {
            if ((*(byte**)(bsp + 192))[i] != 0)
            {
                CBSP_QueueFace(self, i, Position, transparent, &transparentCount);
            }
        }
        // Entities come after opaque world faces and before transparent ones, so transparent world
        // faces blend over them.
        if (CBSP_GetRenderEntities(self))
        {
            CBSP_RenderEntities(self);
        }
        if (transparentCount > 0)
        {
            CBSP_RenderTransparent(self, transparent, transparentCount);
        }
        free(transparent);
        // Edges come last so they draw over everything, depth-tested only when clipping edges.
        if (CBSP_GetRenderEdges(self))
        {
            CBSP_RenderEdges(self);
        }
        // Face culling is switched off again for whatever draws next.
        glDisable(GL_CULL_FACE);
    }

    /// <summary>
    /// Draws an opaque face at once, or queues a transparent one with its distance for the later
    /// pass.
    /// </summary>
    private static unsafe void CBSP_QueueFace(CBSP* self, int iFace, CVector3* Position, float* lpTransparent, int* iCount)
    {
        byte* bsp = (byte*)self;
        byte* face = *(byte**)(bsp + 104) + iFace * 48;
        // Special faces are dropped unless special textures are shown.
        if (face[25] != 0 && !CBSP_GetRenderSpecial(self))
        {
            return;
        }
        // With transparency off, faces of '{' textures are drawn at once as opaque faces.
        bool transparent = CBSP_GetEnableTransparent(self) && face[24] == 0;
        if (!transparent)
        {
            CBSP_RenderFace(self, face, 0, 255, null);
            return;
        }
        CVector3 offset;
        CVector3_Subtract((CVector3*)(face + 28), &offset, Position);
        // Entry i holds the distance from Position to the face centre as a float, then the face
        // index as an int.
        float* entry = lpTransparent + *iCount * 2;
        entry[0] = CVector3_Magnitude(&offset);
        *(int*)(entry + 1) = iFace;
        *iCount += 1;
    }

    private static unsafe void CBSP_RenderTransparent(CBSP* self, float* lpTransparent, int iCount)
    {
        if (CBSP_GetSortTransparent(self))
        {
            CBSP_SortTransparent(lpTransparent, iCount);
        }
        glEnable(GL_BLEND);
        glBlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
        // The alpha test discards texels with alpha 0.25 or below, so the cut-out texels of '{'
        // textures (alpha 0) leave no fragments.
        glEnable(GL_ALPHA_TEST);
        glAlphaFunc(GL_GREATER, 0.25f);
        // Depth writes are off so a transparent face does not hide those drawn after it; depth
        // tests still run against opaque faces, and writes are restored after.
        glDepthMask(0);
        for (int i = 0; i < iCount; i++)
        {
            byte* face = *(byte**)((byte*)self + 104) + *(int*)(lpTransparent + i * 2 + 1) * 48;
            CBSP_RenderFace(self, face, 0, 255, null);
        }
        glDepthMask(1);
        glDisable(GL_ALPHA_TEST);
        glDisable(GL_BLEND);
    }

    /// <summary>Orders the (distance, face) pairs farthest first with CompareDistanceDescending.</summary>
    public static unsafe void CBSP_SortTransparent(float* lpTransparent, int iCount)
    {
        for (int i = 1; i < iCount; i++)
        {
            // Each 8-byte entry moves as one long, keeping distance and face index together.
            long entry = *(long*)(lpTransparent + i * 2);
            int j = i - 1;
            // Insertion sort: entries shift right while the comparison ranks them after the one
            // being placed, so entries ranked equal keep their order.
            while (j >= 0 && CompareDistanceDescending(lpTransparent + j * 2, &entry) > 0)
            {
                *(long*)(lpTransparent + (j + 1) * 2) = *(long*)(lpTransparent + j * 2);
                j--;
            }
            *(long*)(lpTransparent + (j + 1) * 2) = entry;
        }
    }

    /// <summary>
    /// Textures and lightmaps both on: the texture on unit 0 modulated by the lightmap on unit 1;
    /// either alone on unit 0; neither: the face's own colour. Render mode 0 (normal) is opaque,
    /// any other draws with the entity's render amount as alpha; mode 1 (colour) draws the face in
    /// the entity's render colour alone.
    /// </summary>
    private static unsafe void CBSP_RenderFace(CBSP* self, byte* lpFace, int iRenderMode, int iRenderAmount, byte* lpColor)
    {
        byte* bsp = (byte*)self;
        // The first uint of the face's texture record is its GL name; 0 means no texture.
        uint texture = *(uint*)(*(byte**)(bsp + 160) + *(int*)(lpFace + 8) * 32);
        uint lightmap = *(uint*)(lpFace + 12);
        // Colour mode applies only when a colour is passed, which world faces never do.
        bool colored = iRenderMode == 1 && lpColor != null;
        bool useTexture = CBSP_GetRenderTextures(self) && texture != 0u && !colored;
        // Sky faces never take a lightmap.
        bool useLightmap = CBSP_GetRenderLightmaps(self) && lightmap != 0u && lpFace[26] == 0 && !colored;
        // Mode 2 with a render amount of 100 draws at alpha 100; mode 0 always draws at 255.
        byte alpha = (byte)(iRenderMode == 0 ? 255 : iRenderAmount);
        if (useTexture || useLightmap)
        {
            glActiveTexture(GL_TEXTURE0);
            glEnable(GL_TEXTURE_2D);
            // With one map it goes on unit 0; with both, the lightmap goes on unit 1 and
            // multiplies the texture.
            glBindTexture(GL_TEXTURE_2D, useTexture ? texture : lightmap);
            glTexEnvi(GL_TEXTURE_ENV, GL_TEXTURE_ENV_MODE, (int)GL_MODULATE);
            if (useTexture && useLightmap)
            {
                glActiveTexture(GL_TEXTURE1);
                glEnable(GL_TEXTURE_2D);
                glBindTexture(GL_TEXTURE_2D, lightmap);
                glTexEnvi(GL_TEXTURE_ENV, GL_TEXTURE_ENV_MODE, (int)GL_MODULATE);
            }
            // A white vertex colour leaves the textures unchanged and carries only the alpha.
            glColor4ub(255, 255, 255, alpha);
        }
        else
        {
            // Untextured faces use the face's colour bytes at 40, or the entity's render colour in
            // colour mode.
            byte* color = colored ? lpColor : lpFace + 40;
            glColor4ub(color[0], color[1], color[2], alpha);
        }
        // The face's vertices start at its first-vertex index, seven floats each.
        float* vertices = *(float**)(bsp + 96) + *(int*)lpFace * 7;
        glBegin(GL_POLYGON);
        for (int i = 0; i < *(int*)(lpFace + 4); i++, vertices += 7)
        {
            // Unit 0 takes texture coordinates when the texture is bound there, otherwise lightmap
            // coordinates for the lightmap bound in its place; unit 1 always takes the lightmap's.
            glMultiTexCoord2f(GL_TEXTURE0, useTexture ? vertices[3] : vertices[5], useTexture ? vertices[4] : vertices[6]);
            glMultiTexCoord2f(GL_TEXTURE1, vertices[5], vertices[6]);
            glVertex3f(vertices[0], vertices[1], vertices[2]);
        }
        glEnd();
        // Both units are disabled and unit 0 left active, so each face starts from the same
        // texture state.
        glActiveTexture(GL_TEXTURE1);
        glDisable(GL_TEXTURE_2D);
        glActiveTexture(GL_TEXTURE0);
        glDisable(GL_TEXTURE_2D);
        *(int*)(bsp + 60) += 1;
    }

    /// <summary>
    /// Brush entities draw their model's faces moved to their origin, unless frustum culling
    /// finds the moved model box outside; special entities (their class in the special entity
    /// list) are boxes in their colour; the selected one is outlined.
    /// </summary>
    private static unsafe void CBSP_RenderEntities(CBSP* self)
    {
        byte* bsp = (byte*)self;
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)(bsp + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            byte* entity = (byte*)*EntityList_NodeValue(node);
            // Compared by address with the map's selected entity.
            bool selected = (byte*)CBSP_GetSelectedEntity(self) == entity;
            if (entity[28] != 0)
            {
                // The brush entity's 64-byte model record: box min at 0, max at 12, first face at
                // 56 and face count at 60.
                byte* model = *(byte**)(bsp + 144) + *(int*)(entity + 32) * 64;
                float* box = stackalloc float[6];
                // The box moves by the origin: min (0,0,0) and max (64,64,64) at origin (100,0,0)
                // give (100,0,0) to (164,64,64); k % 3 maps both corners onto the same origin
                // axes.
                for (int k = 0; k < 6; k++)
                {
                    box[k] = ((float*)model)[k] + ((float*)(entity + 4))[k % 3];
                }
                // A culled model skips both its faces and its selection outline.
                if (CBSP_GetCullFrustum(self) && !CFrustum_ContainsBox(*(CFrustum**)(bsp + 80), (CBoundingBox*)box))
                {
                    continue;
                }
                glPushMatrix();
                glTranslatef(*(float*)(entity + 4), *(float*)(entity + 8), *(float*)(entity + 12));
                // Blending needs transparency on and a nonzero rendermode; otherwise the faces
                // draw in mode 0, opaque.
                bool blend = CBSP_GetEnableTransparent(self) && *(int*)(entity + 48) != 0;
                if (blend)
                {
                    glEnable(GL_BLEND);
                    glBlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
                }
                // The model's faces draw in stored order, unsorted, under the entity's
                // translation.
                for (int i = *(int*)(model + 56); i < *(int*)(model + 56) + *(int*)(model + 60) && i < *(int*)(bsp + 268); i++)
                {
                    byte* face = *(byte**)(bsp + 104) + i * 48;
                    if (face[25] == 0 || CBSP_GetRenderSpecial(self))
                    {
                        // The render amount is clamped to 0 to 255 before serving as alpha; the
                        // colour bytes at 36 serve colour mode.
                        CBSP_RenderFace(self, face, blend ? *(int*)(entity + 48) : 0, Math.Min(255, Math.Max(0, *(int*)(entity + 52))), entity + 36);
                    }
                }
                // Disabled whether or not it was enabled, so the next entity starts without
                // blending.
                glDisable(GL_BLEND);
                if (selected)
                {
                    glColor3ub(255, 255, 0);
                    // The outline uses the model's own box inside the translated matrix, so it
                    // lands at the entity's origin.
                    CBSP_RenderBoundingBox(self, (CVector3*)model, (CVector3*)(model + 12));
                }
                glPopMatrix();
            }
            else if (CBSP_GetRenderSpecialEntities(self) && CBSP_IsSpecialEntity(self, (CBSP.CBSPEntity*)entity))
            {
                CVector3 min, max;
                // Special point entities get an 8-unit box in their render colour; a selected one
                // also gets a yellow 10-unit box, 2 units outside it.
                CBSP_GetEntityBox((CBSP.CBSPEntity*)entity, &min, &max, 8f);
                glColor3ub(entity[36], entity[37], entity[38]);
                CBSP_RenderBoundingBox(self, &min, &max);
                if (selected)
                {
                    CBSP_GetEntityBox((CBSP.CBSPEntity*)entity, &min, &max, 10f);
                    glColor3ub(255, 255, 0);
                    CBSP_RenderBoundingBox(self, &min, &max);
                }
            }
        }
    }

    /// <summary>
    /// Looks the classname, empty when missing, up in the special entity list through an ANSI copy
    /// freed right after.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_IsSpecialEntity(CBSP* self, CBSP.CBSPEntity* Entity)
    {
        IntPtr classname = Marshal.StringToHGlobalAnsi(CBSP_GetKey(Entity, "classname", ""));
        bool special = CStringList_Contains(*(CStringList**)((byte*)self + 88), (sbyte*)classname);
        Marshal.FreeHGlobal(classname);
        return special;
    }

    /// <summary>A point entity's box: fSize units each way around its origin.</summary>
    public static unsafe void CBSP_GetEntityBox(CBSP.CBSPEntity* Entity, CVector3* Min, CVector3* Max, float fSize)
    {
        float* origin = (float*)((byte*)Entity + 4);
        CVector3_Construct(Min, origin[0] - fSize, origin[1] - fSize, origin[2] - fSize);
        CVector3_Construct(Max, origin[0] + fSize, origin[1] + fSize, origin[2] + fSize);
    }

    /// <summary>Outlines the world's marked faces, through the geometry unless ClipEdges is on.</summary>
    private static unsafe void CBSP_RenderEdges(CBSP* self)
    {
        byte* bsp = (byte*)self;
        if (!CBSP_GetClipEdges(self))
        {
            glDisable(GL_DEPTH_TEST);
        }
        glColor3ub(255, 255, 255);
        byte* model = *(byte**)(bsp + 144);
        for (int i = *(int*)(model + 56); i < *(int*)(model + 56) + *(int*)(model + 60) && i < *(int*)(bsp + 268); i++)
        {
            byte* face = *(byte**)(bsp + 104) + i * 48;
            // The same faces as the filled pass: marked world faces, special ones only when shown.
            if ((*(byte**)(bsp + 192))[i] == 0 || (face[25] != 0 && !CBSP_GetRenderSpecial(self)))
            {
                continue;
            }
            float* vertices = *(float**)(bsp + 96) + *(int*)face * 7;
            glBegin(GL_LINE_LOOP);
            for (int j = 0; j < *(int*)(face + 4); j++, vertices += 7)
            {
                glVertex3f(vertices[0], vertices[1], vertices[2]);
            }
            glEnd();
        }
        // Depth testing is turned back on in either case.
        glEnable(GL_DEPTH_TEST);
    }

    /// <summary>Draws each entity under its own name (its index) for a selection pass.</summary>
    public static unsafe void CBSP_RenderPick(CBSP* self)
    {
        byte* bsp = (byte*)self;
        // With nothing loaded no names are drawn.
        if (bsp[1] == 0)
        {
            return;
        }
        glEnable(GL_DEPTH_TEST);
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)(bsp + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            byte* entity = (byte*)*EntityList_NodeValue(node);
            // Every entity pushes its index as its name, even one that then draws nothing, such as
            // a point entity that is not special.
            glPushName((uint)*(int*)entity);
            // Brush models draw every face, ignoring frustum culling, render modes and the
            // special-texture switch.
            if (entity[28] != 0)
            {
                byte* model = *(byte**)(bsp + 144) + *(int*)(entity + 32) * 64;
                glPushMatrix();
                glTranslatef(*(float*)(entity + 4), *(float*)(entity + 8), *(float*)(entity + 12));
                for (int i = *(int*)(model + 56); i < *(int*)(model + 56) + *(int*)(model + 60) && i < *(int*)(bsp + 268); i++)
                {
                    byte* face = *(byte**)(bsp + 104) + i * 48;
                    float* vertices = *(float**)(bsp + 96) + *(int*)face * 7;
                    glBegin(GL_POLYGON);
                    for (int j = 0; j < *(int*)(face + 4); j++, vertices += 7)
                    {
                        glVertex3f(vertices[0], vertices[1], vertices[2]);
                    }
                    glEnd();
                }
                glPopMatrix();
            }
            else if (CBSP_GetRenderSpecialEntities(self) && CBSP_IsSpecialEntity(self, (CBSP.CBSPEntity*)entity))
            {
                CVector3 min, max;
                CBSP_GetEntityBox((CBSP.CBSPEntity*)entity, &min, &max, 8f);
                float* a = (float*)&min;
                float* b = (float*)&max;
                // The solid box is six quads: side >> 1 is the axis, even sides lie on the min
                // corner and odd on the max, so side 3 is the max face on axis 1.
                for (int side = 0; side < 6; side++)
                {
                    int axis = side >> 1;
                    float* fixedCorner = (side & 1) == 0 ? a : b;
                    // u and v are the other two axes; k from 0 to 3 walks the corners (a,a),
                    // (b,a), (b,b), (a,b) in (u, v).
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    float* corner = stackalloc float[3];
                    glBegin(GL_QUADS);
                    for (int k = 0; k < 4; k++)
                    {
                        corner[axis] = fixedCorner[axis];
                        corner[u] = (k == 1 || k == 2) ? b[u] : a[u];
                        corner[v] = k >= 2 ? b[v] : a[v];
                        glVertex3f(corner[0], corner[1], corner[2]);
                    }
                    glEnd();
                }
            }
            // Popping this entity's name keeps names from nesting.
            glPopName();
        }
    }

    /// <summary>The picked entity (by the name the picker selected) becomes the selected one, or none.</summary>
    public static unsafe void CBSP_ProcessPick(CBSP* self)
    {
        CMousePicker* picker = *(CMousePicker**)((byte*)self + 296);
        // The selection is cleared first, so a miss leaves nothing selected.
        CBSP_SetSelectedEntity(self, null);
        if (!CMousePicker_HasHit(picker))
        {
            return;
        }
        uint selection = CMousePicker_GetSelection(picker);
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)self + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            // Matched by index; indices are assigned one per entity at load, and the loop does not
            // stop at a match, so of two equal indices the later would win.
            if ((uint)*(int*)*EntityList_NodeValue(node) == selection)
            {
                CBSP_SetSelectedEntity(self, *EntityList_NodeValue(node));
            }
        }
    }
}
