/*
 * Declares the native functions the engine calls through platform invoke, grouped by library: the
 * C runtime for strings, memory, math, files and random numbers; HLLib for packages and WAD
 * images; DevIL for image loading; lib3ds for building and saving 3DS files; OpenGL, GLU and WGL
 * for drawing and contexts; and user32, gdi32 and kernel32 for windows, fonts, timing and
 * synchronisation. The GL_* constants supply the enum values the rendering helpers pass. WinMain
 * is the entry point: it prepares Windows Forms, refuses to start unless the HLLib and DevIL
 * version checks pass, then runs the viewer form until it closes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;

using BSPViewer.Engine;
using BSPViewer.Types;
using BSPViewer.Utils;

internal partial class Module
{
    /// <summary>
    /// Primitive modes for glBegin and glDrawArrays: separate line pairs, a closed loop, an open
    /// strip and quads.
    /// </summary>
    private const uint GL_LINES = 0x0001;
    private const uint GL_LINE_LOOP = 0x0002;
    private const uint GL_LINE_STRIP = 0x0003;
    private const uint GL_QUADS = 0x0007;
    /// <summary>
    /// Depth comparison that also passes equal depths; CPTS_Render sets it before drawing.
    /// </summary>
    private const uint GL_LEQUAL = 0x0203;
    /// <summary>
    /// Capabilities toggled with glEnable and glDisable.
    /// </summary>
    private const uint GL_CULL_FACE = 0x0B44;
    private const uint GL_DEPTH_TEST = 0x0B71;
    private const uint GL_TEXTURE_2D = 0x0DE1;
    /// <summary>
    /// Data types: unsigned bytes for colors and glCallLists character codes, floats for vertex
    /// positions.
    /// </summary>
    private const uint GL_UNSIGNED_BYTE = 0x1401;
    private const uint GL_FLOAT = 0x1406;
    /// <summary>
    /// Targets for glMatrixMode.
    /// </summary>
    private const uint GL_MODELVIEW = 0x1700;
    private const uint GL_PROJECTION = 0x1701;
    /// <summary>
    /// Passed to glRenderMode to leave selection mode and receive the hit count.
    /// </summary>
    private const uint GL_RENDER = 0x1C00;
    /// <summary>
    /// Name for glGetString that returns the extension list.
    /// </summary>
    private const uint GL_EXTENSIONS = 0x1F03;
    /// <summary>
    /// The color and depth buffer bits combined into one glClear mask.
    /// </summary>
    private const uint GL_COLOR_AND_DEPTH_BUFFER_BIT = 0x4100;
    /// <summary>
    /// Client-side arrays enabled around glDrawArrays.
    /// </summary>
    private const uint GL_VERTEX_ARRAY = 0x8074;
    private const uint GL_COLOR_ARRAY = 0x8076;
    /// <summary>
    /// Attribute group for glPushAttrib that saves the display-list base.
    /// </summary>
    private const uint GL_LIST_BIT = 0x00020000;
    /// <summary>
    /// DevIL query name passed to ilGetInteger in WinMain to read the library version.
    /// </summary>
    private const uint IL_VERSION_NUM = 0x0DE2;

    /// <summary>
    /// Every import keeps its signature as declared (PreserveSig) and skips the runtime security
    /// stack walk on each call. strlen counts the bytes before the terminator.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* cString);

    /// <summary>
    /// Copies count bytes and handles overlapping ranges, which the string and package copy helpers
    /// rely on.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* destination, void* source, uint count);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* NewArray(uint size);

    /// <summary>
    /// Frees the buffers owned by log objects, entity pairs and VIS leaves.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteArray(void* pointer);

    /// <summary>
    /// Case-insensitive comparison where 0 means equal; CBSPEntity_GetValue uses it for key lookup.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int stricmp(sbyte* first, sbyte* second);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* pointer);

    /// <summary>
    /// Copies at most count bytes, pads with zeros when the source is shorter and adds no
    /// terminator when the source is count bytes or longer.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strncpy(sbyte* destination, sbyte* source, uint count);

    /// <summary>
    /// Pairs with CDirectoryFolder_GetItemCount to walk a folder by index.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CDirectoryItem* CDirectoryFolder_GetItem(CDirectoryFolder* self, uint index);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint CDirectoryFolder_GetItemCount(CDirectoryFolder* self);

    /// <summary>
    /// Name of a directory item as a C string.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CDirectoryItem_GetName(CDirectoryItem* self);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CPackageUtility_Destruct(CPackageUtility* self);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CError_GetMessage(CError* self);

    /// <summary>
    /// The utility built here is what CPackageUtility_GetItem searches by path.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CPackageUtility* CPackageUtility_Construct(CPackageUtility* self, CPackage* package);

    /// <summary>
    /// Root folder of a package, the starting point for walking its items.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CDirectoryFolder* CPackage_GetRoot(CPackage* self);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CPackage_GetPackageName(CPackage* self);

    /// <summary>
    /// Last occurrence of the character, or null when it is absent.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strrchr(sbyte* cString, int character);

    /// <summary>
    /// Raises the string library's length error.
    /// </summary>
    [DllImport("msvcp60.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void String_ThrowLengthError(std._String_base* self);

    /// <summary>
    /// C++ exception runtime helpers from the C runtime.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int rethrow);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* handler);

    /// <summary>
    /// Raises the string library's range error.
    /// </summary>
    [DllImport("msvcp60.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void String_ThrowRangeError(std._String_base* self);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void Exception_Destruct(exception* self);

    /// <summary>
    /// The EntryPoint lets the copy constructor share the C# name Exception_Construct with the
    /// default constructor below.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "Exception_ConstructCopy")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe exception* Exception_Construct(exception* self, exception* other);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe exception* Exception_Construct(exception* self);

    /// <summary>
    /// Reads an integer setting from DevIL; WinMain queries IL_VERSION_NUM with it.
    /// </summary>
    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ilGetInteger(uint mode);

    /// <summary>
    /// WinMain compares this value for exact equality before starting.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetHLLibVersion();

    /// <summary>
    /// Double forms of ceil and floor; the float ceil and floor wrappers reach these through an
    /// explicit double cast.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double ceil(double value);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double floor(double value);

    /// <summary>
    /// Splits value into parts with the sign kept on both: -2.5 returns -0.5 and stores -2.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe double modf(double value, double* integerPart);

    /// <summary>
    /// Pseudo-random int from 0 to 32767 in this runtime; CBSPFace_Construct takes it modulo 255
    /// for face colors.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int rand();

    /// <summary>
    /// Returns the number of whole items read, which is less than count at end of file or on error.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fread(void* buffer, uint size, uint count, _iobuf* stream);

    /// <summary>
    /// An origin of 0, 1 or 2 measures from the start, the current position or the end; 0 is
    /// returned on success.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fseek(_iobuf* stream, int offset, int origin);

    /// <summary>
    /// Blocks from malloc go back through free, not delete.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint size);

    /// <summary>
    /// Draws count vertices from the enabled client arrays, starting at index first.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDrawArrays(uint mode, int first, int count);

    /// <summary>
    /// Sets the current color with full alpha.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glColor3ub(byte red, byte green, byte blue);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDisable(uint cap);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDepthFunc(uint func);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnable(uint cap);

    /// <summary>
    /// Closes the primitive opened by glBegin; the two must pair.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnd();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glVertex3f(float x, float y, float z);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBegin(uint mode);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDisableClientState(uint array);

    /// <summary>
    /// Name stack operations for selection-mode picking; the names pushed during the pick pass
    /// identify the hits.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopName();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushName(uint name);

    /// <summary>
    /// size components of type per vertex, stride bytes apart; CPTS_Render uses 3 floats with a
    /// 16-byte stride.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glVertexPointer(int size, uint type, int stride, void* pointer);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnableClientState(uint array);

    /// <summary>
    /// Closes the stream and returns 0 on success.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* stream);

    /// <summary>
    /// Returns the number of whole items written.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fwrite(void* buffer, uint size, uint count, _iobuf* stream);

    /// <summary>
    /// Returns null when the file cannot be opened; the mode string selects reading, writing or
    /// appending and text or binary.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* fileName, sbyte* mode);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* pointer);

    /// <summary>
    /// HLLib WAD file object, whose images are read with the size and data calls below.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CWADFile_Destruct(CWADFile* self);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CMappedPackage_Close(CMappedPackage* self);

    /// <summary>
    /// Reads one mipmap level of an image into the palette and pixel buffers and reports its size.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CWADFile_GetImageData(CWADFile* self, CDirectoryFile* file, uint mipmap, uint* width, uint* height, byte* palette, byte* pixels);

    /// <summary>
    /// Reports the width and height of one mipmap level without reading pixels.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CWADFile_GetImageSize(CWADFile* self, CDirectoryFile* file, uint mipmap, uint* width, uint* height);

    /// <summary>
    /// Nonzero when the package has been opened.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CMappedPackage_IsOpened(CMappedPackage* self);

    /// <summary>
    /// The EntryPoint lets the memory form share the name CMappedPackage_Open with the file-name
    /// form below; it opens from a buffer of size bytes under the given name.
    /// </summary>
    [DllImport("HLLib.dll", EntryPoint = "CMappedPackage_OpenMemory")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CMappedPackage_Open(CMappedPackage* self, void* data, uint size, sbyte* name);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CMappedPackage_Open(CMappedPackage* self, sbyte* fileName);

    /// <summary>
    /// Appends source to destination, which must have room for both strings and the terminator.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strcat(sbyte* destination, sbyte* source);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CWADFile* CWADFile_Construct(CWADFile* self);

    /// <summary>
    /// Splits a string in place by writing terminators into it, and keeps its position between
    /// calls; a null first argument continues the previous string.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strtok(sbyte* cString, sbyte* delimiters);

    /// <summary>
    /// Sets the color from four bytes in R, G, B, A order, the CColor layout.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glColor4ubv(byte* color);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBlendFunc(uint sourceFactor, uint destinationFactor);

    /// <summary>
    /// Binds a texture id to the target; CSky_Render binds one per face.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBindTexture(uint target, uint texture);

    /// <summary>
    /// CSky_Render uses it to set white with alpha 0.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glColor4ub(byte red, byte green, byte blue, byte alpha);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glTexCoordPointer(int size, uint type, int stride, void* pointer);

    /// <summary>
    /// GL boolean as a byte: 0 stops depth writes and 1 allows them; CSky_Render toggles it.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDepthMask(byte flag);

    /// <summary>
    /// lib3ds entry points for building a 3DS file from meshes, materials and lights and saving it.
    /// </summary>
    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_free(_Lib3dsFile* file);

    /// <summary>
    /// Writes the file to fileName and returns nonzero on success.
    /// </summary>
    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_file_save(_Lib3dsFile* file, sbyte* fileName);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_insert_mesh(_Lib3dsFile* file, _Lib3dsMesh* mesh);

    /// <summary>
    /// Allocate a mesh's face, texel and point arrays for the given counts; each returns nonzero on
    /// success.
    /// </summary>
    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_mesh_new_face_list(_Lib3dsMesh* mesh, uint faces);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_mesh_new_texel_list(_Lib3dsMesh* mesh, uint texels);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_mesh_free(_Lib3dsMesh* mesh);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_mesh_new_point_list(_Lib3dsMesh* mesh, uint points);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsMesh* lib3ds_mesh_new(sbyte* name);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_insert_material(_Lib3dsFile* file, _Lib3dsMaterial* material);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsMaterial* lib3ds_material_new();

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_insert_light(_Lib3dsFile* file, _Lib3dsLight* light);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsLight* lib3ds_light_new(sbyte* name);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsFile* lib3ds_file_new();

    /// <summary>
    /// Milliseconds since the system started; the 32-bit value wraps after about 49.7 days.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTickCount();

    /// <summary>
    /// Seeds rand; the same seed repeats the same sequence.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void srand(uint seed);

    /// <summary>
    /// Reads the high-resolution tick count; differences divided by the QueryPerformanceFrequency
    /// value give seconds.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QueryPerformanceCounter(_LARGE_INTEGER* count);

    /// <summary>
    /// Deletes a GL context made by wglCreateContext.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglDeleteContext(HGLRC__* context);

    /// <summary>
    /// Releases a device context obtained with GetDC for the same window.
    /// </summary>
    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReleaseDC(HWND__* window, HDC__* deviceContext);

    /// <summary>
    /// Binds a GL context to a device context for the calling thread; null, null releases the
    /// current one.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglMakeCurrent(HDC__* deviceContext, HGLRC__* context);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glLoadIdentity();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glClear(uint mask);

    /// <summary>
    /// Presents the back buffer of a double-buffered device context.
    /// </summary>
    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SwapBuffers(HDC__* deviceContext);

    /// <summary>
    /// Pushes pending commands to the driver without waiting for them to finish.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glFlush();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glMatrixMode(uint mode);

    /// <summary>
    /// Field of view in degrees along Y; it multiplies the current matrix, so callers load identity
    /// first.
    /// </summary>
    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluPerspective(double fieldOfView, double aspect, double zNear, double zFar);

    /// <summary>
    /// Orthographic projection with near and far at -1 and 1; CEngine_Begin2D passes a bottom
    /// larger than top so Y grows downward.
    /// </summary>
    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluOrtho2D(double left, double right, double bottom, double top);

    /// <summary>
    /// Each push on a matrix stack must be matched by a pop on the same stack.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushMatrix();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopMatrix();

    /// <summary>
    /// Returns a string owned by GL, or null when no context is current or on error.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte* glGetString(uint name);

    /// <summary>
    /// Compares at most count bytes; 0 means equal.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strncmp(sbyte* first, sbyte* second, uint count);

    /// <summary>
    /// Length of the leading run that contains none of the given characters.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strcspn(sbyte* cString, sbyte* characters);

    /// <summary>
    /// Maps normalised device coordinates to the given window rectangle.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glViewport(int x, int y, int width, int height);

    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetClientRect(HWND__* window, tagRECT* rect);

    /// <summary>
    /// The device context needs a pixel format, chosen with ChoosePixelFormat and set with
    /// SetPixelFormat, before a context can be created on it.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HGLRC__* wglCreateContext(HDC__* deviceContext);

    /// <summary>
    /// A window's pixel format can be set only once.
    /// </summary>
    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetPixelFormat(HDC__* deviceContext, int format, tagPIXELFORMATDESCRIPTOR* descriptor);

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ChoosePixelFormat(HDC__* deviceContext, tagPIXELFORMATDESCRIPTOR* descriptor);

    /// <summary>
    /// Device context of a window's client area, to be returned with ReleaseDC.
    /// </summary>
    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HDC__* GetDC(HWND__* window);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGetFloatv(uint pname, float* values);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glInitNames();

    /// <summary>
    /// Restricts drawing to a width by height region around x, y; viewport points to four ints as
    /// glGetIntegerv returns them for the viewport.
    /// </summary>
    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void gluPickMatrix(double x, double y, double width, double height, int* viewport);

    /// <summary>
    /// Switching back to render mode from selection returns the hit count, negative when the buffer
    /// overflowed.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int glRenderMode(uint mode);

    /// <summary>
    /// The selection buffer must be set before entering selection mode.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glSelectBuffer(int size, uint* buffer);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGetIntegerv(uint pname, int* values);

    /// <summary>
    /// Ticks per second of the performance counter, fixed while the system runs.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QueryPerformanceFrequency(_LARGE_INTEGER* frequency);

    /// <summary>
    /// Colors from a client array, size components of type, stride bytes apart; CPTS_Render uses 4
    /// unsigned bytes at offset 12.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glColorPointer(int size, uint type, int stride, void* pointer);

    /// <summary>
    /// Returns the byte as an int, or -1 at end of file or on error, so byte 255 stays
    /// distinguishable.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int getc(_iobuf* stream);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTexCoord2f(float s, float t);

    /// <summary>
    /// Multiplies a translation into the current matrix; CSky_Render wraps it in a push and pop.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTranslatef(float x, float y, float z);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTexParameteri(uint target, uint pname, int param);

    /// <summary>
    /// DevIL: ilInit must run before other il calls, and ilShutDown releases the library.
    /// </summary>
    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ilShutDown();

    /// <summary>
    /// Frees DevIL image names made by ilGenImages.
    /// </summary>
    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ilDeleteImages(int count, uint* images);

    /// <summary>
    /// Copies a region of the bound image into data, converted to format and type; data must be
    /// large enough.
    /// </summary>
    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint ilCopyPixels(uint xOffset, uint yOffset, uint zOffset, uint width, uint height, uint depth, uint format, uint type, void* data);

    /// <summary>
    /// Loads an image of the given type from a memory lump; ilLoad loads from a file. Both return
    /// nonzero on success and act on the image bound with ilBindImage.
    /// </summary>
    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte ilLoadL(uint type, void* lump, uint size);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte ilLoad(uint type, sbyte* fileName);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ilBindImage(uint image);

    /// <summary>
    /// Creates image names to bind with ilBindImage.
    /// </summary>
    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ilGenImages(int count, uint* images);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ilInit();

    /// <summary>
    /// Frees range lists starting at list; CText uses a range of 96.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDeleteLists(uint list, int range);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopAttrib();

    /// <summary>
    /// Calls one list per element of lists, offset by the glListBase value.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glCallLists(int count, uint type, void* lists);

    /// <summary>
    /// Added to each name glCallLists receives.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glListBase(uint listBase);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushAttrib(uint mask);

    /// <summary>
    /// Sets the raster position for bitmaps; its coordinates pass through the current matrices.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glRasterPos2i(int x, int y);

    /// <summary>
    /// Deletes a GDI object such as the font from CreateFontA; it must not be selected into a
    /// device context at the time.
    /// </summary>
    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeleteObject(void* gdiObject);

    /// <summary>
    /// Builds count display lists from the glyphs of the font selected into the device context,
    /// starting at character first; returns nonzero on success.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglUseFontBitmapsA(HDC__* deviceContext, uint first, uint count, uint listBase);

    /// <summary>
    /// Returns the previously selected object so it can be restored, as CText_Create does.
    /// </summary>
    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* SelectObject(HDC__* deviceContext, void* gdiObject);

    /// <summary>
    /// Device context of the current GL context, or null when none is current.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HDC__* wglGetCurrentDC();

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HFONT__* CreateFontA(int height, int width, int escapement, int orientation, int weight, uint italic, uint underline, uint strikeOut, uint charSet, uint outputPrecision, uint clipPrecision, uint quality, uint pitchAndFamily, sbyte* faceName);

    /// <summary>
    /// Reserves range consecutive list names and returns the first, or 0 on failure.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint glGenLists(int range);

    /// <summary>
    /// Frees texture names.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glDeleteTextures(int count, uint* textures);

    /// <summary>
    /// Uploads one mipmap level from pixels.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glTexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, void* pixels);

    /// <summary>
    /// Builds and uploads a whole mipmap chain, scaling the image to power-of-two sizes when
    /// needed; returns 0 on success.
    /// </summary>
    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int gluBuild2DMipmaps(uint target, int components, int width, int height, uint format, uint type, void* data);

    /// <summary>
    /// Sets pixel storage modes, such as row alignment, for later uploads.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPixelStorei(uint pname, int param);

    /// <summary>
    /// Reserves texture names.
    /// </summary>
    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGenTextures(int count, uint* textures);

    /// <summary>
    /// Multiplies in a view matrix looking from eye to center with the given up vector;
    /// CCamera_Look passes the camera's nine floats.
    /// </summary>
    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);

    /// <summary>
    /// Cursor position in screen coordinates.
    /// </summary>
    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetCursorPos(tagPOINT* point);

    /// <summary>
    /// The high bit is set while the key is down, and the low bit toggles with each press.
    /// </summary>
    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern short GetKeyState(int virtualKey);

    /// <summary>
    /// Only the thread that owns the mutex can release it.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReleaseMutex(void* mutex);

    /// <summary>
    /// A timeout of uint.MaxValue waits without limit, as CLog_IsEmpty does.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WaitForSingleObject(void* handle, uint milliseconds);

    /// <summary>
    /// Closes a kernel handle such as a mutex.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* handle);

    /// <summary>
    /// Creates or opens a mutex; a nonzero initialOwner makes the caller its owner.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* attributes, int initialOwner, sbyte* name);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int FindClose(void* findHandle);

    /// <summary>
    /// Returns INVALID_HANDLE_VALUE, not null, on failure; a search handle is closed with
    /// FindClose.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* FindFirstFileA(sbyte* fileName, _WIN32_FIND_DATAA* findData);

    /// <summary>
    /// Looks up an item by path inside the package the utility wraps.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CDirectoryItem* CPackageUtility_GetItem(CPackageUtility* self, sbyte* path);

    /// <summary>
    /// HLLib factory for a package object from a file name.
    /// </summary>
    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CPackage* CPackage_Create(sbyte* fileName);

    /// <summary>
    /// C runtime startup routine for GUI programs.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _WinMainCRTStartup();

    /// <summary>
    /// Returns 1 when a library check fails and 0 after the viewer form has closed. The command
    /// line arrives as an ANSI string and becomes the form's argument; a null pointer becomes an
    /// empty string.
    /// </summary>
    public static unsafe int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow)
    {
        // Windows Forms needs a single-threaded apartment on the UI thread, and this must be set
        // before any form or message box is created.
        // Mono refuses the set on a running thread, so Main's [STAThread] makes it one already.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            Thread.CurrentThread.ApartmentState = ApartmentState.STA;
        // Visual styles must be enabled before any control is created to take effect.
        Application.EnableVisualStyles();
        // Processes pending window messages once before the checks.
        Application.DoEvents();
        // Requires an exact HLLib version: any other value, higher or lower, shows the error and
        // exits.
        if (GetHLLibVersion() != 10108u)
        {
            MessageBox.Show("Invalid HLLib.dll version number.", "BSPViewer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        // DevIL only needs to meet a minimum, so any higher version passes.
        if (ilGetInteger(IL_VERSION_NUM) < 161)
        {
            MessageBox.Show("Invalid DevIL.dll version number.", "BSPViewer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        // Application.Run blocks until the viewer form closes.
        Application.Run(new BSPViewer.CBSPViewer(new string(lpCmdLine)));
        return 0;
    }
}
