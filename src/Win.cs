using System;
using System.Runtime.InteropServices;
using System.Text;

// Windows API: user32, gdi32, opengl32, kernel32, powrprof.
internal static class Win
{
    public const uint PFD_DRAW_TO_WINDOW = 0x4, PFD_SUPPORT_OPENGL = 0x20, PFD_DOUBLEBUFFER = 0x1;
    public const byte PFD_TYPE_RGBA = 0;

    public const uint GL_TRIANGLES = 0x0004, GL_TEXTURE_2D = 0x0DE1, GL_UNSIGNED_BYTE = 0x1401, GL_RENDERER = 0x1F01;
    public const uint GL_RGBA = 0x1908, GL_TEXTURE_MAG_FILTER = 0x2800, GL_TEXTURE_MIN_FILTER = 0x2801;
    public const int GL_NEAREST = 0x2600;
    public const uint GL_FRAGMENT_SHADER = 0x8B30, GL_VERTEX_SHADER = 0x8B31, GL_COMPILE_STATUS = 0x8B81, GL_LINK_STATUS = 0x8B82;
    public const uint GL_FRAMEBUFFER_COMPLETE = 0x8CD5, GL_COLOR_ATTACHMENT0 = 0x8CE0, GL_FRAMEBUFFER = 0x8D40;

    [DllImport("user32.dll")] public static extern IntPtr CreateWindowEx(int exStyle, string cls, string name, int style,
        int x, int y, int w, int h, IntPtr parent, IntPtr menu, IntPtr inst, IntPtr param);
    [DllImport("user32.dll")] public static extern IntPtr GetDC(IntPtr hwnd);
    [DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);
    [DllImport("user32.dll")] public static extern bool DestroyWindow(IntPtr hwnd);
    [DllImport("user32.dll")] public static extern bool DestroyIcon(IntPtr icon);

    [DllImport("gdi32.dll")] public static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2, int w, int h);
    [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr obj);
    [DllImport("gdi32.dll")] public static extern int ChoosePixelFormat(IntPtr dc, ref PFD pfd);
    [DllImport("gdi32.dll")] public static extern bool SetPixelFormat(IntPtr dc, int format, ref PFD pfd);

    [DllImport("opengl32.dll")] public static extern IntPtr wglCreateContext(IntPtr dc);
    [DllImport("opengl32.dll")] public static extern bool wglMakeCurrent(IntPtr dc, IntPtr glrc);
    [DllImport("opengl32.dll")] public static extern bool wglDeleteContext(IntPtr glrc);
    [DllImport("opengl32.dll")] public static extern IntPtr wglGetProcAddress(string name);
    [DllImport("opengl32.dll")] public static extern IntPtr glGetString(uint name);
    [DllImport("opengl32.dll")] public static extern void glGenTextures(int n, out uint tex);
    [DllImport("opengl32.dll")] public static extern void glBindTexture(uint target, uint tex);
    [DllImport("opengl32.dll")] public static extern void glTexParameteri(uint target, uint pname, int param);
    [DllImport("opengl32.dll")] public static extern void glTexImage2D(uint target, int level, int internalFormat,
        int w, int h, int border, uint format, uint type, IntPtr pixels);
    [DllImport("opengl32.dll")] public static extern void glViewport(int x, int y, int w, int h);
    [DllImport("opengl32.dll")] public static extern void glDrawArrays(uint mode, int first, int count);
    [DllImport("opengl32.dll")] public static extern void glFinish();

    // времена в единици от 100 ns; kernel включва idle
    [DllImport("kernel32.dll")] public static extern bool GetSystemTimes(out long idle, out long kernel, out long user);
    [DllImport("kernel32.dll")] public static extern uint SetThreadExecutionState(uint flags);
    [DllImport("kernel32.dll")] public static extern bool SetProcessInformation(IntPtr process, int infoClass, ref PPT info, int size);
    [DllImport("kernel32.dll")] public static extern IntPtr LocalFree(IntPtr mem);

    [DllImport("powrprof.dll")] public static extern uint PowerGetActiveScheme(IntPtr root, out IntPtr scheme);
    [DllImport("powrprof.dll")] public static extern uint PowerSetActiveScheme(IntPtr root, ref Guid scheme);
}

[StructLayout(LayoutKind.Sequential)]
internal struct PFD
{
    public ushort nSize, nVersion;
    public uint dwFlags;
    public byte iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift,
        cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits,
        cDepthBits, cStencilBits, cAuxBuffers, iLayerType, bReserved;
    public uint dwLayerMask, dwVisibleMask, dwDamageMask;
}

// PROCESS_POWER_THROTTLING_STATE
[StructLayout(LayoutKind.Sequential)]
internal struct PPT
{
    public uint Version, ControlMask, StateMask;
}

// GL функции, взети през wglGetProcAddress
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate uint D_CreateShader(uint type);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_ShaderSource(uint shader, int count, string[] src, int[] len);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_CompileShader(uint shader);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_GetShaderiv(uint shader, uint pname, out int v);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_GetShaderInfoLog(uint shader, int max, out int len, StringBuilder log);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate uint D_CreateProgram();
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_AttachShader(uint prog, uint shader);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_LinkProgram(uint prog);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_GetProgramiv(uint prog, uint pname, out int v);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_GetProgramInfoLog(uint prog, int max, out int len, StringBuilder log);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_UseProgram(uint prog);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate int D_GetUniformLocation(uint prog, string name);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_Uniform1f(int loc, float v);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_GenFramebuffers(int n, out uint fbo);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_BindFramebuffer(uint target, uint fbo);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void D_FramebufferTexture2D(uint target, uint attachment, uint texTarget, uint tex, int level);
[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate uint D_CheckFramebufferStatus(uint target);
