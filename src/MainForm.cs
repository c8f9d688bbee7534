/*
 * Builds and runs a borderless window that generates adjustable CPU and GPU load, optionally only
 * while a FiveM process is found, and shows usage charts and status. The constructor loads the
 * config, builds the Home, Boost and Settings pages, restores saved values and only then attaches
 * change handlers and clears the loading flag, so restoring values does not save. A 500 ms timer
 * drives Step, which samples system and own CPU time, reads the GPU meter, and nudges the duty
 * fractions that are passed to CpuEngine and GpuEngine as permille values. Closing stops both
 * engines, shuts down the tweaks, saves the config and hides the tray icon.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

internal class MainForm : Form
{
    /// <summary>
    /// Worker-thread load engine; its thread count comes from nudThreads and its duty from cpuDuty
    /// every tick.
    /// </summary>
    CpuEngine cpu = new CpuEngine();
    GpuEngine gpu = new GpuEngine();
    GpuMeter meter = new GpuMeter();
    /// <summary>
    /// Tweaks from Tweaks.Create; the Boost page makes one TweakRow per entry, in the same order.
    /// </summary>
    List<Tweak> tweaks;

    Banner banner;
    Side side;
    Panel pgHome = new Panel(), pgBoost = new Panel(), pgSet = new Panel();
    Seg seg;
    Tgl tCpu, tGpu;
    Sld sCpu, sGpu;
    Label lCpuVal, lGpuVal, lCpuInfo, lGpuInfo;
    Chart chGpu, chCpu;
    StatusRow stCpu, stGpu, stFive, stStab;
    Btn btnStart, btnStop;
    NumericUpDown nudThreads = new NumericUpDown();
    Tgl tTray = new Tgl(), tAuto = new Tgl();
    List<TweakRow> rows = new List<TweakRow>();

    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
    NotifyIcon tray = new NotifyIcon();
    Icon appIcon;
    Process self = Process.GetCurrentProcess();
    Stopwatch tickSw = Stopwatch.StartNew();
    TimeSpan lastProc;
    /// <summary>
    /// Load fractions fed to the engines: cpuDuty stays in 0..1 and gpuDuty in 0..0.95, and each is
    /// multiplied by 1000 when passed on.
    /// </summary>
    double cpuDuty, gpuDuty;

    /// <summary>
    /// -1 means no CPU sample yet, so the first real sample is taken as is instead of being
    /// averaged with -1.
    /// </summary>
    double sysSmooth = -1;
    double othersCpu = -1, ownCpu;
    // GPU: общо, без включването, и нашият своден дял от общото (% от цялата карта)
    double gpuSmooth = -1, gpuOthers = -1, gpuOwn;
    /// <summary>
    /// Idle, kernel and user times from the previous GetSystemTimes call; haveCpu becomes true once
    /// they hold a real sample.
    /// </summary>
    long pi, pk, pu;
    bool haveCpu;
    bool fiveRunning, gameRunning;
    /// <summary>
    /// Save does nothing while loading is true, so setting controls during construction or a reset
    /// does not write partial config.
    /// </summary>
    bool master = true, loading = true;
    /// <summary>
    /// Last value passed to SetThreadExecutionState, so the call is made only when the need for
    /// work changes.
    /// </summary>
    bool awake;
    bool closed;
    /// <summary>
    /// Counts timer ticks; its remainders spread process detection, thread checks and GPU reads
    /// over different ticks.
    /// </summary>
    int tick;
    /// <summary>
    /// GPU engine restarts since the last manual restart; Step stops restarting after 5.
    /// </summary>
    int gpuRestarts;
    DateTime gpuStart = DateTime.UtcNow;

    public MainForm()
    {
        // Config is loaded before the tweaks are created, because BuildBoost reads each tweak's
        // saved state from it.
        Cfg.Load();
        Tweaks.RestoreStalePlan();
        tweaks = Tweaks.Create();

        Text = "FiveM Boost"; FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen; AutoScaleMode = AutoScaleMode.None;
        ClientSize = new Size(1000, 690); BackColor = Th.Bg; ForeColor = Th.Text;
        Font = Gfx.F(9f, false); DoubleBuffered = true;
        appIcon = MakeIcon(); Icon = appIcon;
        // Clips the window to a rounded rectangle with 28 px corners; the GDI region handle is
        // released after the Region is built from it, and any failure leaves the window square.
        try { IntPtr r = Win.CreateRoundRectRgn(0, 0, Width + 1, Height + 1, 28, 28); Region = Region.FromHrgn(r); Win.DeleteObject(r); } catch { }

        // ---- ГЛАВА ---------------------------------------------------------
        banner = new Banner(Assets.Banner());
        banner.SetBounds(1, 1, 998, 125);
        banner.MinClicked += delegate { Hide(); };
        banner.CloseClicked += delegate { Close(); };
        Controls.Add(banner);
        side = new Side(); side.SetBounds(1, 126, 63, 563);
        side.Changed += delegate { ShowPage(side.Selected); };
        Controls.Add(side);
        foreach (Panel p in new Panel[] { pgHome, pgBoost, pgSet })
        {
            p.SetBounds(64, 126, 935, 563);
            p.BackColor = Th.Bg;
            Controls.Add(p);
        }
        BuildHome();
        BuildBoost();
        BuildSettings();

        // Saved values are applied before any change handler is attached, so restoring them fires
        // no Save and no engine restart.
        LoadCfg();
        ShowPage(0);
        // Set by hand because the slider ValueChanged handlers that normally update these labels
        // are not attached yet.
        lCpuVal.Text = sCpu.Value + " %"; lGpuVal.Text = sGpu.Value + " %";
        tray.Icon = appIcon; tray.Text = "FiveM Boost"; tray.Visible = true;
        tray.DoubleClick += delegate { ShowFromTray(); };
        ContextMenu cm = new ContextMenu();
        cm.MenuItems.Add("Отвори", delegate { ShowFromTray(); });
        cm.MenuItems.Add("Изход", delegate { Close(); });
        tray.ContextMenu = cm;
        Resize += delegate { if (WindowState == FormWindowState.Minimized) Hide(); };
        seg.SelectedChanged += delegate { Save(); };
        tCpu.Changed += delegate { Save(); };
        tGpu.Changed += delegate { Save(); };
        sCpu.ValueChanged += delegate { lCpuVal.Text = sCpu.Value + " %"; Save(); };
        sGpu.ValueChanged += delegate { lGpuVal.Text = sGpu.Value + " %"; Save(); };
        // Changing the thread count restarts the CPU engine with the new count right away.
        nudThreads.ValueChanged += delegate { cpu.Start((int)nudThreads.Value); Save(); };
        tTray.Changed += delegate { Save(); };
        tAuto.Changed += delegate { SetAutorun(tAuto.On); Save(); };
        btnStart.Click += delegate { master = true; Save(); };
        btnStop.Click += delegate { master = false; Save(); };
        // From here on every control change is written to the config.
        loading = false;

        // The process runs below normal priority so the load it generates yields to other
        // programs.
        try { self.PriorityClass = ProcessPriorityClass.BelowNormal; } catch { }
        // Изключва Power Throttling (EcoQoS) за процеса.
        try
        {
            // Filled as the comment above describes: the control mask selects the throttling
            // setting and a zero state mask turns it off for this process.
            PPT t = new PPT();
            t.Version = 1;
            t.ControlMask = 1;
            t.StateMask = 0;
            Win.SetProcessInformation(self.Handle, 4, ref t, System.Runtime.InteropServices.Marshal.SizeOf(typeof(PPT)));
        }
        catch { }
        try { lastProc = self.TotalProcessorTime; } catch { }

        // The engines start here whatever the mode; Step keeps their duty at zero until load is
        // wanted.
        cpu.Start((int)nudThreads.Value);
        gpu.Start();
        gpuStart = DateTime.UtcNow;
        timer.Interval = 500; timer.Tick += OnTick; timer.Start();
    }

    /// <summary>
    /// Index 0, 1 and 2 show Home, Boost and Settings; any other value hides all three pages.
    /// </summary>
    void ShowPage(int i) { pgHome.Visible = i == 0; pgBoost.Visible = i == 1; pgSet.Visible = i == 2; }

    // ---- НАЧАЛО --------------------------------------------------------------
    void BuildHome()
    {
        Card cMon = MakeCard(pgHome, "Употреба", "bars", 14, 12, 604, 236);
        chGpu = new Chart(); chGpu.Caption = "GPU"; chGpu.Icon = "gpu"; chGpu.Series = Th.Red;
        chGpu.SetBounds(14, 58, 280, 168); cMon.Controls.Add(chGpu);
        chCpu = new Chart(); chCpu.Caption = "CPU"; chCpu.Icon = "chip"; chCpu.Series = Color.FromArgb(190, 192, 205);
        chCpu.SetBounds(310, 58, 280, 168); cMon.Controls.Add(chCpu);
        Panel div1 = new Panel(); div1.SetBounds(302, 62, 1, 156); div1.BackColor = Th.Line; cMon.Controls.Add(div1);

        Card cLoad = MakeCard(pgHome, "Натоварване", "bolt", 14, 260, 604, 291);
        Lbl(cLoad, "РЕЖИМ", 18, 58, 200, 16, Th.Muted, 8.5f, true, ContentAlignment.MiddleLeft);
        seg = new Seg(); seg.Items = new string[] { "Винаги", "Само с FiveM", "Изключено" };
        // Preselects mode 1, the FiveM-only mode, without raising SelectedChanged; LoadCfg may
        // replace it.
        seg.SetBounds(16, 78, 572, 34); seg.SetSilently(1); cLoad.Controls.Add(seg);

        tCpu = new Tgl(); tCpu.SetSilently(true); tCpu.Location = new Point(18, 124); cLoad.Controls.Add(tCpu);
        Lbl(cLoad, "Процесор (CPU) - целево натоварване", 72, 124, 380, 24, Th.Text, 10f, false, ContentAlignment.MiddleLeft);
        lCpuVal = Lbl(cLoad, "", 470, 124, 118, 24, Th.RedHi, 11f, true, ContentAlignment.MiddleRight);
        // CPU target range is 10..100 %, matching the clamp in LoadCfg.
        sCpu = new Sld(); sCpu.Minimum = 10; sCpu.Maximum = 100; sCpu.SetBounds(10, 152, 588, 26); sCpu.Value = 40; cLoad.Controls.Add(sCpu);
        lCpuInfo = Lbl(cLoad, "", 18, 180, 570, 16, Th.Muted, 8.5f, false, ContentAlignment.MiddleLeft);

        tGpu = new Tgl(); tGpu.SetSilently(true); tGpu.Location = new Point(18, 208); cLoad.Controls.Add(tGpu);
        Lbl(cLoad, "Видеокарта (GPU) - целево натоварване", 72, 208, 380, 24, Th.Text, 10f, false, ContentAlignment.MiddleLeft);
        lGpuVal = Lbl(cLoad, "", 470, 208, 118, 24, Th.RedHi, 11f, true, ContentAlignment.MiddleRight);
        // GPU target range is 5..95 %, matching the clamp in LoadCfg and the 95 % ceiling in Step.
        sGpu = new Sld(); sGpu.Minimum = 5; sGpu.Maximum = 95; sGpu.SetBounds(10, 236, 588, 26); sGpu.Value = 35; cLoad.Controls.Add(sGpu);
        lGpuInfo = Lbl(cLoad, "", 18, 264, 570, 16, Th.Muted, 8.5f, false, ContentAlignment.MiddleLeft);

        Card cSt = MakeCard(pgHome, "Статус", "bug", 630, 12, 291, 236);
        stCpu = new StatusRow(); stCpu.Label = "Процесор"; stFive = new StatusRow(); stFive.Label = "FiveM";
        stGpu = new StatusRow(); stGpu.Label = "Видеокарта"; stStab = new StatusRow(); stStab.Label = "Стабилност";
        StatusRow[] srs = new StatusRow[] { stCpu, stGpu, stFive, stStab };
        for (int i = 0; i < srs.Length; i++) { srs[i].SetBounds(18, 62 + i * 30, 255, 28); cSt.Controls.Add(srs[i]); }
        btnStart = new Btn(); btnStart.Label = "Стартирай"; btnStart.Icon = "play"; btnStart.Accent = true;
        btnStart.SetBounds(16, 188, 206, 38); cSt.Controls.Add(btnStart);
        btnStop = new Btn(); btnStop.Icon = "stop"; btnStop.SetBounds(230, 188, 46, 38); cSt.Controls.Add(btnStop);

        Card cAct = MakeCard(pgHome, "Бързи действия", "bolt", 630, 260, 291, 291);
        string[] an = new string[] { "Оптимизирай", "Рестартирай", "Изчисти кеш", "Провери система" };
        string[] ai = new string[] { "shield", "refresh", "trash", "monitor" };
        for (int i = 0; i < 4; i++)
        {
            Btn b = new Btn();
            b.Label = an[i]; b.Icon = ai[i]; b.Chevron = true; b.Accent = (i == 0);
            b.SetBounds(14, 62 + i * 54, 263, 46);
            // idx is a new variable in each iteration, so each button's handler passes its own
            // index; QuickAction's branches follow this button order.
            int idx = i; b.Click += delegate { QuickAction(idx); };
            cAct.Controls.Add(b);
        }
    }

    // ---- BOOST ---------------------------------------------------------------
    void BuildBoost()
    {
        Card c = MakeCard(pgBoost, "Boost for FiveM", "bug", 14, 12, 907, 539);
        Btn offAll = new Btn(); offAll.Label = "Изключи всички"; offAll.Icon = "stop";
        offAll.SetBounds(722, 6, 170, 36);
        // Uses the On setter, not SetSilently, so each row's own Changed handler can apply the
        // change.
        offAll.Click += delegate { foreach (TweakRow r in rows) r.Toggle.On = false; };
        c.Controls.Add(offAll);
        Lbl(c, "Всички са изключени по подразбиране. Включвай ги поотделно - при затваряне на програмата всичко се връща.", 22, 54, 860, 20, Th.Muted, 9f, false, ContentAlignment.MiddleLeft);
        for (int i = 0; i < tweaks.Count; i++)
        {
            Tweak t = tweaks[i];
            // t and row are declared inside the loop, so each Changed handler below works on its
            // own tweak and row.
            TweakRow row = new TweakRow(t);
            row.SetBounds(14, 84 + i * 72, 879, 72);
            // The saved state under "tw_" plus the tweak Id is applied silently, and Enabled is
            // copied from the toggle so both agree before any handler runs.
            row.Toggle.SetSilently(Cfg.GetInt("tw_" + t.Id, 0) != 0); t.Enabled = row.Toggle.On;
            // Applies the change at once using the current game state instead of waiting for the
            // next 2-second check.
            row.Toggle.Changed += delegate { t.Enabled = row.Toggle.On; t.Update(gameRunning); row.Invalidate(); Save(); };
            c.Controls.Add(row); rows.Add(row);
        }
    }

    void BuildSettings()
    {
        Card c = MakeCard(pgSet, "Настройки", "gear", 14, 12, 907, 400);
        string[] n = new string[] { "Нишки на натоварването", "Стартирай свит в трея", "Стартирай с Windows" };
        string[] d = new string[] { "Колко ядра да ползва процесорното натоварване.",
            "Прозорецът не се показва при пускане на програмата.", "Пуска програмата при влизане в Windows (свита в трея)." };
        for (int i = 0; i < 3; i++)
        {
            int y = 64 + i * 70;
            Lbl(c, n[i], 24, y, 500, 24, Th.Text, 11f, true, ContentAlignment.MiddleLeft);
            Lbl(c, d[i], 24, y + 26, 600, 20, Th.Muted, 9f, false, ContentAlignment.MiddleLeft);
            Panel sep = new Panel(); sep.SetBounds(20, y + 56, 867, 1); sep.BackColor = Th.Line; c.Controls.Add(sep);
        }
        nudThreads.SetBounds(793, 68, 90, 28);
        // Thread count ranges from 1 to the logical processor count and starts at the maximum;
        // LoadCfg clamps the saved value into the same range.
        nudThreads.Minimum = 1; nudThreads.Maximum = Environment.ProcessorCount; nudThreads.Value = Environment.ProcessorCount;
        nudThreads.BackColor = Th.Track; nudThreads.ForeColor = Th.Text; nudThreads.BorderStyle = BorderStyle.FixedSingle;
        nudThreads.Font = Gfx.F(11f, false); c.Controls.Add(nudThreads);
        tTray.Location = new Point(839, 138); c.Controls.Add(tTray);
        tAuto.Location = new Point(839, 208); c.Controls.Add(tAuto);
        Btn reset = new Btn(); reset.Label = "Нулирай настройките"; reset.Icon = "refresh";
        reset.SetBounds(24, 278, 240, 44); reset.Click += delegate { ResetAll(); }; c.Controls.Add(reset);

        Lbl(c, "Програмата е отделна от FiveM - не се инжектира в играта и не пипа файловете ѝ (освен ако сам не натиснеш „Изчисти кеш“).",
            24, 330, 860, 18, Th.Muted, 8.5f, false, ContentAlignment.MiddleLeft);
        Lbl(c, "Лаптоп: Windows Settings → Graphics → добави FiveMBoost.exe → High performance.", 24, 352, 860, 18, Th.Muted, 8.5f, false, ContentAlignment.MiddleLeft);
    }

    /// <summary>
    /// Runs the quick action at index i, as ordered in BuildHome; any exception is logged instead
    /// of being shown to the user.
    /// </summary>
    void QuickAction(int i)
    {
        try
        {
            if (i == 0)
            {
                foreach (TweakRow r in rows)
                    if (r.Tw.Id == "prio" || r.Tw.Id == "thr" || r.Tw.Id == "plan") r.Toggle.On = true;
                seg.SelectedIndex = 1; tCpu.On = true; tGpu.On = true; master = true;
                MessageBox.Show("Включени са: Висок приоритет, Без Power Throttling, План „Висока производителност“ (докато играта е пусната), режим „Sамо с FiveM“.\nВсеки може да се изключи поотделно от страницата Boost.",
                    "Оптимизирай", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (i == 1)
            {
                // Restarting both engines also resets the GPU restart counter and both duties, so
                // control starts again from zero load.
                cpu.Start((int)nudThreads.Value); gpu.Start();
                gpuStart = DateTime.UtcNow; gpuRestarts = 0; cpuDuty = 0; gpuDuty = 0;
            }
            else if (i == 2) ClearCache();
            else CheckSystem();
        }
        catch (Exception e) { Log.Write("action: " + e.Message); }
    }

    /// <summary>
    /// Deletes the server-cache folders under the FiveM data folder after a confirmation, and
    /// refuses while any FiveM process is running.
    /// </summary>
    void ClearCache()
    {
        if (fiveRunning)
        {
            MessageBox.Show("Първо затвори FiveM.", "Изчисти кеш", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        string data = System.IO.Path.Combine(FiveM.Root, "FiveM.app" + System.IO.Path.DirectorySeparatorChar + "data");
        string[] dirs = new string[] { "server-cache", "server-cache-priv" };
        long size = 0; int n = 0;
        foreach (string d in dirs)
        {
            string p = System.IO.Path.Combine(data, d);
            // Counts the folders that exist and adds up their size for the confirmation text.
            if (System.IO.Directory.Exists(p)) { n++; size += FiveM.DirSize(p); }
        }
        if (n == 0)
        {
            MessageBox.Show("Не намерих кеш на FiveM (" + data + ").", "Изчисти кеш", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Integer division by 1048576 gives whole megabytes, so 5,500,000 bytes is shown as 5 MB.
        if (MessageBox.Show("Ще изтрия server-cache (" + (size / 1048576) + " MB). Играта ще го изтегли наново при следващо влизане. Продължаваш ли?",
            "Изчисти кеш", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        int failed = 0;
        foreach (string d in dirs)
        {
            string p = System.IO.Path.Combine(data, d);
            // Each folder is deleted on its own, so a locked file in one folder does not keep the
            // other from being deleted; failures are only counted.
            try { if (System.IO.Directory.Exists(p)) System.IO.Directory.Delete(p, true); }
            catch { failed++; }
        }
        MessageBox.Show(failed == 0 ? "Готово." : "Част от файловете не можаха да се изтрият (заети са).",
            "Изчисти кеш", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Collects processor, Windows, admin, GPU, meter, FiveM and log details into one message box.
    /// </summary>
    void CheckSystem()
    {
        bool admin = false;
        try { admin = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator); } catch { }
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Логически ядра: " + Environment.ProcessorCount);
        sb.AppendLine("Windows: " + Environment.OSVersion.Version);
        sb.AppendLine("Админ права: " + (admin ? "да" : "не (ако FiveM е пуснат като админ, туийковете за него няма да работят)"));
        sb.AppendLine("GPU: " + (gpu.Renderer.Length > 0 ? gpu.Renderer : "-") + " / " + gpu.Status);
        sb.AppendLine("GPU брояч: " + (meter.Available ? "наличен" : "няма (ще се ползва фиксиран дял)"));
        sb.AppendLine("FiveM файлове: " + FiveM.Exes().Count + " намерени");
        sb.AppendLine("Игра: " + (gameRunning ? "пусната" : "не е пусната"));
        sb.AppendLine("Лог: " + System.IO.Path.Combine(Cfg.Dir, "log.txt"));
        MessageBox.Show(sb.ToString(), "Провери система", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    void ResetAll()
    {
        if (MessageBox.Show("Да върна всички настройки по подразбиране?", "Нулиране", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        loading = true;
        foreach (TweakRow r in rows) r.Toggle.On = false;
        seg.SetSilently(1); tCpu.SetSilently(true); tGpu.SetSilently(true);
        sCpu.Value = 40; sGpu.Value = 35; tTray.SetSilently(false); tAuto.SetSilently(false);
        SetAutorun(false);
        nudThreads.Value = Environment.ProcessorCount; master = true;
        loading = false;
        Save(); cpu.Start((int)nudThreads.Value);
    }

    // ---- РЕГИСТЪР ------------------------------------------------------------
    static void SetAutorun(bool on)
    {
        try
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                if (k == null) return;
                if (on) k.SetValue("FiveMBoost", "\"" + Application.ExecutablePath + "\" /tray");
                else k.DeleteValue("FiveMBoost", false);
            }
        }
        catch { }
    }
    /// <summary>
    /// Reads the Run key directly, so the autorun toggle shows the registry state; Save does not
    /// store it in the config.
    /// </summary>
    static bool GetAutorun()
    {
        try
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", false))
                return k != null && k.GetValue("FiveMBoost") != null;
        }
        catch { return false; }
    }

    void ShowFromTray() { Show(); WindowState = FormWindowState.Normal; Activate(); }
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // старт свит в трея
        if (Program.StartTray || tTray.On) BeginInvoke((MethodInvoker)delegate { Hide(); });
    }

    // ---- НАСТРОЙКИ -----------------------------------------------------------
    void LoadCfg()
    {
        int m = Cfg.GetInt("mode", 1);
        // A stored mode outside 0..2 is ignored and the preselected mode 1 stays.
        if (m >= 0 && m <= 2) seg.SetSilently(m);
        tCpu.SetSilently(Cfg.GetInt("cpu_on", 1) != 0);
        tGpu.SetSilently(Cfg.GetInt("gpu_on", 1) != 0);
        // Clamped to the slider range, so a stored 150 becomes 100 and a stored 3 becomes 10.
        sCpu.Value = Math.Max(10, Math.Min(100, Cfg.GetInt("cpu_target", 40)));
        sGpu.Value = Math.Max(5, Math.Min(95, Cfg.GetInt("gpu_target", 35)));
        int th = Cfg.GetInt("threads", Environment.ProcessorCount);
        nudThreads.Value = Math.Max(1, Math.Min(Environment.ProcessorCount, th));
        master = Cfg.GetInt("master", 1) != 0;
        tTray.SetSilently(Cfg.GetInt("start_tray", 0) != 0);
        tAuto.SetSilently(GetAutorun());
    }

    /// <summary>
    /// Writes every setting and each tweak's Enabled flag, then saves the config; it does nothing
    /// during loading.
    /// </summary>
    void Save()
    {
        if (loading) return;
        Cfg.SetInt("mode", seg.SelectedIndex);
        Cfg.SetInt("cpu_on", tCpu.On ? 1 : 0);
        Cfg.SetInt("gpu_on", tGpu.On ? 1 : 0);
        Cfg.SetInt("cpu_target", sCpu.Value);
        Cfg.SetInt("gpu_target", sGpu.Value);
        Cfg.SetInt("threads", (int)nudThreads.Value);
        Cfg.SetInt("master", master ? 1 : 0);
        Cfg.SetInt("start_tray", tTray.On ? 1 : 0);
        foreach (Tweak t in tweaks) Cfg.SetInt("tw_" + t.Id, t.Enabled ? 1 : 0);
        Cfg.Save();
    }

    // ---- СЕМПЛИРАНЕ -----------------------------------------------------------
    double SampleCpu()
    {
        long it, kt, ut;
        Win.GetSystemTimes(out it, out kt, out ut);
        double result = -1;
        if (haveCpu)
        {
            long di = it - pi, dk = kt - pk, du = ut - pu;
            long tot = dk + du;
            // Kernel time from GetSystemTimes includes idle time, so busy is one minus idle over
            // kernel plus user: idle 600, kernel 800 and user 200 give 100 × (1 − 600/1000) = 40
            // %.
            if (tot > 0) result = 100.0 * (1.0 - (double)di / tot);
        }
        // The current times always become the baseline, even when no result could be computed.
        pi = it; pk = kt; pu = ut; haveCpu = true;
        return result;
    }

    /// <summary>
    /// Sets fiveRunning when any other process name starts with FiveM, and gameRunning when
    /// FiveM.IsGame accepts one of those names.
    /// </summary>
    void DetectFive()
    {
        bool five = false, game = false;
        foreach (Process p in Process.GetProcesses())
        {
            try
            {
                string n = p.ProcessName;
                // FiveMBoost itself starts with "FiveM" too and is not the game's launcher.
                if (n.StartsWith("FiveM", StringComparison.OrdinalIgnoreCase) && p.Id != self.Id)
                {
                    five = true;
                    if (FiveM.IsGame(n)) game = true;
                }
            }
            catch { }
            finally { p.Dispose(); }
        }
        fiveRunning = five; gameRunning = game;
    }

    void OnTick(object sender, EventArgs e)
    {
        // A failing tick is logged and the timer keeps running.
        try { Step(); }
        catch (Exception ex) { Log.Write("tick: " + ex); }
    }

    void Step()
    {
        tick++;
        // At the 500 ms interval this runs on ticks 1, 5, 9 and so on.
        if (tick % 4 == 1)                          // ~2 сек
        {
            DetectFive();
            foreach (Tweak t in tweaks) t.Update(gameRunning);
            foreach (TweakRow r in rows) r.Invalidate();
        }

        int mode = seg.SelectedIndex;
        // Mode 0 always wants load, mode 1 only while any FiveM process runs, launcher included,
        // and mode 2 never; the Stop button clears master in every mode.
        bool want = master && (mode == 0 || (mode == 1 && fiveRunning));
        bool useCpu = want && tCpu.On;
        bool useGpu = want && tGpu.On;
        int threads = (int)nudThreads.Value;
        int nproc = Environment.ProcessorCount;
        // Real time since the previous tick, used to turn process CPU time into a percentage.
        double dt = tickSw.Elapsed.TotalSeconds;
        tickSw.Reset(); tickSw.Start();

        // --- процесорно натоварване -----------------------------------------
        double s = SampleCpu();
        double own = 0;
        try
        {
            self.Refresh();
            TimeSpan pt = self.TotalProcessorTime;
            // Own CPU time over wall time and all cores: 0.4 s of CPU in 0.5 s on 8 cores gives
            // 100 × 0.4 / 4 = 10 %.
            if (dt > 0) own = 100.0 * (pt - lastProc).TotalSeconds / (dt * nproc);
            lastProc = pt;
        }
        catch { }
        // Clamped to 0..100, since a late tick or a counter glitch can push the ratio outside that
        // range.
        if (own < 0) own = 0; if (own > 100) own = 100;

        if (s >= 0)
        {
            if (s > 100) s = 100;
            // An even mix of the previous smoothed value and the new sample.
            sysSmooth = sysSmooth < 0 ? s : sysSmooth * 0.5 + s * 0.5;

            // Load from other programs is the system load minus this program's share; it is
            // smoothed more slowly so the target does not jump.
            double others = Math.Max(0, s - own);
            othersCpu = othersCpu < 0 ? others : othersCpu * 0.6 + others * 0.4;
            ownCpu = ownCpu * 0.5 + own * 0.5;

            if (useCpu)
            {
                // Целево CPU ≤ дела на работните нишки от всички ядра.
                double maxAvail = 100.0 * threads / nproc;
                // The target is what is still needed on top of the other programs' load, capped by
                // the share the worker threads can reach: with 8 cores, 4 threads, target 40 and
                // others 10, this is min(50, 30) = 30.
                double target = Math.Min(maxAvail, Math.Max(0, sCpu.Value - othersCpu));
                if (target < 0.5) cpuDuty = 0;
                else
                {
                    double diff = target - own;
                    // Moves the duty by half the error, scaled from whole-machine percent to
                    // thread share; errors up to 0.6 are ignored. Own 20 against target 30 on 8
                    // cores and 4 threads adds 0.5 × 10 × 8 / 400 = 0.1.
                    if (Math.Abs(diff) > 0.6) cpuDuty += 0.5 * diff * nproc / (100.0 * threads);
                    if (cpuDuty < 0) cpuDuty = 0; if (cpuDuty > 1) cpuDuty = 1;
                }
            }
        }
        // Clears the duty even when there was no valid CPU sample this tick.
        if (!useCpu) cpuDuty = 0;
        cpu.Duty = (int)(cpuDuty * 1000);
        // Dead worker threads are checked on ticks 2, 6, 10 and so on, and the engine is restarted
        // with the current thread count.
        if (useCpu && tick % 4 == 2 && !cpu.AllAlive()) cpu.Start(threads);

        // --- GPU натоварване ------------------------------------------------
        if (tick % 2 == 0)
        {
            // Read on every second tick, about once a second; got is false when no new reading
            // came in.
            bool got = meter.Read();
            if (got)
            {
                gpuSmooth = gpuSmooth < 0 ? meter.Total : gpuSmooth * 0.4 + meter.Total * 0.6;
                gpuOwn = meter.Own;
                double others = Math.Max(0, meter.Total - meter.Own);
                gpuOthers = gpuOthers < 0 ? others : gpuOthers * 0.6 + others * 0.4;
            }
            if (useGpu)
            {
                if (meter.Available)
                {
                    if (got)
                    {
                        double target = Math.Min(95, Math.Max(0, sGpu.Value - gpuOthers));
                        if (target < 0.5) gpuDuty = 0;
                        else
                        {
                            // Same half-error step as the CPU loop, without thread scaling: target
                            // 30 against own 20 adds 0.05.
                            gpuDuty += 0.5 * (target - gpuOwn) / 100.0;
                            if (gpuDuty < 0) gpuDuty = 0; if (gpuDuty > 0.95) gpuDuty = 0.95;
                        }
                    }
                }
                else gpuDuty = sGpu.Value / 100.0;
            }
        }
        if (!useGpu) gpuDuty = 0;
        gpu.DutyPermille = (int)(gpuDuty * 1000);

        // Restarts a dead GPU engine at most 5 times and only when at least 8 seconds have passed
        // since the last start.
        if (!gpu.Alive && gpuRestarts < 5 && (DateTime.UtcNow - gpuStart).TotalSeconds > 8)
        { gpuStart = DateTime.UtcNow; gpuRestarts++; gpu.Start(); }

        bool anyWork = useCpu || useGpu;
        if (anyWork != awake)
        {
            awake = anyWork;
            // ES_CONTINUOUS | ES_SYSTEM_REQUIRED, или само ES_CONTINUOUS
            Win.SetThreadExecutionState(awake ? 0x80000001u : 0x80000000u);
        }

        chCpu.Push(sysSmooth >= 0 ? sysSmooth : 0);
        // With no GPU counter the chart is marked as having no data, and the value pushed is 0
        // until a reading arrives.
        chGpu.NoData = !meter.Available;
        chGpu.Push(gpuSmooth >= 0 ? gpuSmooth : 0);
        lCpuInfo.Text = "Общо: " + (sysSmooth >= 0 ? sysSmooth.ToString("0") : "-") + " %     ·     От програмата: " + ownCpu.ToString("0") + " %";
        // The GPU engine status counts as an error when its text starts with the Bulgarian word
        // for error; that error then replaces the GPU info line and sets the GPU and stability
        // rows.
        string gErr = gpu.Status.StartsWith("Грешка") ? gpu.Status : null;
        lGpuInfo.Text = gErr != null ? gErr :
            (meter.Available ? "Общо: " + (gpuSmooth >= 0 ? gpuSmooth.ToString("0") : "-") + " %     ·     От програмата: " + gpuOwn.ToString("0") + " %" : "Няма GPU брояч - използвам фиксиран дял");

        Color dim = Th.Muted;
        // Active means load is being generated, Pause means the toggle is on but the mode or
        // master switch blocks it, and Off means the toggle is off.
        stCpu.Set(useCpu ? "Активен" : (tCpu.On ? "Пауза" : "Изключен"), useCpu ? Th.Green : dim, useCpu ? Th.Green : dim);
        stGpu.Set(gErr != null ? "Грешка" : (useGpu ? "Активен" : (tGpu.On ? "Пауза" : "Изключен")), gErr != null ? Th.Red : (useGpu ? Th.Green : dim), gErr != null ? Th.RedHi : (useGpu ? Th.Green : dim));
        stFive.Set(gameRunning ? "Игра" : (fiveRunning ? "Лаунчър" : "Не е пуснат"), fiveRunning ? Th.Green : dim, fiveRunning ? Th.Text : dim);
        stStab.Set(gErr != null ? "Внимание" : "Нормално", gErr != null ? Th.Amber : Th.Green, gErr != null ? Th.Amber : Th.Green);

        // Shows the smoothed totals, or a dash before the first sample.
        tray.Text = "FiveM Boost  CPU " + (sysSmooth >= 0 ? sysSmooth.ToString("0") : "-") + "%  GPU " + (gpuSmooth >= 0 ? gpuSmooth.ToString("0") : "-") + "%";

    }

    // ---- ВИД -----------------------------------------------------------------
    static Label Lbl(Control parent, string text, int x, int y, int w, int h, Color fg, float size, bool bold, ContentAlignment al)
    {
        // Makes a fixed-size label with the parent's background color and adds it to the parent.
        Label L = new Label();
        L.AutoSize = false; L.Text = text; L.SetBounds(x, y, w, h);
        L.ForeColor = fg; L.BackColor = parent.BackColor; L.TextAlign = al;
        L.Font = Gfx.F(size, bold);
        parent.Controls.Add(L); return L;
    }
    static Card MakeCard(Control parent, string title, string icon, int x, int y, int w, int h)
    {
        Card c = new Card(); c.Title = title; c.Icon = icon; c.SetBounds(x, y, w, h);
        parent.Controls.Add(c); return c;
    }
    /// <summary>
    /// Draws a 32 × 32 icon with a red-outlined rounded square and a red crown shape.
    /// </summary>
    static Icon MakeIcon()
    {
        using (Bitmap bmp = new Bitmap(32, 32))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);
            using (System.Drawing.Drawing2D.GraphicsPath p = Gfx.Round(new Rectangle(1, 1, 29, 29), 8))
            {
                using (Brush b = new SolidBrush(Color.FromArgb(14, 14, 18))) g.FillPath(b, p);
                using (Pen pen = new Pen(Th.Red, 2f)) g.DrawPath(pen, p);
            }
            using (Brush b = new SolidBrush(Th.Red))
            {
                g.FillPolygon(b, new PointF[]
                {
                    new PointF(8, 20), new PointF(8, 11), new PointF(13, 16), new PointF(16, 9),
                    new PointF(19, 16), new PointF(24, 11), new PointF(24, 20)
                });
                g.FillRectangle(b, 8, 22, 16, 3); // корона
            }
            // The icon is cloned so the returned Icon holds its own copy of the handle; the
            // handle from GetHicon is then destroyed.
            IntPtr h = bmp.GetHicon();
            Icon ic = (Icon)Icon.FromHandle(h).Clone();
            Win.DestroyIcon(h);
            return ic;
        }
    }

    // ---- РАМКА ---------------------------------------------------------------
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Gfx.Smooth(e.Graphics);
        // Draws a one-pixel border around the rounded window; the Width − 1 and Height − 1 size
        // keeps the right and bottom edges inside the client area.
        using (System.Drawing.Drawing2D.GraphicsPath p = Gfx.Round(new Rectangle(0, 0, Width - 1, Height - 1), 14))
        using (Pen pen = new Pen(Th.Line)) e.Graphics.DrawPath(pen, p);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The closed flag makes the shutdown steps run only once, even if closing is started
        // again.
        if (!closed)
        {
            closed = true;
            try { timer.Stop(); } catch { }
            cpu.Stop();
            gpu.Stop();
            // The tweaks are shut down before Save, so the saved tweak flags reflect their state
            // after shutdown.
            foreach (Tweak t in tweaks) t.Shutdown();
            Save();
            tray.Visible = false;
            // Passes only the continuous flag, which clears the earlier system-required request.
            Win.SetThreadExecutionState(0x80000000u);
        }
        base.OnFormClosing(e);
    }
}
