using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The jobs of the window: start, usage, the loads, FiveM detection, settings and quick actions.
public class AppTests : Ui
{
    [Fact]
    public void StartShowsHomeAndTrayAndExitSaves()
    {
        Open();
        Assert.True(form.Visible && F<Panel>("pgHome").Visible && !F<Panel>("pgBoost").Visible);
        NotifyIcon tray = F<NotifyIcon>("tray");
        Assert.True(tray.Visible);
        Assert.Equal("Отвори", tray.ContextMenu.MenuItems[0].Text);
        tray.ContextMenu.MenuItems[1].PerformClick();
        Assert.True(form.IsDisposed || !form.Visible);
        Assert.Contains("master=1", File.ReadAllText(CfgFile));
    }

    [Fact]
    public void StartInTraySettingStartsHiddenAndTrayOpens()
    {
        File.WriteAllText(CfgFile, "start_tray=1\n");
        Open();
        Pump(300);
        Assert.False(form.Visible);
        F<NotifyIcon>("tray").ContextMenu.MenuItems[0].PerformClick();
        Assert.True(form.Visible);
    }

    [Fact]
    public void UsageLinesShowCpuAndNoGpuCounter()
    {
        Open();
        Label cpu = F<Label>("lCpuInfo");
        Until(() => cpu.Text.StartsWith("Общо: ") && !cpu.Text.StartsWith("Общо: -"));
        Assert.Matches(@"^Общо: \d+ %\s+·\s+От програмата: \d+ %$", cpu.Text);
        Assert.Equal("Няма GPU брояч - използвам фиксиран дял", F<Label>("lGpuInfo").Text);
    }

    [Fact]
    public void CpuLoadRisesToTargetStopsAndFollowsThreads()
    {
        Open();
        CpuEngine cpu = F<CpuEngine>("cpu");
        Click(F<Tgl>("tGpu"));
        F<Seg>("seg").SelectedIndex = 0;
        F<Sld>("sCpu").Value = 60;
        Until(() => cpu.Duty > 0 && F<double>("sysSmooth") > 40, 20000);
        Assert.Equal("Активен", Row(F<StatusRow>("stCpu")));
        Click(F<Btn>("btnStop"));
        Until(() => cpu.Duty == 0);
        F<NumericUpDown>("nudThreads").Value = 1;
        Assert.Single(Get<System.Collections.Generic.List<System.Threading.Thread>>(cpu, "threads"));
    }

    [Fact]
    public void GpuLoadRunsAtFixedShareAndShowsFailure()
    {
        Open();
        GpuEngine gpu = F<GpuEngine>("gpu");
        Until(() => gpu.Status != "Стартира...", 30000);
        Assert.Equal("Работи", gpu.Status);
        Assert.Contains("llvmpipe", gpu.Renderer);
        F<Seg>("seg").SelectedIndex = 0;
        Until(() => gpu.DutyPermille == 350);
        gpu.Status = "Грешка: тест";
        Until(() => F<Label>("lGpuInfo").Text == "Грешка: тест");
        Assert.Equal("Грешка", Row(F<StatusRow>("stGpu")));
        Assert.Equal("Внимание", Row(F<StatusRow>("stStab")));
    }

    [Fact]
    public void FiveMStatusFollowsLauncherAndGame()
    {
        Open();
        StatusRow st = F<StatusRow>("stFive");
        Until(() => Row(st) == "Не е пуснат");
        Game("FiveM");
        Until(() => Row(st) == "Лаунчър");
        Game("FiveM_b2944_GTAProcess");
        Until(() => Row(st) == "Игра");
    }

    [Fact]
    public void SettingsComeBackAutorunAndReset()
    {
        Open();
        F<Seg>("seg").SelectedIndex = 2;
        F<Sld>("sCpu").Value = 70;
        Click(F<Tgl>("tGpu"));
        F<NumericUpDown>("nudThreads").Value = 1;
        Click(F<Tgl>("tTray"));
        Click(F<Tgl>("tAuto"));
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey))
            Assert.EndsWith(".exe\" /tray", (string)k.GetValue("FiveMBoost"));
        form.Close();
        Cfg.Clear();
        Open();
        Assert.Equal(2, F<Seg>("seg").SelectedIndex);
        Assert.Equal(70, F<Sld>("sCpu").Value);
        Assert.False(F<Tgl>("tGpu").On);
        Assert.Equal(1, F<NumericUpDown>("nudThreads").Value);
        Assert.True(F<Tgl>("tTray").On && F<Tgl>("tAuto").On);
        Answer(DialogResult.Yes, () => Click(Button("Нулирай настройките")));
        Assert.Equal(1, F<Seg>("seg").SelectedIndex);
        Assert.Equal(40, F<Sld>("sCpu").Value);
        Assert.Equal("40 %", F<Label>("lCpuVal").Text);
        Assert.Contains("start_tray=0", File.ReadAllText(CfgFile));
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey))
            Assert.Null(k.GetValue("FiveMBoost"));
    }

    [Fact]
    public void QuickActionsRestartCheckAndClearCache()
    {
        Open();
        int gen = Get<int>(F<CpuEngine>("cpu"), "generation");
        Click(Button("Рестартирай"));
        Assert.NotEqual(gen, Get<int>(F<CpuEngine>("cpu"), "generation"));
        Assert.Contains("Логически ядра: " + Environment.ProcessorCount, Answer(DialogResult.OK, () => Click(Button("Провери система")))[0]);

        Assert.StartsWith("Не намерих кеш на FiveM", Answer(DialogResult.OK, () => Click(Button("Изчисти кеш")))[0]);
        string cache = Path.Combine(FiveM.Root, "FiveM.app", "data", "server-cache");
        Directory.CreateDirectory(cache);
        File.WriteAllBytes(Path.Combine(cache, "a.bin"), new byte[3 << 20]);
        Game("FiveM");
        Until(() => F<bool>("fiveRunning"));
        Assert.Equal("Първо затвори FiveM.", Answer(DialogResult.OK, () => Click(Button("Изчисти кеш")))[0]);
        foreach (Process p in Process.GetProcessesByName("FiveM")) p.Kill();
        Until(() => !F<bool>("fiveRunning"));
        var texts = Answer(DialogResult.Yes, () => Click(Button("Изчисти кеш")));
        Assert.StartsWith("Ще изтрия server-cache (3 MB)", texts[0]);
        Assert.Equal("Готово.", texts[1]);
        Assert.False(Directory.Exists(cache));
    }
}
