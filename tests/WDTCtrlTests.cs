/*
 * Drives WDTCtrl through its named controls against a ModuleStub on loopback and checks the stub's
 * fields afterwards. xUnit builds a new instance for each test, so every test gets its own stub,
 * form and CIO, which Dispose closes. Parallel runs are turned off because EventCenter.Raised is a
 * static event shared by all tests.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LANNOTRA;
using Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test opens the page on a shown Form whose CIO is linked over loopback to the module stand-in.
public class WDTCtrlTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, which Open reads back through stub.Port; address
    /// 1 matches Open's default.
    /// </summary>
    private readonly ModuleStub stub = new ModuleStub(0, 1);
    private readonly Form form = new Form();
    private readonly CIO io = new CIO();
    private WDTCtrl page;

    private WDTCtrl Open(string id, int address = 1, int useProtocol = 0)
    {
        // The tests read the page's controls right after Open, so any stub fields a test needs are
        // set before calling it.
        io.port = new TcpClient("127.0.0.1", stub.Port).GetStream();
        // A short timeout keeps the test with address 2, which the stub never answers, from
        // waiting long on each command.
        io.port.ReadTimeout = 300;
        io.module.ID = id;
        io.module.address = address;
        io.useProtocol = useProtocol;
        page = new WDTCtrl(io, false);
        form.Controls.Add(page);
        form.Show();
        return page;
    }

    private CheckBox Box(string name) { return (CheckBox)page.Controls[name]; }

    // As a click does: under Mono, only CheckState raises CheckStateChanged.
    private void Check(string name, bool on)
    {
        Box(name).CheckState = on ? CheckState.Checked : CheckState.Unchecked;
    }

    private void Click(string name)
    {
        Button button = (Button)page.Controls[name];
        // PerformClick raises Click only on a control that can be selected, so hidden buttons are
        // made visible first.
        button.Visible = true;
        button.PerformClick();
    }

    public void Dispose()
    {
        form.Dispose();
        if (io.port != null) io.port.Close();
    }

    [Fact]
    public void OpenShowsTimeoutAndEnableInTheModulesUnits()
    {
        stub.WdtTimeout = 25;
        stub.Enabled = true;
        Open("8KE4");
        // The stub's 25 tenths of a second show as "2.5".
        Assert.Equal("2.5", page.Controls["txtWDTTime"].Text);
        Assert.True(Box("ckWDTEnable").Checked);
    }

    [Fact]
    public void OpenShowsWDT03InItsOwnUnits()
    {
        stub.WdtTimeout = 65535;
        Open("WDT03");
        Assert.Equal("65535", page.Controls["txtWDTTime"].Text);
        // For WDT03 the raw count is shown with the unit label instead of seconds.
        Assert.Equal("*30ms", page.Controls["lbWDTSec"].Text);
        Assert.False(Box("ckWDTEnable").Checked);
    }

    [Fact]
    public void SetTimerEnableBoxAndHiddenButtonsWriteTheWatchdog()
    {
        stub.WdtTimeout = 25;
        stub.Enabled = true;
        Open("8KE4");
        page.Controls["txtWDTTime"].Text = "3.7";
        Click("btnSetTimer");
        // "3.7" seconds is written as 37 tenths.
        Assert.Equal(37, stub.WdtTimeout);
        Assert.True(stub.Enabled);

        Check("ckWDTEnable", false);
        Assert.False(stub.Enabled);
        Click("btnSetWDT");
        Assert.True(stub.Enabled);
        Click("btnStop");
        Assert.False(stub.Enabled);
        Assert.Equal(37, stub.WdtTimeout);
    }

    [Fact]
    public void ResetClearsTheLatchAndLeavesTheWatchdogGoing()
    {
        stub.WdtTimeout = 5;
        stub.Enabled = true;
        Open("8KE4");
        // With a 0.5 s timeout and no Host OK for 800 ms, the stub latches on the next command,
        // which UpdateWDT sends.
        Thread.Sleep(800);
        Assert.True(page.UpdateWDT());

        Click("btnResetWDT");
        Assert.False(stub.Latched);
        Assert.True(Box("ckHostOK").Checked);
        Assert.True(stub.Enabled);
        Assert.Equal(5, stub.WdtTimeout);
    }

    [Fact]
    public void OutputOnTimeoutBoxShowsAndWritesTheFlag()
    {
        stub.Overwrite = true;
        Open("8KE4", 1, 1);
        Assert.True(Box("ckEnOverwrite").Visible);
        Assert.False(Box("ckHostOK").Visible);
        Assert.True(Box("ckEnOverwrite").Checked);

        Check("ckEnOverwrite", false);
        Assert.False(stub.Overwrite);
        Check("ckEnOverwrite", true);
        Assert.True(stub.Overwrite);
    }

    [Fact]
    public void PollSendsHostOKAndRaisesTheWarningOnATimeout()
    {
        stub.WdtTimeout = 5;
        Open("8KE4");
        Check("ckHostOK", true);
        Check("ckWDTEnable", true);
        // Each poll sends one Host OK while the box is checked, so the count follows i; the 100 ms
        // gaps stay under the 0.5 s timeout, so no latch occurs.
        for (int i = 1; i <= 5; i++)
        {
            Thread.Sleep(100);
            Assert.False(page.UpdateWDT());
            Assert.Equal(i, stub.HostOKCount);
        }
        Assert.False(io.wdtTimeout);

        Check("ckHostOK", false);
        string caption = null;
        Action<EventCenter.ESource, string, string> seen = (source, text, message) => caption = text;
        EventCenter.Raised += seen;
        // 700 ms without Host OK exceeds the 0.5 s timeout, so the next status read finds the
        // latch.
        Thread.Sleep(700);
        bool timeout = page.UpdateWDT();
        EventCenter.Raised -= seen;
        Assert.True(timeout);
        Assert.True(io.wdtTimeout);
        Assert.Equal("Warning,Host WDT Timeout!", caption);
    }

    [Fact]
    public void NoReplyLeavesThePageAsItWas()
    {
        stub.WdtTimeout = 25;
        stub.Enabled = true;
        stub.Latched = true;
        // The stub ignores address 2, so every read returns no reply and the page keeps its
        // defaults even though the stub is latched.
        Open("8KE4", 2);
        Assert.Equal("0", page.Controls["txtWDTTime"].Text);
        Assert.False(Box("ckWDTEnable").Checked);
        Assert.False(page.UpdateWDT());
    }

    [Theory]
    [InlineData("8KE4", "2,5s")]
    [InlineData("WDT03", "2.5")]
    public void TextThatIsNotANumberWritesTimeoutZero(string id, string text)
    {
        stub.WdtTimeout = 25;
        Open(id);
        page.Controls["txtWDTTime"].Text = text;
        Click("btnSetTimer");
        Assert.Equal(0, stub.WdtTimeout);
    }
}
