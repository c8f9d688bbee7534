using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The Boost page's tweaks against the game stand-in, and the power plan.
public class TweakTests : Ui
{
    TweakRow Row(string id) { return F<System.Collections.Generic.List<TweakRow>>("rows").Find(r => r.Tw.Id == id); }

    [Fact]
    public void PriorityWaitsAppliesAndReverts()
    {
        Open();
        TweakRow prio = Row("prio");
        Click(prio.Toggle);
        Assert.Equal("Чака игра", prio.Tw.Status);
        Assert.Equal(1, Cfg.GetInt("tw_prio", 0));
        Process game = Game("FiveM_b2944_GTAProcess");
        Until(() => prio.Tw.Status == "Активен");
        game.Refresh();
        Assert.Equal(ProcessPriorityClass.High, game.PriorityClass);
        Click(Button("Изключи всички"));
        Assert.Equal("Изключен", prio.Tw.Status);
        game.Refresh();
        Assert.Equal(ProcessPriorityClass.Normal, game.PriorityClass);
        Assert.Equal(0, Cfg.GetInt("tw_prio", 1));
        Click(prio.Toggle);
        Until(() => prio.Tw.Status == "Активен");
        form.Close();
        game.Refresh();
        Assert.Equal(ProcessPriorityClass.Normal, game.PriorityClass);
    }

    [Fact]
    public void PowerPlanWhileGameRunsThenPreviousBack()
    {
        Open();
        TweakRow plan = Row("plan");
        Click(plan.Toggle);
        Process game = Game("FiveM_b2944_GTAProcess");
        Until(() => plan.Tw.Status == "Активен");
        Assert.Equal(High, File.ReadAllText(Scheme).Trim());
        Assert.Contains("=" + Balanced, File.ReadAllText(CfgFile));
        game.Kill();
        Until(() => plan.Tw.Status == "Чака игра");
        Assert.Equal(Balanced, File.ReadAllText(Scheme).Trim());
        Assert.DoesNotContain(Balanced, File.ReadAllText(CfgFile));
    }

    [Fact]
    public void PlanLeftByKilledRunIsRestoredAtStart()
    {
        string prev = "a1841308-3541-4fab-bc81-f71556f20b4a";
        File.WriteAllText(Scheme, High + "\n");
        File.WriteAllText(CfgFile, "plan_prev=" + prev + "\n");
        Open();
        Assert.Equal(prev, File.ReadAllText(Scheme).Trim());
        Assert.DoesNotContain(prev, File.ReadAllText(CfgFile));
    }

    [Fact]
    public void OptimiseSwitchesOnTweaksModeAndLoads()
    {
        Open();
        F<Seg>("seg").SelectedIndex = 0;
        Click(F<Tgl>("tGpu"));
        var texts = Answer(DialogResult.OK, () => Click(Button("Оптимизирай")));
        Assert.StartsWith("Включени са: Висок приоритет, Без Power Throttling", texts[0]);
        Game("FiveM_b2944_GTAProcess");
        foreach (string id in new[] { "prio", "thr", "plan" })
            Until(() => Row(id).Tw.Status == "Активен");
        Assert.Equal(1, F<Seg>("seg").SelectedIndex);
        Assert.True(F<Tgl>("tCpu").On && F<Tgl>("tGpu").On && F<bool>("master"));
    }
}
