using System.Windows.Forms;
using Xunit;

// The window's own controls as MainForm joins them.
public class ControlTests : Ui
{
    [Fact]
    public void SideBarShowsOnePageAtATime()
    {
        Open();
        Side side = F<Side>("side");
        Mouse(side, "OnMouseDown", 30, 10 + 72 + 30);
        Assert.True(F<Panel>("pgBoost").Visible && !F<Panel>("pgHome").Visible && !F<Panel>("pgSet").Visible);
        Mouse(side, "OnMouseDown", 30, 10 + 144 + 30);
        Assert.True(F<Panel>("pgSet").Visible && !F<Panel>("pgBoost").Visible);
    }

    [Fact]
    public void HomeControlsActAndSave()
    {
        Open();
        Seg seg = F<Seg>("seg");
        Mouse(seg, "OnMouseDown", seg.Width - 5, 10);
        Assert.Equal(2, seg.SelectedIndex);
        Tgl t = F<Tgl>("tCpu");
        Click(t);
        Assert.False(t.On);
        Sld s = F<Sld>("sCpu");
        Mouse(s, "OnMouseDown", 10, 10);
        Assert.Equal(10, s.Value);
        Mouse(s, "OnMouseMove", s.Width - 10, 10);
        Assert.Equal(100, s.Value);
        Assert.Equal("100 %", F<Label>("lCpuVal").Text);
        Click(F<Btn>("btnStop"));
        Assert.Equal(0, Cfg.GetInt("master", 1));
        Click(F<Btn>("btnStart"));
        Assert.Equal(1, Cfg.GetInt("master", 0));
        Assert.Equal(2, Cfg.GetInt("mode", 1));
        Assert.Equal(0, Cfg.GetInt("cpu_on", 1));
        Assert.Equal(100, Cfg.GetInt("cpu_target", 0));
    }

    [Fact]
    public void ChartsMoveBannerMinimisesAndCloses()
    {
        Open();
        var hist = Get<System.Collections.Generic.List<double>>(F<Chart>("chCpu"), "hist");
        Until(() => hist.Count >= 2);
        Banner b = F<Banner>("banner");
        Mouse(b, "OnMouseClick", b.Width - 70, 20);
        Assert.False(form.Visible);
        form.Show();
        Mouse(b, "OnMouseClick", b.Width - 30, 20);
        Assert.False(form.Visible);
        Assert.True(F<bool>("closed"));
    }
}
