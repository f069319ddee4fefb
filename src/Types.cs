using System.Runtime.InteropServices;

// The native structures below are opaque to managed code: Module reads and writes them through raw
// byte offsets, so each type only fixes its size. The sizes and offsets are those of the 64-bit
// build, where every pointer is 8 bytes and sits at an 8-aligned offset.
namespace BSPViewer.Types
{
    /// <summary>4 bytes: R, G, B, A at 0 to 3.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] public struct CColor { }
    /// <summary>8 bytes: x at 0, y at 4.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] public struct CVector2 { }
    /// <summary>12 bytes: x at 0, y at 4, z at 8.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)] public struct CVector3 { }
    /// <summary>24 bytes: minimum corner at 0, maximum corner at 12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct CBoundingBox { }
    /// <summary>16 bytes: centre at 0, radius at 12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct CBoundingSphere { }
    /// <summary>96 bytes: eight corners of three ints each.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 96)] public struct BoundingBoxCorners { }
    /// <summary>16 bytes: flag byte at 0, three ints at 4, 8 and 12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct CTexture { }
}

namespace BSPViewer.Utils
{
    /// <summary>
    /// 96 bytes: log pointer at 0, MOD string pointer at 8, user path pointer at 16, the search
    /// path vector (of string pointers) at 24, the package vector at 56, file mapping byte at 88,
    /// volatile access byte at 89.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 96)] public struct CResourceLocator { }
    /// <summary>32 bytes: a vector of string pointers (begin at 8, end at 16, capacity at 24).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct CStringList { }
    /// <summary>32 bytes: mutex handle at 0, list of CLogObject pointers at 8 (its size at 24).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct CLog { }
    /// <summary>16 bytes: string pointer at 0, colour at 8.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct CLogObject { }
    /// <summary>
    /// 40 bytes: performance counter pointer at 0, vector of 144-byte CProfileInfo records at 8
    /// (begin at 16, end at 24, capacity at 32).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    public struct CProfiler
    {
        /// <summary>144 bytes: time float at 0, start counter long at 8, name at 16 (128 chars).</summary>
        [StructLayout(LayoutKind.Sequential, Size = 144)] public struct CProfileInfo { }
    }
    /// <summary>
    /// 40 bytes: total time float at 0, frame time float at 4, frame count long at 8, start
    /// counter at 16, last-frame counter at 24, frequency at 32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct CPerformanceCounter { }
}

namespace BSPViewer.Engine
{
    /// <summary>20 bytes: colour bits, depth bits, field of view at 4, near at 8, far at 12, int at 16.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 20)] public struct CConfig { }
    /// <summary>
    /// 56 bytes: window handle at 0, device context at 8, initialised byte at 16, active byte at
    /// 24, view width and height floats at 32 and 36, GL context at 40, config pointer at 48.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)] public struct CEngine { }
    /// <summary>
    /// 232 bytes: the CEngine part at 0; render scene info, freeze scene and render sky bytes at
    /// 108 to 110; then pointers: camera 112, frustum 120, texture manager 128, mouse picker 136,
    /// log 144, resource locator 152, profiler 160, performance counter 168, special entity list
    /// 176, text 184, sky 192, BSP 200, point file 208, config 216; gamma of the loaded lightmaps
    /// at 224.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 232)] public struct CBSPEngine { }
    /// <summary>96 bytes: six planes of four floats (a, b, c, d).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 96)] public struct CFrustum { }
    /// <summary>24 bytes: buffer size at 0, select buffer pointer at 8, hit count at 16, selection at 20.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct CMousePicker { }
    /// <summary>16 bytes: created byte at 0, list base at 4, width at 8, height at 12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct CText { }
    /// <summary>
    /// 56 bytes: loaded byte at 0, six texture names at 4 to 28, log pointer at 32, resource
    /// locator pointer at 40, texture manager pointer at 48.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)] public struct CSky { }
    /// <summary>24 bytes: loaded byte at 0, point count at 4, points pointer at 8, log pointer at 16.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct CPTS { }
    /// <summary>32 bytes: a vector of 72-byte TextureInfo records (begin at 8, end at 16, capacity at 24).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct CTextureManager
    {
        /// <summary>72 bytes: GL name at 0, width at 4, height at 6, name at 8 (64 chars).</summary>
        [StructLayout(LayoutKind.Sequential, Size = 72)] public struct TextureInfo { }
    }
    /// <summary>312 bytes; the offsets are given in Module.BSP.cs, beside CBSP_Construct.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 312)]
    public struct CBSP
    {
        /// <summary>32 bytes: key pointer at 0, value pointer at 8, previous at 16, next at 24.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 32)] public struct CBSPEntityPair { }
        /// <summary>
        /// 56 bytes: index at 0, origin at 4, angles at 16, brush model byte at 28, model index
        /// at 32, colour at 36, first pair pointer at 40, render mode at 48, render amount at 52.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 56)] public struct CBSPEntity { }
        /// <summary>48 bytes; the offsets are given beside CBSP_Construct.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 48)] public struct CBSPFace { }
        /// <summary>16 bytes: face count at 0, face index array pointer at 8.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)] public struct CBSPVISLeaf { }
    }
}

