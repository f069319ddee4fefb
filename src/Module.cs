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
    /// The GL constants below are fixed values from the OpenGL headers, and each must match its
    /// enum exactly. The color-and-depth mask is the two clear bits OR'ed together (0x4000 |
    /// 0x0100).
    /// </summary>
    private const uint GL_LINES = 0x0001;
    private const uint GL_LINE_LOOP = 0x0002;
    private const uint GL_LINE_STRIP = 0x0003;
    private const uint GL_QUADS = 0x0007;
    private const uint GL_LEQUAL = 0x0203;
    private const uint GL_CULL_FACE = 0x0B44;
    private const uint GL_DEPTH_TEST = 0x0B71;
    private const uint GL_TEXTURE_2D = 0x0DE1;
    private const uint GL_UNSIGNED_BYTE = 0x1401;
    private const uint GL_FLOAT = 0x1406;
    private const uint GL_MODELVIEW = 0x1700;
    private const uint GL_PROJECTION = 0x1701;
    private const uint GL_RENDER = 0x1C00;
    private const uint GL_EXTENSIONS = 0x1F03;
    private const uint GL_COLOR_AND_DEPTH_BUFFER_BIT = 0x4100;
    private const uint GL_VERTEX_ARRAY = 0x8074;
    private const uint GL_COLOR_ARRAY = 0x8076;
    private const uint GL_LIST_BIT = 0x00020000;
    /// <summary>
    /// This is DevIL's enum for querying the library version, and WinMain reads it through
    /// ilGetInteger.
    /// </summary>
    private const uint IL_VERSION_NUM = 0x0DE2;

    /// <summary>
    /// The native imports below follow the C and C++ calling conventions, using raw pointers with
    /// no marshalling. Where a function allocates, callers must release the result with the
    /// matching native free or delete.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* NewArray(uint p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteArray(void* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int stricmp(sbyte* p0, sbyte* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CDirectoryItem* CDirectoryFolder_GetItem(CDirectoryFolder* p0, uint p1);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint CDirectoryFolder_GetItemCount(CDirectoryFolder* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CDirectoryItem_GetName(CDirectoryItem* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CPackageUtility_Destruct(CPackageUtility* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CError_GetMessage(CError* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CPackageUtility* CPackageUtility_Construct(CPackageUtility* p0, CPackage* p1);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CDirectoryFolder* CPackage_GetRoot(CPackage* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CPackage_GetPackageName(CPackage* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strrchr(sbyte* p0, int p1);

    [DllImport("msvcp60.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void String_ThrowLengthError(std._String_base* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("msvcp60.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void String_ThrowRangeError(std._String_base* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void Exception_Destruct(exception* p0);

    [DllImport("msvcrt.dll", EntryPoint = "Exception_ConstructCopy")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe exception* Exception_Construct(exception* p0, exception* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe exception* Exception_Construct(exception* p0);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ilGetInteger(uint p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetHLLibVersion();

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double ceil(double p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double floor(double p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe double modf(double p0, double* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int rand();

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fseek(_iobuf* p0, int p1, int p2);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDrawArrays(uint p0, int p1, int p2);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glColor3ub(byte p0, byte p1, byte p2);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDisable(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDepthFunc(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnable(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnd();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glVertex3f(float p0, float p1, float p2);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBegin(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDisableClientState(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopName();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushName(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glVertexPointer(int p0, uint p1, int p2, void* p3);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnableClientState(uint p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CWADFile_Destruct(CWADFile* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CMappedPackage_Close(CMappedPackage* p0);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CWADFile_GetImageData(CWADFile* p0, CDirectoryFile* p1, uint p2, uint* p3, uint* p4, byte* p5, byte* p6);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CWADFile_GetImageSize(CWADFile* p0, CDirectoryFile* p1, uint p2, uint* p3, uint* p4);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CMappedPackage_IsOpened(CMappedPackage* p0);

    [DllImport("HLLib.dll", EntryPoint = "CMappedPackage_OpenMemory")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CMappedPackage_Open(CMappedPackage* p0, void* p1, uint p2, sbyte* p3);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CMappedPackage_Open(CMappedPackage* p0, sbyte* p1);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strcat(sbyte* p0, sbyte* p1);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CWADFile* CWADFile_Construct(CWADFile* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strtok(sbyte* p0, sbyte* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glColor4ubv(byte* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBlendFunc(uint p0, uint p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBindTexture(uint p0, uint p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glColor4ub(byte p0, byte p1, byte p2, byte p3);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glTexCoordPointer(int p0, uint p1, int p2, void* p3);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDepthMask(byte p0);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_free(_Lib3dsFile* p0);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_file_save(_Lib3dsFile* p0, sbyte* p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_insert_mesh(_Lib3dsFile* p0, _Lib3dsMesh* p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_mesh_new_face_list(_Lib3dsMesh* p0, uint p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_mesh_new_texel_list(_Lib3dsMesh* p0, uint p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_mesh_free(_Lib3dsMesh* p0);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lib3ds_mesh_new_point_list(_Lib3dsMesh* p0, uint p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsMesh* lib3ds_mesh_new(sbyte* p0);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_insert_material(_Lib3dsFile* p0, _Lib3dsMaterial* p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsMaterial* lib3ds_material_new();

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lib3ds_file_insert_light(_Lib3dsFile* p0, _Lib3dsLight* p1);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsLight* lib3ds_light_new(sbyte* p0);

    [DllImport("lib3ds.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _Lib3dsFile* lib3ds_file_new();

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTickCount();

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void srand(uint p0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QueryPerformanceCounter(_LARGE_INTEGER* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglDeleteContext(HGLRC__* p0);

    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReleaseDC(HWND__* p0, HDC__* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglMakeCurrent(HDC__* p0, HGLRC__* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glLoadIdentity();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glClear(uint p0);

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SwapBuffers(HDC__* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glFlush();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glMatrixMode(uint p0);

    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluPerspective(double p0, double p1, double p2, double p3);

    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluOrtho2D(double p0, double p1, double p2, double p3);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushMatrix();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopMatrix();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte* glGetString(uint p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strncmp(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strcspn(sbyte* p0, sbyte* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glViewport(int p0, int p1, int p2, int p3);

    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetClientRect(HWND__* p0, tagRECT* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HGLRC__* wglCreateContext(HDC__* p0);

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetPixelFormat(HDC__* p0, int p1, tagPIXELFORMATDESCRIPTOR* p2);

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ChoosePixelFormat(HDC__* p0, tagPIXELFORMATDESCRIPTOR* p1);

    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HDC__* GetDC(HWND__* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGetFloatv(uint p0, float* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glInitNames();

    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void gluPickMatrix(double p0, double p1, double p2, double p3, int* p4);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int glRenderMode(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glSelectBuffer(int p0, uint* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGetIntegerv(uint p0, int* p1);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QueryPerformanceFrequency(_LARGE_INTEGER* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glColorPointer(int p0, uint p1, int p2, void* p3);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int getc(_iobuf* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTexCoord2f(float p0, float p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTranslatef(float p0, float p1, float p2);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTexParameteri(uint p0, uint p1, int p2);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ilShutDown();

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ilDeleteImages(int p0, uint* p1);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint ilCopyPixels(uint p0, uint p1, uint p2, uint p3, uint p4, uint p5, uint p6, uint p7, void* p8);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte ilLoadL(uint p0, void* p1, uint p2);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte ilLoad(uint p0, sbyte* p1);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ilBindImage(uint p0);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ilGenImages(int p0, uint* p1);

    [DllImport("DevIL.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ilInit();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDeleteLists(uint p0, int p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopAttrib();

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glCallLists(int p0, uint p1, void* p2);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glListBase(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushAttrib(uint p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glRasterPos2i(int p0, int p1);

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeleteObject(void* p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglUseFontBitmapsA(HDC__* p0, uint p1, uint p2, uint p3);

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* SelectObject(HDC__* p0, void* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HDC__* wglGetCurrentDC();

    [DllImport("gdi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HFONT__* CreateFontA(int p0, int p1, int p2, int p3, int p4, uint p5, uint p6, uint p7, uint p8, uint p9, uint p10, uint p11, uint p12, sbyte* p13);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint glGenLists(int p0);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glDeleteTextures(int p0, uint* p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glTexImage2D(uint p0, int p1, int p2, int p3, int p4, int p5, uint p6, uint p7, void* p8);

    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int gluBuild2DMipmaps(uint p0, int p1, int p2, int p3, uint p4, uint p5, void* p6);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPixelStorei(uint p0, int p1);

    [DllImport("opengl32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGenTextures(int p0, uint* p1);

    [DllImport("glu32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluLookAt(double p0, double p1, double p2, double p3, double p4, double p5, double p6, double p7, double p8);

    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetCursorPos(tagPOINT* p0);

    [DllImport("user32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern short GetKeyState(int p0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReleaseMutex(void* p0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WaitForSingleObject(void* p0, uint p1);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* p0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int FindClose(void* p0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* FindFirstFileA(sbyte* p0, _WIN32_FIND_DATAA* p1);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CDirectoryItem* CPackageUtility_GetItem(CPackageUtility* p0, sbyte* p1);

    [DllImport("HLLib.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CPackage* CPackage_Create(sbyte* p0);

    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _WinMainCRTStartup();

    /// <summary>
    /// Startup entry point. It checks the helper library versions before any window exists, so a
    /// mismatched DLL ends the process with exit code 1 instead of failing later inside native
    /// calls.
    /// </summary>
    public static unsafe int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow)
    {
        // Windows Forms needs a single-threaded apartment on the UI thread, and this must be set
        // before any form or message box is created.
        // Mono refuses the set on a running thread, so Main's [STAThread] makes it one already.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            Thread.CurrentThread.ApartmentState = ApartmentState.STA;
        Application.EnableVisualStyles();
        Application.DoEvents();
        // HLLib must report exactly this version number. Any other value, newer or older, is
        // rejected, because the native struct layouts used through raw offsets elsewhere are only
        // known to match this build.
        if (GetHLLibVersion() != 10108u)
        {
            MessageBox.Show("Invalid HLLib.dll version number.", "BSPViewer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        // DevIL is only checked against a minimum here, so any newer DevIL passes this test.
        if (ilGetInteger(IL_VERSION_NUM) < 161)
        {
            MessageBox.Show("Invalid DevIL.dll version number.", "BSPViewer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        // The command line is passed on as a managed string. It may be empty when no map was given
        // on the command line.
        Application.Run(new BSPViewer.CBSPViewer(new string(lpCmdLine)));
        return 0;
    }
}
