// STAND-IN, not the device: a plain replacement for one remote digital I/O module, so that the
// library's code can run without the hardware. It answers the watchdog commands of the modules'
// command set on a loopback TCP socket, one carriage-return-ended line a command.
//   ModuleStub.exe PORT [ADDRESS]    (address 1 by default)
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class ModuleStub
{
    // The module's state, shared by every connection; the timeout is in 0.1 s.
    public int Address;
    public int WdtTimeout;
    public bool Enabled;
    public bool Latched;
    public bool Overwrite;
    public int HostOKCount;

    private readonly TcpListener listener;
    private readonly Stopwatch sinceHost = Stopwatch.StartNew();

    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    public ModuleStub(int port, int address)
    {
        Address = address;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        ModuleStub stub = new ModuleStub(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 1);
        Console.WriteLine("Module stand-in at address {0} on 127.0.0.1:{1}", stub.Address, stub.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    private void Accept()
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            StringBuilder line = new StringBuilder();
            try
            {
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b != 0x0D)
                    {
                        line.Append((char)b);
                        continue;
                    }
                    string reply = Answer(line.ToString());
                    line.Length = 0;
                    if (reply == null) continue;
                    byte[] data = Encoding.ASCII.GetBytes(reply + "\r");
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    // The reply to one command, or null where the module sends none.
    public string Answer(string cmd)
    {
        lock (this)
        {
            if (Enabled && sinceHost.Elapsed.TotalSeconds > WdtTimeout * 0.1) Latched = true;
            if (cmd == "~**")
            {
                HostOKCount++;
                sinceHost.Restart();
                return null;
            }
            string aa = Address.ToString("X2");
            string done = "!" + aa;
            if (cmd.Length < 4 || cmd[0] != '~') return "?" + aa;
            // A command for another address is for another module on the shared bus.
            if (cmd.Substring(1, 2) != aa) return null;
            string arg = cmd.Substring(4);
            ushort timeout;
            switch (cmd[3])
            {
                case '0':
                    if (arg == "") return done + (Latched ? 0x04 : 0).ToString("X2");
                    break;
                case '1':
                    if (arg != "") break;
                    Latched = false;
                    sinceHost.Restart();
                    return done;
                case '2':
                    if (arg == "") return done + (Enabled ? "1" : "0") + WdtTimeout.ToString("X2");
                    break;
                case '3':
                    if (arg.Length < 3 || (arg[0] != '0' && arg[0] != '1')
                        || !ushort.TryParse(arg.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out timeout))
                        break;
                    Enabled = arg[0] == '1';
                    WdtTimeout = timeout;
                    sinceHost.Restart();
                    return done;
                case '6':
                    if (arg == "") return done + (Overwrite ? "1" : "0");
                    break;
                case '7':
                    if (arg != "0" && arg != "1") break;
                    Overwrite = arg == "1";
                    return done;
            }
            return "?" + aa;
        }
    }
}