namespace BSPViewer.Engine.Cameras
{
    /// <summary>40 bytes: float 0 unused, position at 4, target at 16, up at 28.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct CCamera { }
    /// <summary>56 bytes: the CCamera part, two unused floats at 40 and 44, yaw and pitch at 48 and 52.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)] public struct CFreeLookCamera { }
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct _Scalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct allocator_base { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct char_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct cstring_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct entity_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct entity_node_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct entity_nodeptr_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct log_object_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct log_object_node_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct log_object_nodeptr_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct package_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct profile_info_allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] public struct texture_info_allocator { }
    /// <summary>32 bytes: characters (or their pointer) at 8, size at 24, capacity at 28.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _String_base { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct string_val { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct basic_string { }
    /// <summary>56 bytes: the exception part (24 bytes), then its message string at 24.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)] public struct logic_error { }
    /// <summary>A list is 24 bytes: sentinel node pointer at 8, size at 16.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct entity_list_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct entity_list_val { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct entity_list_nod
    {
        /// <summary>24 bytes: next at 0, previous at 8, value at 16.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)] public struct _Node { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct entity_list
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct const_iterator { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct log_object_list_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct log_object_list_val { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct log_object_list_nod
    {
        /// <summary>24 bytes: next at 0, previous at 8, value at 16.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)] public struct _Node { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct log_object_list
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct const_iterator { }
    }
    /// <summary>A vector is 32 bytes: begin at 8, end at 16, capacity at 24.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct string_vector
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct const_iterator { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct string_vector_val { }
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct package_vector
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct const_iterator { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct package_vector_val { }
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct texture_info_vector
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct const_iterator { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct texture_info_vector_val { }
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct profile_info_vector
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] public struct const_iterator { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct profile_info_vector_val { }
}

// HLLib's classes (the layouts of stubs/HLLib). A package is 256 bytes: contents pointer at 0,
// type at 8, last error at 16 (a CError holding its message); the resource locator keeps its own
// 264-byte copy with the path it was opened from at 256. A directory item has its name pointer at
// 0, a folder byte at 8, a file's size at 12 and its data pointer at 16.
[StructLayout(LayoutKind.Sequential, Size = 256)] public struct CPackage { }
[StructLayout(LayoutKind.Sequential, Size = 256)] public struct CMappedPackage { }
[StructLayout(LayoutKind.Sequential, Size = 256)] public struct CWADFile { }
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct CDirectoryItem { }
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct CDirectoryFolder { }
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct CDirectoryFile { }
[StructLayout(LayoutKind.Sequential, Size = 240)] public struct CError { }
/// <summary>8 bytes: the package the utility searches.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct CPackageUtility { }
// lib3ds's structures, allocated by lib3ds itself.
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _Lib3dsFile { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _Lib3dsMesh { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _Lib3dsMaterial { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _Lib3dsLight { }
// The C runtime's types.
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _iobuf { }
/// <summary>24 bytes: virtual table at 0, message pointer at 8, owns-message flag at 16.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] public struct exception { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _s__ThrowInfo { }
// The Win32 types: handles are opaque, the others have their Windows sizes.
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct HINSTANCE__ { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct HDC__ { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct HGLRC__ { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct HFONT__ { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _LARGE_INTEGER { }
/// <summary>16 bytes: left, top, right, bottom.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct tagRECT { }
/// <summary>8 bytes: x, y.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct tagPOINT { }
/// <summary>40 bytes: size at 0, version at 2, flags at 4, pixel type at 8, colour bits at 9, depth bits at 23.</summary>
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct tagPIXELFORMATDESCRIPTOR { }
[StructLayout(LayoutKind.Sequential, Size = 24)] public struct _SECURITY_ATTRIBUTES { }
/// <summary>320 bytes: attributes at 0, ..., file name at 44 (260 chars).</summary>
[StructLayout(LayoutKind.Sequential, Size = 320)] public struct _WIN32_FIND_DATAA { }
