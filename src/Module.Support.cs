/*
 * Provides the low-level support that the viewer's partial Module class runs on. Main builds an
 * ANSI command line and hands control to WinMain. Below that sit raw-memory helpers: an
 * inline-or-heap string assign, sentinel-headed doubly linked lists, byte-copy vector routines and
 * a list of owned C strings. On these rest a mutex-guarded log capped at 12 lines, a resource
 * locator that searches directories before opened packages, a texture manager, and a profiler and
 * performance counter timed by QueryPerformanceCounter. Camera, frustum and mouse-picking helpers
 * read and set fixed-function OpenGL state. Objects are reached through byte offsets, so every
 * offset must match its layout, and all vectors share one layout (begin 8, end 16, capacity end
 * 24), so Vector_PushBack serves each of them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using BSPViewer.Engine;
using BSPViewer.Engine.Cameras;
using BSPViewer.Types;
using BSPViewer.Utils;

internal partial class Module
{
    /// <summary>
    /// Enumerant values passed unchanged to the native OpenGL entry points; the IL_ values are
    /// image-format codes kept beside them.
    /// </summary>
    private const uint GL_POLYGON = 0x0009;
    private const uint GL_BLEND = 0x0BE2;
    private const uint GL_SRC_ALPHA = 0x0302;
    private const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
    private const uint GL_ALPHA_TEST = 0x0BC0;
    private const uint GL_GREATER = 0x0204;
    private const uint GL_VIEWPORT = 0x0BA2;
    private const uint GL_MODELVIEW_MATRIX = 0x0BA6;
    private const uint GL_PROJECTION_MATRIX = 0x0BA7;
    private const uint GL_SELECT = 0x1C02;
    private const uint GL_RGBA = 0x1908;
    private const uint GL_TEXTURE_MAG_FILTER = 0x2800;
    private const uint GL_TEXTURE_MIN_FILTER = 0x2801;
    private const uint GL_LINEAR = 0x2601;
    private const uint GL_LINEAR_MIPMAP_LINEAR = 0x2703;
    private const uint GL_TEXTURE_WRAP_S = 0x2802;
    private const uint GL_TEXTURE_WRAP_T = 0x2803;
    private const uint GL_CLAMP_TO_EDGE = 0x812F;
    private const uint GL_UNPACK_ALIGNMENT = 0x0CF5;
    private const uint GL_TEXTURE_ENV = 0x2300;
    private const uint GL_TEXTURE_ENV_MODE = 0x2200;
    private const uint GL_MODULATE = 0x2100;
    private const uint GL_TEXTURE0 = 0x84C0;
    private const uint GL_TEXTURE1 = 0x84C1;
    private const uint IL_RGBA = 0x1908;
    private const uint IL_UNSIGNED_BYTE = 0x1401;
    private const uint IL_TGA = 0x042D;

    /// <summary>
    /// glActiveTexture and glMultiTexCoord2f are bound to the ARB-suffixed exports of opengl32.dll
    /// under their core names, and the msvcrt imports reach the C runtime directly.
    /// </summary>
    [DllImport("opengl32.dll")] public static extern void glTexEnvi(uint target, uint pname, int param);
    [DllImport("opengl32.dll")] public static extern void glAlphaFunc(uint func, float reference);
    [DllImport("opengl32.dll")] public static extern void glClearColor(float red, float green, float blue, float alpha);
    [DllImport("opengl32.dll", EntryPoint = "glActiveTextureARB")] public static extern void glActiveTexture(uint texture);
    [DllImport("opengl32.dll", EntryPoint = "glMultiTexCoord2fARB")] public static extern void glMultiTexCoord2f(uint target, float s, float t);
    [DllImport("msvcrt.dll")] public static extern unsafe sbyte* strcpy(sbyte* destination, sbyte* source);
    [DllImport("msvcrt.dll")] public static extern unsafe int ftell(_iobuf* stream);
    [DllImport("msvcrt.dll")] public static extern unsafe void* memset(void* destination, int value, uint count);

    /// <summary>
    /// The CRT start: the arguments after the program's name become WinMain's ANSI command line,
    /// so an empty one opens no map.
    /// </summary>
    [STAThread]
    public static unsafe int Main(string[] args)
    {
        // The unmanaged ANSI copy must outlive WinMain, which may keep reading it, so it is freed
        // only after WinMain returns; both instance handles are passed as null.
        IntPtr commandLine = Marshal.StringToHGlobalAnsi(string.Join(" ", args));
        int result = WinMain(null, null, (sbyte*)commandLine, 10);
        Marshal.FreeHGlobal(commandLine);
        return result;
    }

    /// <summary>
    /// Copies _Count characters to a new buffer first, so _Ptr may point into this string. Up to
    /// 15 characters stay inline at offset 8; longer strings keep their heap buffer there.
    /// </summary>
    public static unsafe std.basic_string* String_Assign(std.basic_string* self, sbyte* _Ptr, uint _Count)
    {
        // String_Tidy releases the current contents, so the characters are copied out first. A
        // _Count of 20 stores the heap buffer's pointer at offset 8 and sets the capacity at 28 to
        // 20. A _Count of 5 copies 6 bytes, terminator included, inline at offset 8 and frees the
        // buffer. Either way the length at 24 becomes _Count.
        sbyte* buffer = (sbyte*)@new(_Count + 1u);
        memmove(buffer, _Ptr, _Count);
        buffer[_Count] = 0;
        String_Tidy(self);
        if (_Count >= 16u)
        {
            *(sbyte**)((byte*)self + 8) = buffer;
            *(int*)((byte*)self + 28) = (int)_Count;
        }
        else
        {
            memmove((byte*)self + 8, buffer, _Count + 1u);
            delete(buffer);
        }
        *(int*)((byte*)self + 24) = (int)_Count;
        return self;
    }

    public static unsafe std.basic_string* String_Assign(std.basic_string* self, std.basic_string* _Right, uint _Roff, uint _Count)
    {
        // _Roff equal to the size is allowed and assigns an empty string. The count is clamped to
        // what remains, so with a size of 10, _Roff 4 and _Count 100, six characters are assigned.
        // A _Roff past the end raises the range error before anything is copied.
        uint size = String_Size(_Right);
        if (_Roff > size)
        {
            String_ThrowRangeError((std._String_base*)self);
        }
        return String_Assign(self, String_CStr(_Right) + _Roff, Math.Min(_Count, size - _Roff));
    }

    /// <summary>The sentinel node of an empty list: its next and previous are itself.</summary>
    public static unsafe std.entity_list_nod._Node* EntityList_BuyNode(std.entity_list* self)
    {
        // A single node linked to itself in both directions marks the list as empty, so walks stop
        // on reaching it again.
        std.entity_list_nod._Node* node = AllocateEntityNodes(1u, null);
        *EntityList_NextNode(node) = node;
        *EntityList_PrevNode(node) = node;
        return node;
    }

    /// <summary>Frees every node but the sentinel; the entities they point to are not freed.</summary>
    public static unsafe void EntityList_Clear(std.entity_list* self)
    {
        // The list keeps its sentinel pointer at offset 8 and its count at 16. Each node's
        // successor is read before the node is deleted, because its memory is gone afterwards.
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)self + 8);
        std.entity_list_nod._Node* node = *EntityList_NextNode(head);
        while (node != head)
        {
            std.entity_list_nod._Node* next = *EntityList_NextNode(node);
            delete(node);
            node = next;
        }
        *EntityList_NextNode(head) = head;
        *EntityList_PrevNode(head) = head;
        *(int*)((byte*)self + 16) = 0;
    }

    /// <summary>Links a new node holding Value in before the sentinel, at the list's end.</summary>
    public static unsafe void EntityList_PushBack(std.entity_list* self, CBSP.CBSPEntity* Value)
    {
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)self + 8);
        std.entity_list_nod._Node* node = AllocateEntityNodes(1u, null);
        // The node is built with next set to the sentinel and prev set to the old tail, which is
        // read through the sentinel's prev before that link is overwritten. On an empty list the
        // old tail is the sentinel itself, so both of the sentinel's links end up on the new node.
        EntityListNode_Construct(node, head, *EntityList_PrevNode(head), &Value);
        *EntityList_NextNode(*EntityList_PrevNode(head)) = node;
        *EntityList_PrevNode(head) = node;
        *(int*)((byte*)self + 16) += 1;
    }

    public static unsafe std.log_object_list_nod._Node* LogObjectList_BuyNode(std.log_object_list* self)
    {
        // Builds the self-linked sentinel for a log-object list, in the same way as the entity
        // list.
        std.log_object_list_nod._Node* node = AllocateLogObjectNodes(1u, null);
        *LogObjectList_NextNode(node) = node;
        *LogObjectList_PrevNode(node) = node;
        return node;
    }

    public static unsafe void LogObjectList_PushBack(std.log_object_list* self, CLogObject* Value)
    {
        // Uses the same linking order as EntityList_PushBack: the old tail is read before the
        // sentinel's prev is changed, and the count at offset 16 is incremented.
        std.log_object_list_nod._Node* head = *(std.log_object_list_nod._Node**)((byte*)self + 8);
        std.log_object_list_nod._Node* node = AllocateLogObjectNodes(1u, null);
        LogObjectListNode_Construct(node, head, *LogObjectList_PrevNode(head), &Value);
        *LogObjectList_NextNode(*LogObjectList_PrevNode(head)) = node;
        *LogObjectList_PrevNode(head) = node;
        *(int*)((byte*)self + 16) += 1;
    }

    /// <summary>Frees every node but the sentinel, together with the log objects they hold.</summary>
    public static unsafe void LogObjectList_Clear(std.log_object_list* self)
    {
        std.log_object_list_nod._Node* head = *(std.log_object_list_nod._Node**)((byte*)self + 8);
        std.log_object_list_nod._Node* node = *LogObjectList_NextNode(head);
        while (node != head)
        {
            std.log_object_list_nod._Node* next = *LogObjectList_NextNode(node);
            // The CLogObject is deleted before its node, while the node's value slot can still be
            // read.
            CLogObject_ScalarDelete(*LogObjectList_NodeValue(node), 1u);
            delete(node);
            node = next;
        }
        *LogObjectList_NextNode(head) = head;
        *LogObjectList_PrevNode(head) = head;
        *(int*)((byte*)self + 16) = 0;
    }

    public static unsafe void StringVector_ThrowLengthError(std.string_vector* self)
    {
        // All four length-error helpers throw the same exception; the vector argument only fixes
        // the overload.
        throw new InvalidOperationException("vector<T> too long");
    }

    public static unsafe void PackageVector_ThrowLengthError(std.package_vector* self)
    {
        throw new InvalidOperationException("vector<T> too long");
    }

    public static unsafe void TextureInfoVector_ThrowLengthError(std.texture_info_vector* self)
    {
        throw new InvalidOperationException("vector<T> too long");
    }

    public static unsafe void ProfileInfoVector_ThrowLengthError(std.profile_info_vector* self)
    {
        throw new InvalidOperationException("vector<T> too long");
    }

    public static unsafe void UninitializedFillTextureInfos(CTextureManager.TextureInfo* _First, uint _Count, CTextureManager.TextureInfo* _Val, std.texture_info_allocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        // Each element is a byte copy of the 72-byte record at _Val, with no constructor run. 72
        // is the texture-record stride also used by CTextureManager_FindTexture.
        for (uint i = 0u; i < _Count; i++)
        {
            memmove((byte*)_First + i * 72u, _Val, 72u);
        }
    }

    public static unsafe void UninitializedFillProfileInfos(CProfiler.CProfileInfo* _First, uint _Count, CProfiler.CProfileInfo* _Val, std.profile_info_allocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        // Like the texture fill, but the stride is 144 bytes, the profile-record size that
        // CProfiler_Find steps by.
        for (uint i = 0u; i < _Count; i++)
        {
            memmove((byte*)_First + i * 144u, _Val, 144u);
        }
    }

    public static unsafe CTextureManager.TextureInfo* UninitializedCopyTextureInfos(CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, CTextureManager.TextureInfo* _Dest, std.texture_info_allocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        // The range is copied as one block. Since memmove returns its destination, the result is
        // _Dest advanced by the same byte count, the end of the copied range.
        uint size = (uint)((byte*)_Last - (byte*)_First);
        return (CTextureManager.TextureInfo*)((byte*)memmove(_Dest, _First, size) + size);
    }

    public static unsafe CProfiler.CProfileInfo* UninitializedCopyProfileInfos(CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, CProfiler.CProfileInfo* _Dest, std.profile_info_allocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        uint size = (uint)((byte*)_Last - (byte*)_First);
        return (CProfiler.CProfileInfo*)((byte*)memmove(_Dest, _First, size) + size);
    }

    public static unsafe CTextureManager.TextureInfo* CopyTextureInfosBackward(CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, CTextureManager.TextureInfo* _Dest, std._Nonscalar_ptr_iterator_tag tag)
    {
        // _Dest marks the end of the destination range, so the block lands just before it and its
        // start is returned. Because memmove allows overlap, elements can be shifted toward the
        // end within one buffer.
        uint size = (uint)((byte*)_Last - (byte*)_First);
        return (CTextureManager.TextureInfo*)memmove((byte*)_Dest - size, _First, size);
    }

    public static unsafe CProfiler.CProfileInfo* CopyProfileInfosBackward(CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, CProfiler.CProfileInfo* _Dest, std._Nonscalar_ptr_iterator_tag tag)
    {
        uint size = (uint)((byte*)_Last - (byte*)_First);
        return (CProfiler.CProfileInfo*)memmove((byte*)_Dest - size, _First, size);
    }

    /// <summary>
    /// Appends an element of Size bytes to a vector laid out as the std vectors are (begin at 8,
    /// end at 16, capacity at 24), doubling the buffer when it is full.
    /// </summary>
    public static unsafe void Vector_PushBack(void* Vector, void* Element, uint Size)
    {
        // fields[0], [1] and [2] are the begin, end and capacity-end pointers. When the end
        // reaches capacity, an empty vector gets room for four elements and a full one doubles.
        // With Size 8, the first push allocates 32 bytes and the fifth push grows the buffer to
        // 64. The old buffer is freed after copying, so pointers into earlier elements no longer
        // hold.
        byte** fields = (byte**)((byte*)Vector + 8);
        if (fields[1] == fields[2])
        {
            uint used = (uint)(fields[1] - fields[0]);
            uint capacity = used == 0u ? Size * 4u : used * 2u;
            byte* buffer = (byte*)@new(capacity);
            if (fields[0] != null)
            {
                memmove(buffer, fields[0], used);
                delete(fields[0]);
            }
            fields[0] = buffer;
            fields[1] = buffer + used;
            fields[2] = buffer + capacity;
        }
        // The element is copied byte for byte into the slot at the end, and the end then advances
        // by Size.
        memmove(fields[1], Element, Size);
        fields[1] += Size;
    }

    public static unsafe sbyte* CopyString(sbyte* cString)
    {
        // strcpy returns its destination, so the new strlen+1 array is returned; callers release
        // it with DeleteArray.
        return strcpy((sbyte*)NewArray(strlen(cString) + 1u), cString);
    }

    public static unsafe void CStringList_Destruct(CStringList* self)
    {
        // The owned strings must be freed before Tidy releases the pointer array that holds them.
        CStringList_Clear(self);
        StringVector_Tidy((std.string_vector*)self);
    }

    public static unsafe void CStringList_Clear(CStringList* self)
    {
        // Every entry was made by CopyString, so each one is freed with DeleteArray. Copying the
        // begin pointer at 8 into the end at 16 empties the list and keeps its capacity.
        for (uint i = 0u; i < CStringList_GetCount(self); i++)
        {
            DeleteArray(CStringList_Get(self, i));
        }
        *(long*)((byte*)self + 16) = *(long*)((byte*)self + 8);
    }

    /// <summary>Adds a copy of cString.</summary>
    public static unsafe void CStringList_Add(CStringList* self, sbyte* cString)
    {
        // The list owns the copy, and only the 8-byte pointer is stored as the element.
        sbyte* copy = CopyString(cString);
        Vector_PushBack(self, &copy, 8u);
    }

    public static unsafe sbyte* CStringList_Get(CStringList* self, uint uiIndex)
    {
        // Reads the pointer array through the begin pointer at offset 8; uiIndex must stay below
        // the count.
        return (*(sbyte***)((byte*)self + 8))[uiIndex];
    }

    /// <summary>Case-insensitive, as entity class names are.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CStringList_Contains(CStringList* self, sbyte* cString)
    {
        // A linear scan that stops at the first match; an empty list gives false.
        for (uint i = 0u; i < CStringList_GetCount(self); i++)
        {
            if (stricmp(CStringList_Get(self, i), cString) == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The log keeps its last 12 lines for the overlay. Every line is also written to standard
    /// output.
    /// </summary>
    [SpecialName]
    public static unsafe CLog* CLog_Construct(CLog* self)
    {
        *(void**)self = CreateMutexA(null, 0, null);
        // The unnamed, unowned mutex handle sits at offset 0 and the list at offset 8, so the
        // list's sentinel pointer lies at offset 16 of the log.
        LogObjectList_Construct((std.log_object_list*)((byte*)self + 8));
        return self;
    }

    public static unsafe void CLog_Destruct(CLog* self)
    {
        // The list is torn down before the mutex handle is closed.
        LogObjectList_Destruct((std.log_object_list*)((byte*)self + 8));
        CloseHandle(*(void**)self);
    }

    public static unsafe void CLog_Write(CLog* self, string sText, byte R, byte G, byte B)
    {
        // A log object is 16 bytes: the owned string copy at 0 and the colour at 8 with alpha 255.
        // The temporary ANSI text is freed once it has been copied. The console line is written
        // before the mutex is taken, and the wait is unbounded.
        IntPtr text = Marshal.StringToHGlobalAnsi(sText);
        CLogObject* logObject = (CLogObject*)@new(16u);
        *(sbyte**)logObject = CopyString((sbyte*)text);
        CColor_Construct((CColor*)((byte*)logObject + 8), R, G, B, 255);
        Marshal.FreeHGlobal(text);
        Console.WriteLine(sText);
        WaitForSingleObject(*(void**)self, uint.MaxValue);
        std.log_object_list* list = (std.log_object_list*)((byte*)self + 8);
        std.log_object_list_nod._Node* head = *(std.log_object_list_nod._Node**)((byte*)list + 8);
        LogObjectList_PushBack(list, logObject);
        // After the 13th line is pushed, the sentinel's next, the oldest line, is unlinked, its
        // object and node are freed and the count returns to 12, so the list never holds more than
        // 12.
        if (*(int*)((byte*)list + 16) > 12)
        {
            std.log_object_list_nod._Node* first = *LogObjectList_NextNode(head);
            *LogObjectList_NextNode(head) = *LogObjectList_NextNode(first);
            *LogObjectList_PrevNode(*LogObjectList_NextNode(first)) = head;
            CLogObject_ScalarDelete(*LogObjectList_NodeValue(first), 1u);
            delete(first);
            *(int*)((byte*)list + 16) -= 1;
        }
        ReleaseMutex(*(void**)self);
    }

    public static unsafe void CLog_Clear(CLog* self)
    {
        // The clear runs under the mutex so that Render never walks nodes while they are being
        // freed.
        WaitForSingleObject(*(void**)self, uint.MaxValue);
        LogObjectList_Clear((std.log_object_list*)((byte*)self + 8));
        ReleaseMutex(*(void**)self);
    }

    /// <summary>Draws the log's lines from iYPos down, each in its colour.</summary>
    public static unsafe void CLog_Render(CLog* self, CText* Text, int iXPos, int iYPos)
    {
        // The mutex is held for the whole walk so that a concurrent Write cannot drop the oldest
        // node mid-render. Each line moves down by the int at offset 12 of the CText plus 2.
        WaitForSingleObject(*(void**)self, uint.MaxValue);
        std.log_object_list_nod._Node* head = *(std.log_object_list_nod._Node**)((byte*)self + 16);
        for (std.log_object_list_nod._Node* node = *LogObjectList_NextNode(head); node != head; node = *LogObjectList_NextNode(node))
        {
            CLogObject* logObject = *LogObjectList_NodeValue(node);
            CColor color;
            CText_Render(Text, CLogObject_GetString(logObject), iXPos, iYPos, CLogObject_GetColor(logObject, &color));
            iYPos += *(int*)((byte*)Text + 12) + 2;
        }
        ReleaseMutex(*(void**)self);
    }

    [SpecialName]
    public static unsafe CResourceLocator* CResourceLocator_Construct(CResourceLocator* self, CLog* Log)
    {
        // Zeroing the 96 bytes starts the path list and package vector empty with null pointers.
        // The log goes at 0, the MOD at 8 and the user path at 16. The user path is copied from
        // the terminating byte after "valve", so it starts empty. File mapping is turned on before
        // the paths are built.
        memset(self, 0, 96u);
        *(CLog**)self = Log;
        IntPtr mod = Marshal.StringToHGlobalAnsi("valve");
        *(sbyte**)((byte*)self + 8) = CopyString((sbyte*)mod);
        *(sbyte**)((byte*)self + 16) = CopyString((sbyte*)mod + 5);
        Marshal.FreeHGlobal(mod);
        CResourceLocator_SetFileMapping(self, true);
        CResourceLocator_UpdatePaths(self);
        return self;
    }

    public static unsafe void CResourceLocator_Destruct(CResourceLocator* self)
    {
        // The packages are closed and freed first, then the vector storage, the search-path list
        // and the MOD and user-path strings.
        CResourceLocator_ClearPackages(self);
        PackageVector_Tidy((std.package_vector*)((byte*)self + 56));
        CStringList_Destruct((CStringList*)((byte*)self + 24));
        DeleteArray(*(void**)((byte*)self + 8));
        DeleteArray(*(void**)((byte*)self + 16));
    }

    /// <summary>Replaces the string at *cTarget with a copy of cValue and rebuilds the search paths.</summary>
    public static unsafe void CResourceLocator_SetString(CResourceLocator* self, sbyte** cTarget, sbyte* cValue)
    {
        // The copy is taken before the old string is deleted, so cValue may be the string
        // currently at *cTarget.
        sbyte* copy = CopyString(cValue);
        DeleteArray(*cTarget);
        *cTarget = copy;
        CResourceLocator_UpdatePaths(self);
    }

    public static unsafe sbyte* CResourceLocator_GetMOD(CResourceLocator* self)
    {
        return *(sbyte**)((byte*)self + 8);
    }

    public static unsafe sbyte* CResourceLocator_GetUserPath(CResourceLocator* self)
    {
        return *(sbyte**)((byte*)self + 16);
    }

    /// <summary>The search paths are &lt;user path&gt;/&lt;MOD&gt; and then &lt;user path&gt;/valve.</summary>
    public static unsafe void CResourceLocator_UpdatePaths(CResourceLocator* self)
    {
        CStringList* paths = (CStringList*)((byte*)self + 24);
        CStringList_Clear(paths);
        // Trailing slashes are trimmed, so a user path of "games/" gives "games/cstrike" and then
        // "games/valve" rather than doubled slashes. The MOD path comes first and is searched
        // first. Contains, which ignores case, keeps a MOD equal to valve from being listed twice.
        string user = new string(CResourceLocator_GetUserPath(self)).TrimEnd('/', '\\');
        foreach (string mod in new string[] { new string(CResourceLocator_GetMOD(self)), "valve" })
        {
            IntPtr path = Marshal.StringToHGlobalAnsi(user + "/" + mod);
            if (!CStringList_Contains(paths, (sbyte*)path))
            {
                CStringList_Add(paths, (sbyte*)path);
            }
            Marshal.FreeHGlobal(path);
        }
    }

    public static unsafe CPackage* CResourceLocator_GetPackage(CResourceLocator* self, uint uiIndex)
    {
        // The package pointers start at the vector's begin at offset 64; uiIndex must stay below
        // GetPackageCount.
        return (*(CPackage***)((byte*)self + 64))[uiIndex];
    }

    /// <summary>The path that the package was opened from, kept after the package's record.</summary>
    public static unsafe sbyte* CResourceLocator_GetPackageName(CResourceLocator* self, uint uiIndex)
    {
        // Each record is the 256-byte package followed by an 8-byte pointer to its name, 264 bytes
        // in all.
        return *(sbyte**)((byte*)CResourceLocator_GetPackage(self, uiIndex) + 256);
    }

    /// <summary>
    /// Opens the package through HLLib: mapped from its file when file mapping is on, else read
    /// into memory first. A package that can't be opened is logged and not added. Volatile access
    /// is kept as a setting; the stand-in has no shared access for it to change.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CResourceLocator_AddPackage(CResourceLocator* self, sbyte* cPath)
    {
        CLog* log = *(CLog**)self;
        // CPackage_Create returns null for a path whose type it does not recognise, and that case
        // is logged. Otherwise the object is moved byte for byte into a 264-byte record that also
        // has room for the path at 256, and the first allocation is released.
        CPackage* package = CPackage_Create(cPath);
        if (package == null)
        {
            CLog_Write(log, "Error loading package " + new string(cPath) + ": unknown package type.", 255, 0, 0);
            return false;
        }
        CPackage* record = (CPackage*)@new(264u);
        memmove(record, package, 256u);
        delete(package);
        *(sbyte**)((byte*)record + 256) = CopyString(cPath);
        int opened;
        // With mapping off, the whole file is read and opened from memory. If the read fails, the
        // package is opened by path instead. free accepts the null that a failed read gives.
        if (CResourceLocator_GetFileMapping(self))
        {
            opened = CMappedPackage_Open((CMappedPackage*)record, cPath);
        }
        else
        {
            uint size;
            byte* data = ReadFile(cPath, &size);
            opened = data == null ? CMappedPackage_Open((CMappedPackage*)record, cPath) : CMappedPackage_Open((CMappedPackage*)record, data, size, cPath);
            free(data);
        }
        // On failure the message comes from the CError at offset 16 of the record, and the name
        // and record are freed so nothing is added. On success the vector takes the record
        // pointer, and ClearPackages later closes and frees it.
        if (opened == 0)
        {
            CLog_Write(log, "Error loading package " + new string(cPath) + ": " + new string(CError_GetMessage((CError*)((byte*)record + 16))), 255, 0, 0);
            DeleteArray(*(void**)((byte*)record + 256));
            delete(record);
            return false;
        }
        CLog_Write(log, "Loaded package " + new string(cPath) + ".", 255, 255, 255);
        Vector_PushBack((byte*)self + 56, &record, 8u);
        return true;
    }

    public static unsafe void CResourceLocator_ClearPackages(CResourceLocator* self)
    {
        // Each package is closed before its name and record are freed. The end pointer at 72 is
        // then reset to the begin at 64, which keeps the capacity.
        for (uint i = 0u; i < CResourceLocator_GetPackageCount(self); i++)
        {
            CPackage* package = CResourceLocator_GetPackage(self, i);
            CMappedPackage_Close((CMappedPackage*)package);
            DeleteArray(*(void**)((byte*)package + 256));
            delete(package);
        }
        *(long*)((byte*)self + 72) = *(long*)((byte*)self + 64);
    }

    /// <summary>
    /// Finds cFile (a relative path) in cFolder when it is given, then in each search path.
    /// The full path is written to cResult (260 bytes).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CResourceLocator_FindFile(CResourceLocator* self, sbyte* cFolder, sbyte* cFile, sbyte* cResult)
    {
        CStringList* paths = (CStringList*)((byte*)self + 24);
        // Starting at -1 when cFolder is given makes the first pass use cFolder before the search
        // paths; a null cFolder starts at the first search path.
        for (int i = cFolder == null ? 0 : -1; i < (int)CStringList_GetCount(paths); i++)
        {
            string path = new string(i < 0 ? cFolder : CStringList_Get(paths, (uint)i)) + "/" + new string(cFile);
            IntPtr full = Marshal.StringToHGlobalAnsi(path);
            _WIN32_FIND_DATAA findData;
            // FindFirstFileA returns -1 when nothing matches. A found handle is closed at once
            // because only existence matters, and at most 260 bytes of the path are copied into
            // cResult.
            void* handle = FindFirstFileA((sbyte*)full, &findData);
            bool found = handle != (void*)-1;
            if (found)
            {
                FindClose(handle);
                strncpy(cResult, (sbyte*)full, 260u);
            }
            Marshal.FreeHGlobal(full);
            if (found)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds cFile as FindFile does, then in the packages in their order, and returns its bytes
    /// (freed with free) and their count, or null when it is nowhere.
    /// </summary>
    public static unsafe byte* CResourceLocator_ReadFile(CResourceLocator* self, sbyte* cFolder, sbyte* cFile, uint* uiSize)
    {
        // Loose files on disk take precedence over package contents.
        sbyte* path = stackalloc sbyte[260];
        if (CResourceLocator_FindFile(self, cFolder, cFile, path))
        {
            return ReadFile(path, uiSize);
        }
        for (uint i = 0u; i < CResourceLocator_GetPackageCount(self); i++)
        {
            CPackageUtility utility;
            CPackageUtility_Construct(&utility, CResourceLocator_GetPackage(self, i));
            CDirectoryItem* item = CPackageUtility_GetItem(&utility, cFile);
            CPackageUtility_Destruct(&utility);
            // An item is used only when its byte at offset 8 is zero. Its size at offset 12 and
            // data pointer at 16 are copied into a malloc block one byte larger than the data, and
            // the first package that has it wins.
            if (item != null && *((byte*)item + 8) == 0)
            {
                *uiSize = *(uint*)((byte*)item + 12);
                return (byte*)memmove(malloc(*uiSize + 1u), *(void**)((byte*)item + 16), *uiSize);
            }
        }
        return null;
    }

    /// <summary>Reads a whole file into memory freed with free; null when it can't be opened.</summary>
    public static unsafe byte* ReadFile(sbyte* cPath, uint* uiSize)
    {
        // The "rb" mode string is built on the stack because fopen takes a C string.
        sbyte* mode = stackalloc sbyte[3];
        mode[0] = (sbyte)'r';
        mode[1] = (sbyte)'b';
        mode[2] = 0;
        _iobuf* file = fopen(cPath, mode);
        if (file == null)
        {
            return null;
        }
        // Origin 2 is SEEK_END and 0 is SEEK_SET: the size is taken from the end position, then
        // reading restarts at the start. The size is then replaced by what fread returns, so a
        // short read reports the smaller count.
        fseek(file, 0, 2);
        *uiSize = (uint)ftell(file);
        fseek(file, 0, 0);
        byte* data = (byte*)malloc(*uiSize + 1u);
        *uiSize = fread(data, 1u, *uiSize, file);
        fclose(file);
        return data;
    }

    /// <summary>
    /// Makes a GL texture with mipmaps from RGBA pixels and records it under its name.
    /// </summary>
    public static unsafe uint CTextureManager_AddTexture(CTextureManager* self, sbyte* cName, ushort usWidth, ushort usHeight, byte* lpRGBA, [MarshalAs(UnmanagedType.U1)] bool bMipmaps)
    {
        uint id;
        glGenTextures(1, &id);
        glBindTexture(GL_TEXTURE_2D, id);
        // An alignment of 1 lets rows of any width, such as 3 pixels at 12 bytes, be read tightly
        // packed.
        glPixelStorei(GL_UNPACK_ALIGNMENT, 1);
        glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, (int)GL_LINEAR);
        // With mipmaps, minification is trilinear and gluBuild2DMipmaps builds the levels. Without
        // them, a single level is loaded with linear filtering and clamped edges. In both cases
        // the texture stays bound.
        if (bMipmaps)
        {
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)GL_LINEAR_MIPMAP_LINEAR);
            gluBuild2DMipmaps(GL_TEXTURE_2D, 4, usWidth, usHeight, GL_RGBA, GL_UNSIGNED_BYTE, lpRGBA);
        }
        else
        {
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)GL_LINEAR);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, (int)GL_CLAMP_TO_EDGE);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, (int)GL_CLAMP_TO_EDGE);
            glTexImage2D(GL_TEXTURE_2D, 0, 4, usWidth, usHeight, 0, GL_RGBA, GL_UNSIGNED_BYTE, lpRGBA);
        }
        CTextureManager.TextureInfo info;
        // The name is not checked for duplicates; adding it again appends a second record, and
        // FindTexture returns the first one.
        TextureInfo_Construct(&info, id, usWidth, usHeight, cName);
        Vector_PushBack(self, &info, 72u);
        return id;
    }

    /// <summary>Finds a texture by name, without case; null when there is none.</summary>
    public static unsafe CTextureManager.TextureInfo* CTextureManager_FindTexture(CTextureManager* self, sbyte* cName)
    {
        // Records are 72 bytes apart from the begin at offset 8, each with its name inline at
        // offset 8; the first match is returned.
        byte* info = *(byte**)((byte*)self + 8);
        for (uint i = 0u; i < CTextureManager_GetTextureCount(self); i++, info += 72)
        {
            if (stricmp((sbyte*)(info + 8), cName) == 0)
            {
                return (CTextureManager.TextureInfo*)info;
            }
        }
        return null;
    }

    /// <summary>Deletes every GL texture; the caller holds the GL context.</summary>
    public static unsafe void CTextureManager_Clear(CTextureManager* self)
    {
        // The GL texture id is the first uint of each record. The records are then dropped by
        // resetting the end to the begin, which keeps the capacity.
        byte* info = *(byte**)((byte*)self + 8);
        for (uint i = 0u; i < CTextureManager_GetTextureCount(self); i++, info += 72)
        {
            glDeleteTextures(1, (uint*)info);
        }
        *(long*)((byte*)self + 16) = *(long*)((byte*)self + 8);
    }

    public static unsafe void CTextureManager_Destruct(CTextureManager* self)
    {
        // Only the record storage is released; the GL textures are deleted only by Clear.
        TextureInfoVector_Tidy((std.texture_info_vector*)self);
    }

    [SpecialName]
    public static unsafe CProfiler* CProfiler_Construct(CProfiler* self, CPerformanceCounter* PerformanceCounter)
    {
        *(CPerformanceCounter**)self = PerformanceCounter;
        // The counter pointer goes at 0 and the profile vector at 8, so the records begin at the
        // pointer stored at 16.
        ProfileInfoVector_Construct((std.profile_info_vector*)((byte*)self + 8));
        return self;
    }

    public static unsafe CProfiler.CProfileInfo* CProfiler_Find(CProfiler* self, sbyte* cName)
    {
        // Each 144-byte record has its name at offset 16; the name match ignores case.
        byte* info = *(byte**)((byte*)self + 16);
        for (uint i = 0u; i < CProfiler_GetProfileCount(self); i++, info += 144)
        {
            if (stricmp((sbyte*)(info + 16), cName) == 0)
            {
                return (CProfiler.CProfileInfo*)info;
            }
        }
        return null;
    }

    public static unsafe void CProfiler_Begin(CProfiler* self, sbyte* cName)
    {
        // After a push, the record is found again because the vector's buffer may have moved and
        // the local copy is on the stack. The start count is stored at offset 8 of the record.
        CProfiler.CProfileInfo* info = CProfiler_Find(self, cName);
        if (info == null)
        {
            CProfiler.CProfileInfo record;
            CProfileInfo_Construct(&record, cName);
            Vector_PushBack((byte*)self + 8, &record, 144u);
            info = CProfiler_Find(self, cName);
        }
        QueryPerformanceCounter((_LARGE_INTEGER*)((byte*)info + 8));
    }

    /// <summary>Stores the time since Begin, in milliseconds.</summary>
    public static unsafe void CProfiler_End(CProfiler* self, sbyte* cName)
    {
        // A Begin with the same name must come first, or there is no record. With a start of 1000,
        // a now of 4000 and a frequency of 3,000,000, the stored time is 3000 × 1000 / 3,000,000 =
        // 1 ms.
        CProfiler.CProfileInfo* info = CProfiler_Find(self, cName);
        long now;
        QueryPerformanceCounter((_LARGE_INTEGER*)&now);
        long frequency = *(long*)(*(byte**)self + 32);
        *(float*)info = (float)((now - *(long*)((byte*)info + 8)) * 1000.0 / frequency);
    }

    public static unsafe float CProfiler_GetTime(CProfiler* self, sbyte* cName)
    {
        // A name that has never been timed gives 0.
        CProfiler.CProfileInfo* info = CProfiler_Find(self, cName);
        return info == null ? 0f : *(float*)info;
    }

    /// <summary>Measures the frame just ended and the time since the last reset, in seconds.</summary>
    public static unsafe void CPerformanceCounter_Update(CPerformanceCounter* self)
    {
        // The frequency is at 32. The frame time at 4 is measured from the previous update's count
        // at 24, and the total at 0 from the count at 16. At 1,000,000 ticks per second, counts of
        // 2,000,000 and 2,016,000 give a frame time of 0.016 s. The count at 24 then becomes now,
        // and the frame counter at 8 is incremented.
        byte* counter = (byte*)self;
        long now;
        QueryPerformanceCounter((_LARGE_INTEGER*)&now);
        double frequency = *(long*)(counter + 32);
        *(float*)(counter + 4) = (float)((now - *(long*)(counter + 24)) / frequency);
        *(float*)counter = (float)((now - *(long*)(counter + 16)) / frequency);
        *(long*)(counter + 24) = now;
        *(long*)(counter + 8) += 1L;
    }

    /// <summary>The camera looks along +x at yaw 0; the up vector is +z, as in the maps.</summary>
    [SpecialName]
    public static unsafe CFreeLookCamera* CFreeLookCamera_Construct(CFreeLookCamera* self, CVector3* Position, CVector2* Angles)
    {
        // The camera is 14 floats: the position at index 1, the up vector at 7 and the angles at
        // 12, with the yaw first. It is zeroed first, then the target is derived from the position
        // and angles.
        float* camera = (float*)self;
        memset(self, 0, 56u);
        CVector3_Construct((CVector3*)(camera + 1), Position);
        CVector3_Construct((CVector3*)(camera + 7), 0f, 0f, 1f);
        CVector2_Construct((CVector2*)(camera + 12), Angles);
        CFreeLookCamera_UpdateTarget(self);
        return self;
    }

    /// <summary>Walks along the yaw and strafes across it (positive to the right), level.</summary>
    public static unsafe void CFreeLookCamera_Move(CFreeLookCamera* self, float fWalk, float fStrafe)
    {
        // The yaw is in radians. At yaw 0, walking adds to x and a positive strafe subtracts from
        // y. At π/2, walking adds to y and strafing adds to x. z never changes.
        float* camera = (float*)self;
        float yaw = camera[12];
        camera[1] += cosf(yaw) * fWalk + sinf(yaw) * fStrafe;
        camera[2] += sinf(yaw) * fWalk - cosf(yaw) * fStrafe;
        CFreeLookCamera_UpdateTarget(self);
    }

    /// <summary>
    /// The six planes come from the product of the GL projection and model-view matrices (left,
    /// right, bottom, top, near, far), normalised so that a plane's value is a distance.
    /// </summary>
    public static unsafe void CFrustum_Update(CFrustum* self)
    {
        // GL returns column-major matrices, so clip[column*4+row] is the product projection ×
        // modelview.
        float* projection = stackalloc float[16];
        float* modelview = stackalloc float[16];
        float* clip = stackalloc float[16];
        glGetFloatv(GL_PROJECTION_MATRIX, projection);
        glGetFloatv(GL_MODELVIEW_MATRIX, modelview);
        for (int column = 0; column < 4; column++)
        {
            for (int row = 0; row < 4; row++)
            {
                clip[column * 4 + row] = modelview[column * 4] * projection[row] + modelview[column * 4 + 1] * projection[4 + row]
                    + modelview[column * 4 + 2] * projection[8 + row] + modelview[column * 4 + 3] * projection[12 + row];
            }
        }
        // Each plane is the clip matrix's fourth row plus or minus one of its rows. Planes 0 and 1
        // use row 0, 2 and 3 row 1, and 4 and 5 row 2, with even indices adding. Dividing by the
        // normal's length makes a point's plane value a signed distance that is positive on the
        // inner side.
        for (int i = 0; i < 6; i++)
        {
            float* plane = (float*)self + i * 4;
            int row = i >> 1;
            float sign = (i & 1) == 0 ? 1f : -1f;
            for (int j = 0; j < 4; j++)
            {
                plane[j] = clip[j * 4 + 3] + sign * clip[j * 4 + row];
            }
            float length = sqrtf(plane[0] * plane[0] + plane[1] * plane[1] + plane[2] * plane[2]);
            for (int j = 0; j < 4; j++)
            {
                plane[j] /= length;
            }
        }
    }

    /// <summary>
    /// Starts a selection pass over a iWidth by iHeight pixel window around (X, Y), Y counted from
    /// the top as the window gives it.
    /// </summary>
    public static unsafe void CMousePicker_Begin(CMousePicker* self, int X, int Y, int iWidth, int iHeight)
    {
        int* viewport = stackalloc int[4];
        // The viewport is read before the pick matrix needs it. The select buffer's size is at
        // offset 0 and its pointer at 8.
        glGetIntegerv(GL_VIEWPORT, viewport);
        glSelectBuffer(*(int*)self, *(uint**)((byte*)self + 8));
        glRenderMode(GL_SELECT);
        glInitNames();
        glMatrixMode(GL_PROJECTION);
        // The pushed projection has to be popped once the selection pass ends.
        glPushMatrix();
        glLoadIdentity();
        // GL counts y from the bottom, so with a viewport height of 600 a Y of 100 becomes 500.
        gluPickMatrix(X, viewport[3] - Y, iWidth, iHeight, viewport);
        // The model-view matrix is left current so the scene can then be drawn as usual.
        glMatrixMode(GL_MODELVIEW);
    }

    /// <summary>
    /// Each hit record is a name count, the minimum and maximum depth, then the names; the name of
    /// the nearest hit becomes the selection.
    /// </summary>
    public static unsafe void CMousePicker_ProcessHits(CMousePicker* self)
    {
        // The hit count is at offset 16 and the selection is written to 20. With no hits, the
        // previous selection stays.
        uint* record = *(uint**)((byte*)self + 8);
        uint nearest = uint.MaxValue;
        for (int i = 0; i < *(int*)((byte*)self + 16); i++)
        {
            // Records with no names are skipped, a tie in minimum depth goes to the later record,
            // and the last name in a record is chosen. For {2, 500, 900, 7, 42}, the depth is 500,
            // the name 42, and the next record starts 5 uints on.
            if (record[0] != 0u && record[1] <= nearest)
            {
                nearest = record[1];
                *(uint*)((byte*)self + 20) = record[3 + record[0] - 1];
            }
            record += 3 + record[0];
        }
    }
}
