// Plays the host program's part for the watchdog page:
//   WDTExample.exe HOST PORT MODULE-ID [ADDRESS] [USEPROTOCOL]
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using LANNOTRA;
using Utility;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // The first two arguments give the host and port; with fewer than three arguments the
        // indexing throws before any window opens.
        TcpClient client = new TcpClient(args[0], int.Parse(args[1]));
        CIO io = new CIO();
        io.port = client.GetStream();
        // SendCmd's reads wait at most 500 ms, so a silent module costs about half a second per
        // command.
        io.port.ReadTimeout = 500;
        io.module.ID = args[2];
        // Without these arguments the module is taken as address 1 and as one that takes Host OK.
        io.module.address = args.Length > 3 ? int.Parse(args[3]) : 1;
        io.useProtocol = args.Length > 4 ? int.Parse(args[4]) : 0;

        Form form = new Form();
        form.Text = "Host watchdog of module " + io.module.ID;
        form.ClientSize = new System.Drawing.Size(470, 310);
        WDTCtrl page = new WDTCtrl(io, false);
        page.Dock = DockStyle.Fill;
        Label status = new Label();
        status.Dock = DockStyle.Bottom;
        form.Controls.Add(page);
        form.Controls.Add(status);

        string events = string.Empty;
        EventCenter.Raised += (source, caption, message) => events += "  " + caption + ": " + message;
        Timer poll = new Timer();
        poll.Interval = 1000;
        poll.Tick += delegate
        {
            events = string.Empty;
            bool timeout = page.UpdateWDT();
            status.Text = (timeout ? "WDT timeout" : "WDT ok") + events;
        };
        poll.Start();
        // The WinForms Timer ticks on the UI thread once this message loop runs, so the polls
        // never overlap the page's own handlers.
        Application.Run(form);
    }
}
