using EvroRo;
using Xunit;

/// <summary>
/// The page's window.external calls when nothing listens to the scripting object's events.
/// </summary>
public class ScriptingObjectTests
{
    [Fact]
    public void FailedScormCallAndExitReachThePageWithoutAnError()
    {
        // a scripting object with no SCORM service: every SCORM call fails
        ScriptingObjectEX page = new ScriptingObjectEX();

        Assert.Equal("", page.InitializeRTESession("s1", "1", "2", ""));
        Assert.Equal("", page.LMSCommit("s1", "", "<x/>", "true"));
        page.exittest();
    }
}
