using System;
using System.IO;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests : Ui
{
    [Fact]
    public void CfgSplitsAtFirstEqualsKeepsLastAndFallsBack()
    {
        File.WriteAllText(CfgFile, "url=a=b\nn=1\nn=2\n=x\nnokey\nbad=abc\n");
        Cfg.Load();
        Assert.Equal("a=b", Cfg.GetStr("url"));
        Assert.Equal(2, Cfg.GetInt("n", 0));
        Assert.Equal(5, Cfg.GetInt("bad", 5));
        Assert.Null(Cfg.GetStr(""));
        Assert.Null(Cfg.GetStr("nokey"));
    }

    [Fact]
    public void OnlyGameProcessNamesCountAsGame()
    {
        Assert.True(FiveM.IsGame("FiveM_b2944_GTAProcess"));
        Assert.False(FiveM.IsGame("FiveM"));
        Assert.False(FiveM.IsGame("FiveMBoost"));
        Assert.False(FiveM.IsGame("GTAProcess"));
    }

    [Fact]
    public void FailedApplyShowsErrorAndIsStillReverted()
    {
        int reverts = 0;
        var t = new Tweak("x", "X", "", "bolt", true);
        t.Apply = () => { throw new Exception("отказ"); };
        t.Revert = () => reverts++;
        t.Enabled = true;
        t.Update(true);
        Assert.Equal("Грешка: отказ", t.Status);
        t.Update(false);
        t.Update(false);
        Assert.Equal(1, reverts);
        Assert.Equal("Чака игра", t.Status);
    }
}
