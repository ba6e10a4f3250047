using System;
using System.IO;
using System.Text;

namespace LANNOTRA
{
    /// <summary>
    /// The link to one module: the open stream that the host program hands in and what the
    /// pages need to know of the module behind it.
    /// </summary>
    public class CIO
    {
        public CModule module = new CModule();
        public bool isOffline = false;
        // 0: the module takes Host OK; above 0: it uses a protocol.
        public int useProtocol = 0;
        // Written by WDTCtrl.UpdateWDT on each poll.
        public bool wdtTimeout = false;
        // A serial port's BaseStream or a TCP NetworkStream; its ReadTimeout bounds the wait for a reply.
        public Stream port;

        /// <summary>
        /// Writes the command and a carriage return. Where a reply is expected it returns the text
        /// before the next carriage return, or null when none came before the read timeout.
        /// </summary>
        public string SendCmd(string cmd, bool reply)
        {
            byte[] data = Encoding.ASCII.GetBytes(cmd + "\r");
            port.Write(data, 0, data.Length);
            if (!reply) return null;

            StringBuilder text = new StringBuilder();
            try
            {
                int b;
                while ((b = port.ReadByte()) >= 0)
                {
                    if (b == 0x0D) return text.ToString();
                    text.Append((char)b);
                }
            }
            catch (IOException)
            {
            }
            return null;
        }
    }

    /// <summary> The module behind a CIO. </summary>
    public class CModule
    {
        public string ID = string.Empty;
        // The module's address on its bus, 0-255.
        public int address = 0;
        public bool ru87K = false;
        public bool autoConfig = false;
    }

    /// <summary> The configuration of an offline module; nothing reads it yet. </summary>
    public struct AutoConfigStruct
    {
    }

    /// <summary> One command to a module and its reply, filled by DIOProtocol. </summary>
    public class CmdDebug
    {
        public string name;
        public string cmd;
        public string reply;

        public CmdDebug(string name)
        {
            this.name = name;
        }
    }
}
