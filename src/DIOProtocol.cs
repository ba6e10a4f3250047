/*
 * Builds each watchdog command as "~", the module address in two hex digits and a command digit,
 * sends it through CIO.SendCmd and turns the reply into values. Send forms the command, stores it
 * and the reply in the CmdDebug and checks the "!AA" prefix; the public methods then check the
 * data behind that prefix. HostOK is the one case apart: "~**" has no address and reads no reply.
 */
using System;
using System.Globalization;

namespace LANNOTRA
{
    /// <summary>
    /// The watchdog commands of the modules' command set. Each returns 0 on success, -1 when no
    /// reply came and -2 when the reply is not "!" and the module's address or its data is not
    /// understood; the ref values change only on success.
    /// </summary>
    public static class DIOProtocol
    {
        public static short HostOK(CIO gIO, ref CmdDebug cmd)
        {
            cmd.cmd = "~**";
            // No reply is read, so the 0 returned says nothing about whether the module took the
            // command.
            gIO.SendCmd(cmd.cmd, false);
            return 0;
        }

        public static short GetWDTStatus(CIO gIO, ref CmdDebug cmd, ref bool timeout)
        {
            string data;
            ushort status = 0;
            // With address 1 this sends "~010"; a reply "!0104" leaves data "04", status 4, and
            // bit 0x04 set gives timeout true.
            short ret = Send(gIO, ref cmd, "0", out data);
            if (ret == 0 && !ParseHex(data, out status)) ret = -2;
            if (ret == 0) timeout = (status & 0x04) != 0;
            return ret;
        }

        public static short ResetWDT(CIO gIO, ref CmdDebug cmd)
        {
            string data;
            return Send(gIO, ref cmd, "1", out data);
        }

        public static short GetWDTTimer(CIO gIO, ref CmdDebug cmd, ref short timeout, ref short enable)
        {
            string data;
            short ret = Send(gIO, ref cmd, "2", out data);
            ushort value = 0;
            // The data is an enable digit followed by a hex timeout, e.g. "119" is enable 1 and
            // 0x19 = 25; the length test also keeps data[0] from failing on a short reply.
            if (ret == 0 && (data.Length < 3 || (data[0] != '0' && data[0] != '1')
                || !ParseHex(data.Substring(1), out value)))
                ret = -2;
            if (ret == 0)
            {
                enable = (short)(data[0] - '0');
                timeout = (short)value;
            }
            return ret;
        }

        public static short SetWDTTimer(CIO gIO, ref CmdDebug cmd, short timeout, short enable)
        {
            string data;
            // Enable 1 and timeout 37 give "~013125"; the timeout goes out as at least two
            // upper-case hex digits, so 300 becomes "12C".
            return Send(gIO, ref cmd, "3" + enable + ((ushort)timeout).ToString("X2"), out data);
        }

        public static short GetWDTOverwrite(CIO gIO, ref CmdDebug cmd, ref short flag)
        {
            string data;
            short ret = Send(gIO, ref cmd, "6", out data);
            // Only a reply of exactly "!AA0" or "!AA1" passes, so data[0] is then 0 or 1.
            if (ret == 0 && data != "0" && data != "1") ret = -2;
            if (ret == 0) flag = (short)(data[0] - '0');
            return ret;
        }

        public static short SetWDTOverWrite(CIO gIO, ref CmdDebug cmd, short flag)
        {
            string data;
            return Send(gIO, ref cmd, "7" + flag, out data);
        }

        // Sends ~AA and the command; data is what the reply holds behind !AA.
        private static short Send(CIO gIO, ref CmdDebug cmd, string command, out string data)
        {
            // Address 1 becomes "01" and 255 becomes "FF"; the same string is expected back in the
            // reply.
            string address = gIO.module.address.ToString("X2");
            cmd.cmd = "~" + address + command;
            cmd.reply = gIO.SendCmd(cmd.cmd, true);
            data = null;
            if (cmd.reply == null) return -1;
            // A rejection such as "?01", which ModuleStub sends for a command it does not take,
            // ends here with -2.
            if (!cmd.reply.StartsWith("!" + address, StringComparison.Ordinal)) return -2;
            data = cmd.reply.Substring(3);
            return 0;
        }

        private static bool ParseHex(string text, out ushort value)
        {
            // AllowHexSpecifier takes bare hex digits only, with no "0x" or sign; an empty string
            // or a value above FFFF fails.
            return ushort.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }
    }
}
