/*
 * Generates a duty-cycled GPU load on a background thread. Work creates a hidden window and an
 * OpenGL context, then compiles two shaders. It repeatedly draws one full-screen triangle into an
 * offscreen 1024x1024 texture, waits for each draw to finish, and sleeps through the rest of each
 * 50 ms window. Other threads set DutyPermille and read Status and Renderer. Start replaces any
 * earlier worker, and Stop clears the run flag. The window and context are released in finally, on
 * the thread that created them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

// Рисува фрагментни шейдъри с тежък 300-итерационен цикъл върху
// временен OpenGL контекст + невидим прозорец.
internal class GpuEngine
{
    /// <summary>
    /// gl_VertexID 0, 1 and 2 give p = (0,0), (2,0) and (0,2), which map to (-1,-1), (3,-1) and
    /// (-1,3). That is one triangle covering the whole viewport, with no vertex buffer.
    /// </summary>
    const string VS = @"#version 130
void main(){ vec2 p = vec2(float((gl_VertexID << 1) & 2), float(gl_VertexID & 2)); gl_Position = vec4(p * 2.0 - 1.0, 0.0, 1.0); }";
    /// <summary>
    /// Each fragment runs 300 dependent sin/cos steps seeded by t and the pixel position, so every
    /// pixel costs real work and the result changes with each new t.
    /// </summary>
    const string FS = @"#version 130
uniform float t; out vec4 col;
void main(){ vec2 p = gl_FragCoord.xy * 0.001; float a = t;
 for (int i = 0; i < 300; i++) { a = sin(a * 1.0001 + p.x) * cos(a + p.y) + a * 0.5; }
 col = vec4(a, a * 0.5, a * 0.25, 1.0); }";

    /// <summary>
    /// The worker reads this once per window, so a new value takes effect from the next 50 ms
    /// window.
    /// </summary>
    public volatile int DutyPermille;     // 0..1000, дял от 50-ms прозореца в натоварване
    public volatile string Status = "Стартира...";
    public volatile string Renderer = "";
    volatile bool run;
    volatile Thread th;

    /// <summary>
    /// False before the first Start and after the worker has exited for any reason.
    /// </summary>
    public bool Alive { get { return th != null && th.IsAlive; } }

    public void Start()
    {
        // A running worker is asked to stop and given up to 700 ms to release its window and
        // context before a new one starts; one that is still busy then ends once it sees it is
        // no longer th.
        if (th != null && th.IsAlive) { run = false; th.Join(700); }
        run = true;
        Status = "Стартира...";
        th = new Thread(Work);
        th.IsBackground = true;
        th.Start();
    }
    public void Stop() { run = false; }

    // wglGetProcAddress връща невалидна стойност, ако extension-ът не е наличен
    static T Get<T>(string name, string fallback) where T : class
    {
        // Zero, 1, 2, 3 and -1 are all treated as "not found". The fallback name is tried only
        // then, and for some calls it is the same name, so the retry repeats the lookup. If both
        // fail, the exception ends the worker with an error Status.
        IntPtr p = Win.wglGetProcAddress(name); long v = p.ToInt64();
        if (v == 0 || v == 1 || v == 2 || v == 3 || v == -1) { p = Win.wglGetProcAddress(fallback); v = p.ToInt64(); }
        if (v == 0 || v == 1 || v == 2 || v == 3 || v == -1) throw new Exception("Липсва " + name);
        // The cast goes through object because T is constrained only to class.
        return (T)(object)Marshal.GetDelegateForFunctionPointer(p, typeof(T));
    }

    void Work()
    {
        IntPtr hwnd = IntPtr.Zero, dc = IntPtr.Zero, glrc = IntPtr.Zero;
        try
        {
            // Style 0 keeps the window hidden. The window is needed only for a device context with
            // a pixel format, since drawing goes to the offscreen texture.
            hwnd = Win.CreateWindowEx(0, "STATIC", "gpuload", 0, 0, 0, 16, 16,
                                      IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (hwnd == IntPtr.Zero) throw new Exception("Не мога да създам прозорец");
            dc = Win.GetDC(hwnd);
            var pfd = new PFD();
            pfd.nSize = (ushort)Marshal.SizeOf(typeof(PFD));
            pfd.nVersion = 1;
            pfd.dwFlags = Win.PFD_DRAW_TO_WINDOW | Win.PFD_SUPPORT_OPENGL | Win.PFD_DOUBLEBUFFER;
            pfd.iPixelType = Win.PFD_TYPE_RGBA;
            pfd.cColorBits = 32;
            pfd.cDepthBits = 24;
            // The pixel format must be set on the DC before wglCreateContext. A window's pixel
            // format can be set only once, which is one reason each Work call creates its own
            // window.
            int pf = Win.ChoosePixelFormat(dc, ref pfd);
            if (pf == 0 || !Win.SetPixelFormat(dc, pf, ref pfd)) throw new Exception("Няма подходящ pixel format");
            glrc = Win.wglCreateContext(dc);
            if (glrc == IntPtr.Zero || !Win.wglMakeCurrent(dc, glrc)) throw new Exception("OpenGL контекстът не стартира");

            IntPtr rp = Win.glGetString(Win.GL_RENDERER);
            if (rp != IntPtr.Zero) Renderer = Marshal.PtrToStringAnsi(rp);

            // These lookups come after wglMakeCurrent because wglGetProcAddress only returns
            // entries for the current context.
            var pCreateShader = Get<D_CreateShader>("glCreateShader", "glCreateShaderARB");
            var pShaderSource = Get<D_ShaderSource>("glShaderSource", "glShaderSourceARB");
            var pCompile = Get<D_CompileShader>("glCompileShader", "glCompileShaderARB");
            var pGetShaderiv = Get<D_GetShaderiv>("glGetShaderiv", "glGetShaderiv");
            var pGetShaderLog = Get<D_GetShaderInfoLog>("glGetShaderInfoLog", "glGetShaderInfoLog");
            var pCreateProg = Get<D_CreateProgram>("glCreateProgram", "glCreateProgramObjectARB");
            var pAttach = Get<D_AttachShader>("glAttachShader", "glAttachObjectARB");
            var pLink = Get<D_LinkProgram>("glLinkProgram", "glLinkProgramARB");
            var pGetProgiv = Get<D_GetProgramiv>("glGetProgramiv", "glGetProgramiv");
            var pGetProgLog = Get<D_GetProgramInfoLog>("glGetProgramInfoLog", "glGetProgramInfoLog");
            var pUseProg = Get<D_UseProgram>("glUseProgram", "glUseProgramObjectARB");
            var pGetUni = Get<D_GetUniformLocation>("glGetUniformLocation", "glGetUniformLocationARB");
            var pUniform = Get<D_Uniform1f>("glUniform1f", "glUniform1fARB");
            var pGenFbo = Get<D_GenFramebuffers>("glGenFramebuffers", "glGenFramebuffersEXT");
            var pBindFbo = Get<D_BindFramebuffer>("glBindFramebuffer", "glBindFramebufferEXT");
            var pFboTex = Get<D_FramebufferTexture2D>("glFramebufferTexture2D", "glFramebufferTexture2DEXT");
            var pFboCheck = Get<D_CheckFramebufferStatus>("glCheckFramebufferStatus", "glCheckFramebufferStatusEXT");

            uint vs = pCreateShader(Win.GL_VERTEX_SHADER);
            pShaderSource(vs, 1, new[] { VS }, null);
            pCompile(vs);
            int ok;
            pGetShaderiv(vs, Win.GL_COMPILE_STATUS, out ok);
            // The compiler log is read into a 2048-character buffer and becomes the exception
            // message, and from there the Status text.
            if (ok == 0) { var lg = new StringBuilder(2048); int l; pGetShaderLog(vs, 2048, out l, lg); throw new Exception("VS: " + lg); }
            uint fs = pCreateShader(Win.GL_FRAGMENT_SHADER);
            pShaderSource(fs, 1, new[] { FS }, null);
            pCompile(fs);
            pGetShaderiv(fs, Win.GL_COMPILE_STATUS, out ok);
            if (ok == 0) { var lg = new StringBuilder(2048); int l; pGetShaderLog(fs, 2048, out l, lg); throw new Exception("FS: " + lg); }
            uint prog = pCreateProg();
            pAttach(prog, vs); pAttach(prog, fs); pLink(prog);
            pGetProgiv(prog, Win.GL_LINK_STATUS, out ok);
            if (ok == 0) { var lg = new StringBuilder(2048); int l; pGetProgLog(prog, 2048, out l, lg); throw new Exception("Link: " + lg); }
            pUseProg(prog);
            // If the shader compiler drops "t", this is -1, and glUniform1f ignores that location.
            int uTime = pGetUni(prog, "t");

            // FBO-рендъринг в текстура 1024x1024 RGBA
            uint tex; Win.glGenTextures(1, out tex);
            Win.glBindTexture(Win.GL_TEXTURE_2D, tex);
            Win.glTexParameteri(Win.GL_TEXTURE_2D, Win.GL_TEXTURE_MIN_FILTER, Win.GL_NEAREST);
            Win.glTexParameteri(Win.GL_TEXTURE_2D, Win.GL_TEXTURE_MAG_FILTER, Win.GL_NEAREST);
            // A null data pointer only allocates the texture storage without filling it.
            Win.glTexImage2D(Win.GL_TEXTURE_2D, 0, 0x8058, 1024, 1024, 0, Win.GL_RGBA, Win.GL_UNSIGNED_BYTE, IntPtr.Zero);
            uint fbo; pGenFbo(1, out fbo);
            pBindFbo(Win.GL_FRAMEBUFFER, fbo);
            pFboTex(Win.GL_FRAMEBUFFER, Win.GL_COLOR_ATTACHMENT0, Win.GL_TEXTURE_2D, tex, 0);
            // An incomplete framebuffer throws, so the worker never enters the loop.
            if (pFboCheck(Win.GL_FRAMEBUFFER) != Win.GL_FRAMEBUFFER_COMPLETE) throw new Exception("Framebuffer не е готов");
            Win.glViewport(0, 0, 1024, 1024);

            Status = "Работи";
            // 50 ms прозорец: busyMs рисуваме, като чакаме GPU след всеки draw
            // (glFinish), после спим остатъка на прозореца.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            float time = 0f;
            // The loop ends on Stop or when Start has put a newer thread into th.
            while (run && th == Thread.CurrentThread)
            {
                int duty = DutyPermille;
                // With duty 600, busyMs is 30 and the thread then sleeps about 20 ms. With duty 0,
                // nothing is drawn and it sleeps 50 ms. With duty 1000, busyMs is 50 and only the
                // 1 ms sleep follows.
                int busyMs = 50 * duty / 1000;
                long winStart = sw.ElapsedMilliseconds;
                if (busyMs > 0)
                {
                    // glFinish blocks until the GPU has finished the draw, so elapsed time tracks
                    // GPU work. The last draw can run past busyMs.
                    while (run && sw.ElapsedMilliseconds - winStart < busyMs)
                    {
                        time += 0.013f;
                        pUniform(uTime, time);
                        Win.glDrawArrays(Win.GL_TRIANGLES, 0, 3);
                        Win.glFinish();
                    }
                }
                long busyTime = sw.ElapsedMilliseconds - winStart;
                long restMs = 50 - busyTime;
                // Even at full duty the thread sleeps 1 ms per window.
                if (restMs > 0) Thread.Sleep((int)restMs);
                else Thread.Sleep(1);
            }
            // Only the current worker writes the stopped status, so a replaced worker cannot
            // overwrite the new worker's Status.
            if (th == Thread.CurrentThread) Status = "Спряно";
        }
        catch (Exception ex) { Status = "Грешка: " + ex.Message; Log.Write("gpu: " + ex.Message); }
        finally
        {
            try
            {
                // The context is made non-current before it is deleted. Cleanup runs in reverse
                // order of creation.
                if (glrc != IntPtr.Zero) { Win.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero); Win.wglDeleteContext(glrc); }
                if (dc != IntPtr.Zero && hwnd != IntPtr.Zero) Win.ReleaseDC(hwnd, dc);
                if (hwnd != IntPtr.Zero) Win.DestroyWindow(hwnd);
            }
            catch { }
        }
    }
}
