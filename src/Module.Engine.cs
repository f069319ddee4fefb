/*
 * Builds and drives a BSP map viewer on a Win32 OpenGL context. CEngine_* keeps the window, device
 * context, size and GL context in a raw 56-byte block. CBSPEngine_* builds the log, resource
 * locator, camera, texture manager, BSP, sky and point-file parts around that block at fixed
 * offsets and owns them. The expected order is Construct, then Initialize with a window, then
 * LoadMap and Render each frame, and Destruct last. The frame and load paths make the context
 * current around their GL work and release it afterwards. The sky and point-file loaders feed
 * CBSPEngine_Render, and CBSP_Export writes the loaded map to a .3ds file through lib3ds.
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
    /// Passed to glFrontFace in CEngine_Initialize, so that clockwise-wound polygons count as front
    /// faces.
    /// </summary>
    private const uint GL_CW = 0x0900;
    /// <summary>
    /// DevIL query names, read with ilGetInteger in CSky_Load while the loaded image is bound.
    /// </summary>
    private const uint IL_IMAGE_WIDTH = 0x0DE4;
    private const uint IL_IMAGE_HEIGHT = 0x0DE5;

    [DllImport("opengl32.dll")] public static extern void glFrontFace(uint mode);

    [SpecialName]
    public static unsafe CEngine* CEngine_Construct(CEngine* self, CConfig* Config)
    {
        // Zeroing all 56 bytes leaves the window, DC, flags and context null or false. Width and
        // height start at 1, so CEngine_SetPerspective computes an aspect of 1/1 before the first
        // resize rather than 0/0.
        memset(self, 0, 56u);
        *(float*)((byte*)self + 32) = 1f;
        *(float*)((byte*)self + 36) = 1f;
        *(CConfig**)((byte*)self + 48) = Config;
        return self;
    }

    /// <summary>
    /// Makes the window's GL context: an RGBA, double-buffered pixel format of the config's colour
    /// and depth bits, then the context. Returns false when any step fails.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CEngine_Initialize(CEngine* self, HWND__* hWnd)
    {
        byte* engine = (byte*)self;
        CConfig* config = *(CConfig**)(engine + 48);
        *(HWND__**)engine = hWnd;
        // The DC is stored at offset 8 even if later steps fail. ReleaseDC happens in
        // CBSPEngine_Destruct only on the initialised path.
        HDC__* deviceContext = GetDC(hWnd);
        *(HDC__**)(engine + 8) = deviceContext;
        tagPIXELFORMATDESCRIPTOR descriptor;
        byte* pfd = (byte*)&descriptor;
        // The descriptor is zeroed, then given size 40 and version 1 as the Win32 structure
        // requires. Bytes 9 and 23 are its colour-bit and depth-bit counts, taken from the config.
        memset(pfd, 0, 40u);
        *(ushort*)pfd = 40;
        *(ushort*)(pfd + 2) = 1;
        *(uint*)(pfd + 4) = 0x25u;
        pfd[9] = CConfig_GetColorBits(config);
        pfd[23] = CConfig_GetDepthBits(config);
        // A null DC skips ChoosePixelFormat and reaches the failure branch as format 0.
        int format = deviceContext == null ? 0 : ChoosePixelFormat(deviceContext, &descriptor);
        if (format == 0 || SetPixelFormat(deviceContext, format, &descriptor) == 0)
        {
            // On any failure path, bytes 16 and 24 keep the 0 written by CEngine_Construct.
            return false;
        }
        HGLRC__* context = wglCreateContext(deviceContext);
        if (context == null)
        {
            return false;
        }
        *(HGLRC__**)(engine + 40) = context;
        // Byte 16 is cleared again by CBSPEngine_Destruct once the context has been deleted.
        engine[16] = 1;
        engine[24] = 1;
        // Clear colour and front-face winding belong to the context, so they are set once here
        // while the new context is current, then released.
        CEngine_MakeCurrent(self);
        glClearColor(0f, 0f, 0f, 1f);
        glFrontFace(GL_CW);
        CEngine_ReleaseCurrent(self);
        return true;
    }

    public static unsafe void CEngine_Resize(CEngine* self, int iWidth, int iHeight)
    {
        // The clamp keeps the aspect ratio finite. A minimised window reporting 800x0 is stored as
        // 800x1.
        iHeight = Math.Max(iHeight, 1);
        *(float*)((byte*)self + 32) = iWidth;
        *(float*)((byte*)self + 36) = iHeight;
        // The size is stored even when no context can be made current. The viewport is only set
        // when it can.
        if (CEngine_MakeCurrent(self))
        {
            glViewport(0, 0, iWidth, iHeight);
            CEngine_ReleaseCurrent(self);
        }
    }

    /// <summary>
    /// Multiplies the projection by the config's perspective (so a pick matrix already there is
    /// kept) and resets the model-view matrix.
    /// </summary>
    public static unsafe void CEngine_SetPerspective(CEngine* self)
    {
        CConfig* config = *(CConfig**)((byte*)self + 48);
        glMatrixMode(GL_PROJECTION);
        // The aspect is the stored width over the stored height, e.g. 800x600 gives about 1.333.
        // The projection is multiplied rather than loaded, so any matrix already on that stack
        // stays in effect.
        gluPerspective(CConfig_GetFrustumFieldOfView(config), *(float*)((byte*)self + 32) / *(float*)((byte*)self + 36), CConfig_GetFrustumZNear(config), CConfig_GetFrustumZFar(config));
        glMatrixMode(GL_MODELVIEW);
        glLoadIdentity();
    }

    /// <summary>The special entities drawn when the program starts.</summary>
    private static readonly string[] DefaultSpecialEntities = { "info_player_start", "info_player_deathmatch", "light", "light_spot", "info_target" };

    /// <summary>Makes the engine and each part it holds (the offsets are in CBSPEngine's summary).</summary>
    [SpecialName]
    public static unsafe CBSPEngine* CBSPEngine_Construct(CBSPEngine* self)
    {
        byte* engine = (byte*)self;
        // Zeroes every pointer slot first, so each part below fills exactly one slot.
        memset(self, 0, 232u);
        // The one config is stored twice: CEngine keeps it at 48, and the engine again at 216,
        // which is the slot Destruct deletes.
        CConfig* config = CConfig_Construct((CConfig*)@new(20u));
        CEngine_Construct((CEngine*)self, config);
        *(CConfig**)(engine + 216) = config;
        // Built before the locator, sky, BSP and point file, since each of them is constructed
        // with this log.
        CLog* log = CLog_Construct((CLog*)@new(32u));
        *(CLog**)(engine + 144) = log;
        CResourceLocator* locator = CResourceLocator_Construct((CResourceLocator*)@new(96u), log);
        *(CResourceLocator**)(engine + 152) = locator;
        CPerformanceCounter* counter = CPerformanceCounter_Construct((CPerformanceCounter*)@new(40u));
        // The counter is reset before it is handed to the profiler and stored at 168.
        CPerformanceCounter_Reset(counter);
        *(CPerformanceCounter**)(engine + 168) = counter;
        *(CProfiler**)(engine + 160) = CProfiler_Construct((CProfiler*)@new(40u), counter);
        CStringList* special = CStringList_Construct((CStringList*)@new(32u));
        foreach (string name in DefaultSpecialEntities)
        {
            // Each name goes into a temporary ANSI buffer that is freed straight after
            // CStringList_Add returns.
            IntPtr ansi = Marshal.StringToHGlobalAnsi(name);
            CStringList_Add(special, (sbyte*)ansi);
            Marshal.FreeHGlobal(ansi);
        }
        *(CStringList**)(engine + 176) = special;
        CVector3 origin;
        CVector2 angles;
        *(CFreeLookCamera**)(engine + 112) = CFreeLookCamera_Construct((CFreeLookCamera*)@new(56u), CVector3_Construct(&origin, 0f, 0f, 0f), CVector2_Construct(&angles, 0f, 0f));
        CFrustum* frustum = (CFrustum*)@new(96u);
        // The frustum is only zeroed here. CBSPEngine_Render fills it through CFrustum_Update on
        // each unfrozen frame.
        memset(frustum, 0, 96u);
        *(CFrustum**)(engine + 120) = frustum;
        CTextureManager* textures = CTextureManager_Construct((CTextureManager*)@new(32u));
        *(CTextureManager**)(engine + 128) = textures;
        CMousePicker* picker = CMousePicker_Construct((CMousePicker*)@new(24u), 512u);
        *(CMousePicker**)(engine + 136) = picker;
        CText* text = (CText*)@new(16u);
        // The text object is only zeroed here; its font is made in CBSPEngine_Initialize, once a
        // GL context exists.
        memset(text, 0, 16u);
        *(CText**)(engine + 184) = text;
        *(CSky**)(engine + 192) = CSky_Construct((CSky*)@new(56u), log, locator, textures);
        // The BSP shares the log, locator, texture manager, frustum, special-entity list and
        // picker built above.
        CBSP* bsp = CBSP_Construct((CBSP*)@new(312u), log, locator, textures, frustum, special, picker);
        *(CBSP**)(engine + 200) = bsp;
        *(CPTS**)(engine + 208) = CPTS_Construct((CPTS*)@new(24u), log);
        CBSP_SetRenderTextures(bsp, true);
        CBSP_SetRenderLightmaps(bsp, true);
        CBSP_SetRenderEntities(bsp, true);
        CBSP_SetRenderSpecialEntities(bsp, true);
        CBSP_SetEnableTransparent(bsp, true);
        CBSP_SetSortTransparent(bsp, true);
        CBSP_SetCullBackface(bsp, true);
        CBSP_SetCullFrustum(bsp, true);
        CBSP_SetCullVIS(bsp, true);
        CBSPEngine_SetRenderSky(self, true);
        CBSPEngine_SetRenderSceneInfo(self, true);
        *(float*)(engine + 224) = CBSP_GetGammaCorrection(bsp);
        return self;
    }

    /// <summary>Makes the GL context on the window, then the overlay's font; DevIL starts here.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSPEngine_Initialize(CBSPEngine* self, HWND__* hWnd)
    {
        // DevIL is started before anything else, since CSky_Load binds and loads images through
        // it.
        ilInit();
        if (!CEngine_Initialize((CEngine*)self, hWnd))
        {
            // Written in red (255, 64, 64), the colour every error in this file uses.
            CLog_Write(*(CLog**)((byte*)self + 144), "Error creating the OpenGL context.", 255, 64, 64);
            return false;
        }
        // Font creation needs the context current, so it is bracketed by make-current and release.
        CEngine_MakeCurrent((CEngine*)self);
        IntPtr font = Marshal.StringToHGlobalAnsi("Courier New");
        CText_Create(*(CText**)((byte*)self + 184), (sbyte*)font, 8, 13);
        Marshal.FreeHGlobal(font);
        CEngine_ReleaseCurrent((CEngine*)self);
        return true;
    }

    /// <summary>Releases the GL objects and the context, then frees every part.</summary>
    public static unsafe void CBSPEngine_Destruct(CBSPEngine* self)
    {
        byte* engine = (byte*)self;
        // Read once before teardown, so the make-current and the context deletion below take the
        // same branch.
        bool initialised = CEngine_GetInitialised((CEngine*)self);
        if (initialised)
        {
            // The context is made current first, so the BSP, sky, text, picker and texture manager
            // can free their GL objects in it.
            CEngine_MakeCurrent((CEngine*)self);
        }
        CBSPEngine_Destroy(self);
        CBSP_ScalarDelete(*(CBSP**)(engine + 200), 1u);
        CSky_ScalarDelete(*(CSky**)(engine + 192), 1u);
        CPTS_ScalarDelete(*(CPTS**)(engine + 208), 1u);
        CText_ScalarDelete(*(CText**)(engine + 184), 1u);
        CMousePicker_ScalarDelete(*(CMousePicker**)(engine + 136), 1u);
        // The texture manager goes after the sky and the BSP, which were both built holding it.
        CTextureManager_ScalarDelete(*(CTextureManager**)(engine + 128), 1u);
        if (initialised)
        {
            CEngine_ReleaseCurrent((CEngine*)self);
            // The context is released before it is deleted, then the DC from CEngine_Initialize is
            // handed back.
            wglDeleteContext(*(HGLRC__**)(engine + 40));
            ReleaseDC(*(HWND__**)engine, *(HDC__**)(engine + 8));
            engine[16] = 0;
        }
        // The frustum, camera and performance counter are freed with plain delete and no
        // destructor call.
        delete(*(void**)(engine + 120));
        delete(*(void**)(engine + 112));
        CStringList_ScalarDelete(*(CStringList**)(engine + 176), 1u);
        CProfiler_ScalarDelete(*(CProfiler**)(engine + 160), 1u);
        delete(*(void**)(engine + 168));
        // The locator and log get an explicit destructor call and then a delete. The log goes last
        // of the parts because the others were built with it.
        CResourceLocator_Destruct(*(CResourceLocator**)(engine + 152));
        delete(*(void**)(engine + 152));
        CLog_Destruct(*(CLog**)(engine + 144));
        delete(*(void**)(engine + 144));
        // Deletes the config shared with CEngine at offset 48.
        delete(*(void**)(engine + 216));
    }

    /// <summary>
    /// These getters return the stored pointers without handing over ownership; CBSPEngine_Destruct
    /// frees them all.
    /// </summary>
    public static unsafe CLog* CBSPEngine_GetLog(CBSPEngine* self)
    {
        return *(CLog**)((byte*)self + 144);
    }

    public static unsafe CResourceLocator* CBSPEngine_GetResourceLocator(CBSPEngine* self)
    {
        return *(CResourceLocator**)((byte*)self + 152);
    }

    public static unsafe CStringList* CBSPEngine_GetSpecialEntities(CBSPEngine* self)
    {
        return *(CStringList**)((byte*)self + 176);
    }

    public static unsafe CSky* CBSPEngine_GetSky(CBSPEngine* self)
    {
        return *(CSky**)((byte*)self + 192);
    }

    /// <summary>
    /// Unloads the map, loads the new one and puts the camera at its start position, then loads
    /// worldspawn's sky and the point file beside the map when there is one.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSPEngine_LoadMap(CBSPEngine* self, sbyte* cFile)
    {
        byte* engine = (byte*)self;
        // Unloading first means a failed load leaves no previous map behind.
        CBSPEngine_UnloadMap(self);
        // The context stays current through the BSP, sky and point-file loads and is released on
        // both the success and failure paths.
        CEngine_MakeCurrent((CEngine*)self);
        CBSP* bsp = *(CBSP**)(engine + 200);
        bool loaded = CBSP_Load(bsp, cFile);
        *(float*)(engine + 224) = CBSP_GetGammaCorrection(bsp);
        if (loaded)
        {
            CVector3 start;
            CVector2 angles;
            // The camera object is constructed again in place at the map's start position, with
            // its angles reset to zero.
            CFreeLookCamera_Construct(*(CFreeLookCamera**)(engine + 112), CBSP_GetStartPosition(bsp, &start), CVector2_Construct(&angles, 0f, 0f));
            CBSP.CBSPEntity* worldspawn = CBSP_GetWorldspawn(bsp);
            // With no worldspawn or no skyname key, the name is empty and no sky load is tried.
            string sky = worldspawn == null ? "" : CBSP_GetKey(worldspawn, "skyname", "");
            if (sky.Length > 0)
            {
                IntPtr name = Marshal.StringToHGlobalAnsi(sky);
                CSky_Load(*(CSky**)(engine + 192), (sbyte*)name);
                Marshal.FreeHGlobal(name);
            }
            // The point file sits beside the map with its extension swapped, e.g. maps/e1m1.bsp
            // becomes maps/e1m1.pts.
            string points = System.IO.Path.ChangeExtension(new string(cFile), ".pts");
            if (System.IO.File.Exists(points))
            {
                IntPtr name = Marshal.StringToHGlobalAnsi(points);
                CPTS_Load(*(CPTS**)(engine + 208), (sbyte*)name);
                Marshal.FreeHGlobal(name);
            }
        }
        CEngine_ReleaseCurrent((CEngine*)self);
        // Only the map load decides the result; a failed sky or point-file load is logged by those
        // loaders but still returns true here.
        return loaded;
    }

    /// <summary>Remakes the map's lightmaps when the gamma changed since they were made.</summary>
    public static unsafe void CBSPEngine_UpdateGamma(CBSPEngine* self)
    {
        CBSP* bsp = *(CBSP**)((byte*)self + 200);
        // Lightmaps are remade only when the value moved and a map is loaded. E.g. stored 1.0 and
        // current 1.5 means one reload; the next frame both are 1.5 and nothing happens.
        if (*(float*)((byte*)self + 224) != CBSP_GetGammaCorrection(bsp) && CBSP_GetLoaded(bsp))
        {
            CBSP_LoadLightmaps(bsp);
        }
        *(float*)((byte*)self + 224) = CBSP_GetGammaCorrection(bsp);
    }

    /// <summary>
    /// One frame: sky, map, point file, then the scene info and the log over them. A frozen scene
    /// keeps the frustum and visible set of the moment it was frozen.
    /// </summary>
    public static unsafe void CBSPEngine_Render(CBSPEngine* self)
    {
        byte* engine = (byte*)self;
        // Without an initialised, current context the frame is skipped entirely, including the
        // counter update.
        if (!CEngine_GetInitialised((CEngine*)self) || !CEngine_MakeCurrent((CEngine*)self))
        {
            return;
        }
        CPerformanceCounter_Update(*(CPerformanceCounter**)(engine + 168));
        CProfiler* profiler = *(CProfiler**)(engine + 160);
        // The ANSI label is freed at the very end, after CProfiler_End has used it.
        sbyte* profile = (sbyte*)Marshal.StringToHGlobalAnsi("Render");
        CProfiler_Begin(profiler, profile);
        // Gamma is checked before drawing, so a changed value takes effect in this frame.
        CBSPEngine_UpdateGamma(self);
        CEngine_BeginScene((CEngine*)self);
        CEngine_SetPerspective((CEngine*)self);
        CCamera_Look(*(CCamera**)(engine + 112));
        bool frozen = CBSPEngine_GetFreezeScene(self);
        if (!frozen)
        {
            // While frozen, the frustum keeps the planes of the moment the scene was frozen, even
            // as the camera keeps moving.
            CFrustum_Update(*(CFrustum**)(engine + 120));
        }
        CVector3 position;
        CCamera_GetPosition(*(CCamera**)(engine + 112), &position);
        // The sky is drawn only when it is both enabled and fully loaded, at the camera's
        // position.
        if (CBSPEngine_GetRenderSky(self) && CSky_GetLoaded(*(CSky**)(engine + 192)))
        {
            CSky_Render(*(CSky**)(engine + 192), &position, 2048f);
        }
        // The third argument is false while frozen, which keeps the visible set of the frozen
        // moment.
        CBSP_Render(*(CBSP**)(engine + 200), &position, !frozen);
        CPTS_Render(*(CPTS**)(engine + 208));
        // Profiling stops here, so the 2D overlay of scene info and log is not counted in the
        // Render time.
        CProfiler_End(profiler, profile);
        CEngine_Begin2D((CEngine*)self);
        CText* text = *(CText**)(engine + 184);
        if (CBSPEngine_GetRenderSceneInfo(self))
        {
            CBSPEngine_RenderSceneInfo(self, text, &position);
        }
        CLog* log = *(CLog**)(engine + 144);
        // Places the log at the bottom with a 4-pixel margin. The int at log+24 times (text+12
        // plus 2) is the block's height; e.g. height 600, 5 and 13 give 600 - 5*15 - 4 = 521.
        CLog_Render(log, text, 4, (int)*(float*)(engine + 36) - (*(int*)((byte*)log + 24) * (*(int*)((byte*)text + 12) + 2)) - 4);
        CEngine_End2D((CEngine*)self);
        CEngine_EndScene((CEngine*)self);
        CEngine_ReleaseCurrent((CEngine*)self);
        Marshal.FreeHGlobal((IntPtr)profile);
    }

    private static unsafe void CBSPEngine_RenderSceneInfo(CBSPEngine* self, CText* Text, CVector3* Position)
    {
        byte* engine = (byte*)self;
        // A zero frame time shows 0 FPS instead of dividing by zero; 0.016 s shows 62.5.
        float frameTime = CPerformanceCounter_GetFrameTime(*(CPerformanceCounter**)(engine + 168));
        CVector2 angles;
        CFreeLookCamera_GetAngles(*(CFreeLookCamera**)(engine + 112), &angles);
        float* position = (float*)Position;
        float* angle = (float*)&angles;
        CBSP* bsp = *(CBSP**)(engine + 200);
        // Looked up by the same label CBSPEngine_Render profiles under, and freed as soon as the
        // lines are built.
        sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi("Render");
        // The invariant culture keeps '.' as the decimal separator whatever the system locale.
        string[] lines =
        {
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "FPS: {0:0.0}", frameTime > 0f ? 1f / frameTime : 0f),
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "Position: {0:0} {1:0} {2:0}", position[0], position[1], position[2]),
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "Angles: {0:0.00} {1:0.00}", angle[0], angle[1]),
            "Faces: " + CBSP_GetFaceCount(bsp) + "  Leaves: " + CBSP_GetLeafCount(bsp),
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "Render: {0:0.00} ms", CProfiler_GetTime(*(CProfiler**)(engine + 160), name)),
        };
        Marshal.FreeHGlobal((IntPtr)name);
        CColor color;
        CColor_Construct(&color, 255, 255, 0, 255);
        for (int i = 0; i < lines.Length; i++)
        {
            IntPtr line = Marshal.StringToHGlobalAnsi(lines[i]);
            // The lines stack from y = 4 with the same line step as the log; with 13 at text+12,
            // they sit at y = 4, 19, 34, 49 and 64.
            CText_Render(Text, (sbyte*)line, 4, 4 + i * (*(int*)((byte*)Text + 12) + 2), &color);
            Marshal.FreeHGlobal(line);
        }
    }

    /// <summary>
    /// Loads gfx/env/&lt;name&gt;{rt,lf,ft,bk,up,dn}.tga into the six textures in the order CSky_Render
    /// draws them (-y, +y, +x, -x, up, down). A missing image is logged and no sky is drawn.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CSky_Load(CSky* self, sbyte* cName)
    {
        // Unloading first clears the old texture ids and the loaded flag, so a failure never
        // leaves a mix of two skies.
        CSky_Unload(self);
        string[] sides = { "rt", "lf", "ft", "bk", "up", "dn" };
        CLog* log = *(CLog**)((byte*)self + 32);
        for (int i = 0; i < 6; i++)
        {
            // E.g. the name "desert" gives gfx/env/desertrt.tga, then ...lf.tga, and so on for all
            // six.
            string file = "gfx/env/" + new string(cName) + sides[i] + ".tga";
            IntPtr path = Marshal.StringToHGlobalAnsi(file);
            uint size;
            byte* data = CResourceLocator_ReadFile(*(CResourceLocator**)((byte*)self + 40), null, (sbyte*)path, &size);
            uint image;
            ilGenImages(1, &image);
            ilBindImage(image);
            // A side fails when the locator returns no data or DevIL cannot parse it as TGA.
            bool read = data != null && ilLoadL(IL_TGA, data, size) != 0;
            // The file buffer is freed once ilLoadL has consumed it, on both success and failure.
            free(data);
            if (read)
            {
                uint width = (uint)ilGetInteger(IL_IMAGE_WIDTH), height = (uint)ilGetInteger(IL_IMAGE_HEIGHT);
                // Four bytes a pixel for RGBA, e.g. 256x256 needs 262144 bytes. The buffer is
                // freed right after it is handed to the texture manager.
                byte* rgba = (byte*)malloc(width * height * 4u);
                ilCopyPixels(0u, 0u, 0u, width, height, 1u, IL_RGBA, IL_UNSIGNED_BYTE, rgba);
                ((uint*)((byte*)self + 4))[i] = CTextureManager_AddTexture(*(CTextureManager**)((byte*)self + 48), (sbyte*)path, (ushort)width, (ushort)height, rgba, false);
                free(rgba);
            }
            // The DevIL image is deleted on every pass, so only the texture manager keeps the
            // pixels.
            ilDeleteImages(1, &image);
            Marshal.FreeHGlobal(path);
            if (!read)
            {
                CLog_Write(log, "Error loading sky " + new string(cName) + ": " + file + " not found.", 255, 64, 64);
                // A failure on any side, even the last, clears the ids already stored and leaves
                // the sky unloaded.
                CSky_Unload(self);
                return false;
            }
        }
        *(byte*)self = 1;
        // The loaded flag at byte 0 is set only after all six sides succeed.
        CLog_Write(log, "Loaded sky " + new string(cName) + ".", 255, 255, 255);
        return true;
    }

    /// <summary>The sky's textures belong to the texture manager, which deletes them.</summary>
    public static unsafe void CSky_Unload(CSky* self)
    {
        *(byte*)self = 0;
        // Clears the six 4-byte texture ids at offsets 4 to 27.
        memset((byte*)self + 4, 0, 24u);
    }

    public static unsafe void CSky_Destruct(CSky* self)
    {
        CSky_Unload(self);
    }

    /// <summary>Reads one "x y z" point a line into 16-byte records, drawn red.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CPTS_Load(CPTS* self, sbyte* cFile)
    {
        // Frees any earlier points first, so a failed read leaves the object empty.
        CPTS_Unload(self);
        string[] lines;
        try
        {
            lines = System.IO.File.ReadAllLines(new string(cFile));
        }
        catch (System.IO.IOException)
        {
            CLog_Write(*(CLog**)((byte*)self + 16), "Error loading point file " + new string(cFile) + ".", 255, 64, 64);
            return false;
        }
        // One 16-byte record a line plus one spare, so an empty file still gets a buffer; 10 lines
        // give 176 bytes.
        byte* points = (byte*)malloc((uint)(lines.Length * 16 + 16));
        int count = 0;
        foreach (string line in lines)
        {
            float* point = (float*)(points + count * 16);
            string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Lines with fewer than three tokens do not advance count, so the next good line
            // reuses that record.
            if (parts.Length < 3)
            {
                continue;
            }
            // The record holds x, y and z as three floats, followed by a 4-byte colour at float
            // index 3.
            CBSP_ParseFloats(line, point, 3);
            CColor_Construct((CColor*)(point + 3), 255, 0, 0, 255);
            count++;
        }
        *(int*)((byte*)self + 4) = count;
        *(byte**)((byte*)self + 8) = points;
        *(byte*)self = 1;
        CLog_Write(*(CLog**)((byte*)self + 16), "Loaded point file " + new string(cFile) + " (" + count + " points).", 255, 255, 255);
        return true;
    }

    public static unsafe void CPTS_Unload(CPTS* self)
    {
        // Setting the pointer to null after freeing makes a second unload, or a load after an
        // unload, free nothing twice.
        free(*(void**)((byte*)self + 8));
        *(void**)((byte*)self + 8) = null;
        *(int*)((byte*)self + 4) = 0;
        *(byte*)self = 0;
    }

    /// <summary>
    /// Writes the loaded map to a .3ds file with lib3ds: a mesh per model (a brush model moved to
    /// its entity's origin) whose faces are fans of each face's vertices, with texture
    /// coordinates; a material per texture, named after it; a light per light entity at its
    /// origin in its _light colour. Offsets are those of lib3ds 1.3's structures in this 64-bit
    /// build: a mesh's points at 152 and 160, texels at 184 and 192, faces at 200 and 208; a
    /// 96-byte face has its material name at 8 and its points at 72; a material's name is at 16
    /// and its first texture map's name at 208; a light's colour is at 84 and its position at 96.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_Export(CBSP* self, sbyte* cFile)
    {
        byte* bsp = (byte*)self;
        // Nothing is written unless byte 1 of the BSP is nonzero.
        if (bsp[1] == 0)
        {
            return false;
        }
        _Lib3dsFile* file = lib3ds_file_new();
        byte* textures = *(byte**)(bsp + 160);
        // One flag for each texture plus one byte, so a map with no textures still gets a buffer.
        byte* used = (byte*)malloc((uint)*(int*)(bsp + 24) + 1u);
        memset(used, 0, (uint)*(int*)(bsp + 24) + 1u);
        for (int i = 0; i < *(int*)(bsp + 268); i++)
        {
            // Faces are 48 bytes each with the texture index at +8; the face count is at offset
            // 268.
            used[*(int*)(*(byte**)(bsp + 104) + i * 48 + 8)] = 1;
        }
        for (int i = 0; i < *(int*)(bsp + 24); i++)
        {
            if (used[i] != 0)
            {
                byte* material = (byte*)lib3ds_material_new();
                // Both the material name and its first texture map's name take the texture name,
                // at most 63 characters.
                strncpy((sbyte*)(material + 16), (sbyte*)(textures + i * 32 + 16), 63u);
                strncpy((sbyte*)(material + 208), (sbyte*)(textures + i * 32 + 16), 63u);
                for (int k = 0; k < 3; k++)
                {
                    *(float*)(material + 96 + k * 4) = 1f;
                }
                lib3ds_file_insert_material(file, (_Lib3dsMaterial*)material);
            }
        }
        free(used);
        // The model count is at 268 + 4. Model 0 is exported at the origin; any other model needs
        // an entity using it, or it is skipped.
        for (int model = 0; model < *(int*)(bsp + 272); model++)
        {
            float* origin = stackalloc float[3];
            origin[0] = origin[1] = origin[2] = 0f;
            if (model > 0 && !CBSP_FindModelOrigin(self, model, origin))
            {
                continue;
            }
            CBSP_ExportModel(self, file, model, origin);
        }
        int lights = 0;
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)(bsp + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            CBSP.CBSPEntity* entity = *EntityList_NodeValue(node);
            // The prefix test matches "light", "light_spot" and any other class starting with
            // "light".
            if (!CBSP_GetKey(entity, "classname", "").StartsWith("light"))
            {
                continue;
            }
            // Lights are named light0, light1 and so on in the order they are found.
            IntPtr name = Marshal.StringToHGlobalAnsi("light" + lights++);
            byte* light = (byte*)lib3ds_light_new((sbyte*)name);
            Marshal.FreeHGlobal(name);
            float* color = stackalloc float[4];
            // A missing _light key falls back to white; 255 / 255 gives a colour of 1.0.
            CBSP_ParseFloats(CBSP_GetKey(entity, "_light", "255 255 255"), color, 3);
            for (int k = 0; k < 3; k++)
            {
                *(float*)(light + 84 + k * 4) = color[k] / 255f;
                *(float*)(light + 96 + k * 4) = ((float*)((byte*)entity + 4))[k];
            }
            // The position copied just above is the three floats at entity+4, the same field
            // CBSP_FindModelOrigin reads.
            lib3ds_file_insert_light(file, (_Lib3dsLight*)light);
        }
        bool saved = lib3ds_file_save(file, cFile) != 0;
        // The lib3ds file is freed whether or not the save worked, and the result is then logged.
        lib3ds_file_free(file);
        CBSP_Log(self, (saved ? "Exported the map to " : "Error exporting the map to ") + new string(cFile) + ".", !saved);
        return saved;
    }

    /// <summary>Finds the origin of the first brush entity that uses the model.</summary>
    private static unsafe bool CBSP_FindModelOrigin(CBSP* self, int iModel, float* lpOrigin)
    {
        std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)self + 224);
        for (std.entity_list_nod._Node* node = *EntityList_NextNode(head); node != head; node = *EntityList_NextNode(node))
        {
            byte* entity = (byte*)*EntityList_NodeValue(node);
            // The first entity whose byte 28 is set and whose int at 32 equals the model wins.
            if (entity[28] != 0 && *(int*)(entity + 32) == iModel)
            {
                // Copies the entity's three origin floats at +4 into the caller's buffer.
                memmove(lpOrigin, entity + 4, 12u);
                return true;
            }
        }
        return false;
    }

    private static unsafe void CBSP_ExportModel(CBSP* self, _Lib3dsFile* File, int iModel, float* lpOrigin)
    {
        byte* bsp = (byte*)self;
        byte* model = *(byte**)(bsp + 144) + iModel * 64;
        // Model records are 64 bytes, with the first face at +56 and the face count at +60. The
        // count is clamped so the loop never runs past the map's face count.
        int first = *(int*)(model + 56), count = Math.Min(*(int*)(model + 60), *(int*)(bsp + 268) - first);
        int points = 0, triangles = 0;
        for (int i = first; i < first + count; i++)
        {
            int vertices = *(int*)(*(byte**)(bsp + 104) + i * 48 + 4);
            points += vertices;
            // A face of v vertices adds v points and v - 2 fan triangles; a quad adds 4 points and
            // 2 triangles.
            triangles += Math.Max(0, vertices - 2);
        }
        // A model with no triangles is left out of the file entirely.
        if (triangles == 0)
        {
            return;
        }
        IntPtr name = Marshal.StringToHGlobalAnsi("model" + iModel);
        byte* mesh = (byte*)lib3ds_mesh_new((sbyte*)name);
        Marshal.FreeHGlobal(name);
        // One texel for each point, so the two lists share the same index.
        lib3ds_mesh_new_point_list((_Lib3dsMesh*)mesh, (uint)points);
        lib3ds_mesh_new_texel_list((_Lib3dsMesh*)mesh, (uint)points);
        lib3ds_mesh_new_face_list((_Lib3dsMesh*)mesh, (uint)triangles);
        float* pointList = *(float**)(mesh + 160);
        float* texelList = *(float**)(mesh + 192);
        byte* faceList = *(byte**)(mesh + 208);
        int point = 0, triangle = 0;
        for (int i = first; i < first + count; i++)
        {
            byte* face = *(byte**)(bsp + 104) + i * 48;
            // Vertices are 7 floats each: position at 0 to 2, texture u and v at 3 and 4. A face's
            // first vertex index is at +0 and its vertex count at +4.
            float* vertices = *(float**)(bsp + 96) + *(int*)face * 7;
            for (int j = 0; j < *(int*)(face + 4); j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    // Adding the origin moves a brush model's vertices to where its entity sits;
                    // model 0 adds zero.
                    pointList[(point + j) * 3 + k] = vertices[j * 7 + k] + lpOrigin[k];
                }
                texelList[(point + j) * 2] = vertices[j * 7 + 3];
                // The v coordinate is written negated.
                texelList[(point + j) * 2 + 1] = -vertices[j * 7 + 4];
            }
            // Fans from the face's first point. With point = 10 and a quad, the triangles are (10,
            // 11, 12) and (10, 12, 13), stored as 16-bit indices.
            for (int j = 2; j < *(int*)(face + 4); j++, triangle++)
            {
                byte* target = faceList + triangle * 96;
                strncpy((sbyte*)(target + 8), (sbyte*)(*(byte**)(bsp + 160) + *(int*)(face + 8) * 32 + 16), 63u);
                *(ushort*)(target + 72) = (ushort)point;
                *(ushort*)(target + 74) = (ushort)(point + j - 1);
                *(ushort*)(target + 76) = (ushort)(point + j);
            }
            // Advancing by the face's vertex count keeps the next face's points after this one's.
            point += *(int*)(face + 4);
        }
        lib3ds_file_insert_mesh(File, (_Lib3dsMesh*)mesh);
    }
}
