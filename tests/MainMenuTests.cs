using Xunit;

public class MainMenuTests
{
    [Fact]
    public void FirstStartAsksForANameOnce()
    {
        var data = HostRun.NewDataFolder();
        var first = HostRun.Run(data, "show", "set nameField ", "set nameShareToggle true", "click ButtonName", "show");
        Assert.Contains("button ButtonName", first);
        var second = HostRun.Run(data, "show", "click ButtonSettings", "show");
        Assert.DoesNotContain("button ButtonName", second);
        Assert.Contains("input nameEdit: Anonymous", second);
        Assert.Contains("toggle shareScores: true", second);
    }
}
