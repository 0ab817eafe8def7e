// Stand-in for the motor controllers (a device, not rebuilt): a pseudo-terminal linked as
// COM<n> in the working directory, with one or more controllers on that line that answer
// Modbus RTU frames from their own memory, as SELLEZO.Serial expects of a real controller.
// A controller stays silent for a frame with a wrong address or CRC, and while the client
// end's baud rate, parity, data bits or stop bits differ from its own (as on a real line).
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ControllerSim
{
    internal class Controller
    {
        public const int RegisterCount = 0x9300;
        public const int ModelNameAddress = 988;
        public const int VersionAddress = 0x900C;
        public const int AlarmStart = 0x7800;

        public readonly byte Address;
        public readonly ushort[] Registers = new ushort[RegisterCount];
        public readonly bool[] Coils = new bool[128];
        public readonly bool[] Inputs = new bool[128];
        public readonly byte[] AlarmArea = new byte[2048];
        public uint AlarmCount;
        public uint AlarmNextAddress = AlarmStart;
        public bool ShortLogInfo;

        public Controller(byte address, string model, ushort version, int alarms, bool shortLogInfo)
        {
            Address = address;
            ShortLogInfo = shortLogInfo;
            var name = Encoding.ASCII.GetBytes(model);
            for (int i = 0; i < 16; i++)
            {
                int hi = 2 * i < name.Length ? name[2 * i] : 0, lo = 2 * i + 1 < name.Length ? name[2 * i + 1] : 0;
                Registers[ModelNameAddress + i] = (ushort)(hi << 8 | lo);
            }
            Registers[VersionAddress] = version;
            for (int i = 0; i < 128; i++)
            {
                Inputs[i] = (i * 7 + address) % 3 == 0;
                Registers[i] = (ushort)(address * 0x100 + i);
            }
            for (int k = 0; k < alarms; k++)
            {
                AddAlarm((uint)(3600 * (k + 1) + 61 * address), (byte)(10 + k), (byte)(20 + k), (byte)k, 1, 1000 * (k + 1) * (k % 2 == 0 ? 1 : -1), (short)(50 * (k + 1)), 200, 150);
            }
        }

        /// <summary>Writes one 16-byte entry at the next ring position, as the controller logs an alarm.</summary>
        public void AddAlarm(uint operatingTime, byte alarmNo, byte torque, byte io, byte powerStatus, int position, short speed, byte power, byte temperature)
        {
            int offset = (int)(AlarmNextAddress - AlarmStart);
            var entry = BigEndian(operatingTime, 4).Concat(new[] { alarmNo, torque, io, powerStatus })
                .Concat(BigEndian((uint)position, 4)).Concat(BigEndian((ushort)speed, 2)).Concat(new[] { power, temperature }).ToArray();
            Array.Copy(entry, 0, AlarmArea, offset, 16);
            AlarmNextAddress = (uint)(AlarmStart + (offset + 16) % AlarmArea.Length);
            AlarmCount++;
        }

        public static byte[] BigEndian(uint value, int length)
        {
            var bytes = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8) bytes[i] = (byte)value;
            return bytes;
        }

        /// <summary>The reply to one frame addressed to this controller (CRC already checked), without CRC.</summary>
        public List<byte> Answer(byte[] frame)
        {
            byte function = frame[1];
            if (frame.Length == 9 && Encoding.ASCII.GetString(frame, 1, 8) == "~LOGINFO") return LogInfo();
            if (frame.Length == 9 && Encoding.ASCII.GetString(frame, 1, 8) == "~LOGALRM") return AlarmArea.ToList();
            if (frame.Length < 6) return Exception(function, 1);
            int start = frame[2] << 8 | frame[3], count = frame[4] << 8 | frame[5];
            switch (function)
            {
                case 0x01:
                case 0x02:
                    var bits = function == 0x01 ? Coils : Inputs;
                    // Coils and inputs exist only at addresses 0 to 127 here. The Modbus
                    // specification allows up to 2000 bits per read and answers a count outside
                    // its limits with exception code 3. This stub has no such count limit and
                    // gives code 2 for every bad range.
                    if (count < 1 || start + count > bits.Length) return Exception(function, 2);
                    var packed = new byte[(count + 7) / 8];
                    for (int i = 0; i < count; i++) if (bits[start + i]) packed[i / 8] |= (byte)(1 << (i % 8));
                    return Reply(function, new[] { (byte)packed.Length }.Concat(packed));
                case 0x03:
                    // The Modbus specification allows 1 to 125 registers per read and answers
                    // another count with exception code 3. This stub accepts any count that fits
                    // its 0x9300 registers and gives code 2.
                    if (count < 1 || start + count > RegisterCount) return Exception(function, 2);
                    var words = Registers.Skip(start).Take(count).SelectMany(w => BigEndian(w, 2));
                    return Reply(function, new[] { (byte)(count * 2) }.Concat(words));
                case 0x05:
                    if (start >= Coils.Length) return Exception(function, 2);
                    if (count != 0xFF00 && count != 0) return Exception(function, 3);
                    Coils[start] = count == 0xFF00;
                    return frame.ToList();
                case 0x08:
                    // This stub echoes the whole frame for every diagnostics sub-function. Modbus
                    // echoes the data only for sub-function 0 and gives counters or other answers
                    // for the rest.
                    return frame.ToList();
                case 0x0F:
                    if (count < 1 || start + count > Coils.Length || frame.Length < 7 + (count + 7) / 8) return Exception(function, 2);
                    for (int i = 0; i < count; i++) Coils[start + i] = (frame[7 + i / 8] >> (i % 8) & 1) != 0;
                    return frame.Take(6).ToList();
                case 0x10:
                    // The byte count in frame[6] is not compared with the register count here,
                    // unlike Modbus, which requires it to be twice the count.
                    if (count < 1 || start + count > RegisterCount || frame.Length < 7 + 2 * count) return Exception(function, 2);
                    for (int i = 0; i < count; i++) Registers[start + i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                    return frame.Take(6).ToList();
            }
            return Exception(function, 1);
        }

        private List<byte> Reply(byte function, IEnumerable<byte> data)
        {
            return new[] { Address, function }.Concat(data).ToList();
        }

        private List<byte> Exception(byte function, byte code)
        {
            return new List<byte> { Address, (byte)(function | 0x80), code };
        }

        /// <summary>Log counters: maintenance count (bytes 2-4), next alarm address (5-6), alarm count (7-8), I/O count (9-11), distance (12-15).</summary>
        private List<byte> LogInfo()
        {
            var info = new List<byte> { Address, (byte)'~' };
            info.AddRange(BigEndian(7, 3));
            info.AddRange(BigEndian(AlarmNextAddress, 2));
            info.AddRange(BigEndian(AlarmCount, 2));
            info.AddRange(BigEndian(12345, 3));
            info.AddRange(BigEndian(67890, 4));
            info.AddRange(new byte[ShortLogInfo ? 0 : 16]);
            return info;
        }
    }

    internal static class Program
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll(PollFd[] fds, uint count, int timeout);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] static extern int unlink(string path);

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
        const uint CBAUD = 0x100F, CSIZE = 0x30, CSTOPB = 0x40, PARENB = 0x100, PARODD = 0x200;
        static readonly Dictionary<uint, int> Speeds = new Dictionary<uint, int>
        {
            { 9, 1200 }, { 11, 2400 }, { 12, 4800 }, { 13, 9600 }, { 14, 19200 }, { 15, 38400 },
            { 0x1001, 57600 }, { 0x1002, 115200 }, { 0x1003, 230400 }, { 0x1004, 460800 },
        };

        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "port", "4" }, { "baud", "38400" }, { "parity", "None" }, { "databits", "8" }, { "stopbits", "One" },
                { "address", "1" }, { "model", "EQ-SIM-20-BP" }, { "version", "300" }, { "alarms", "3" },
            };
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-').ToLowerInvariant()] = args[i + 1];
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: ControllerSim [--port 4] [--baud 38400] [--parity None|Odd|Even] [--databits 8] [--stopbits One|Two]\n" +
                    "                     [--address 1,2] [--model EQ-SIM-20-BP] [--version 300] [--alarms 3] [--shortloginfo true]");
                return 2;
            }
            int baud = int.Parse(options["baud"]), dataBits = int.Parse(options["databits"]);
            var parity = (Parity)Enum.Parse(typeof(Parity), options["parity"], true);
            var stopBits = (StopBits)Enum.Parse(typeof(StopBits), options["stopbits"], true);
            ushort version = ushort.Parse(options["version"]);
            string model = options["model"];
            // A parallel-I/O controller below version 200 answers the short log info.
            bool shortLogInfo = options.ContainsKey("shortloginfo") ? bool.Parse(options["shortloginfo"]) : model.EndsWith("-BP") && version < 200;
            var controllers = options["address"].Split(',').Select(a => new Controller(byte.Parse(a), model, version, int.Parse(options["alarms"]), shortLogInfo))
                .ToDictionary(c => c.Address);

            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) return Fail("posix_openpt");
            string slavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // The client end stays open here too, so the master keeps working while the library closes its port.
            int slave = open(slavePath, O_RDWR | O_NOCTTY);
            var termios = new byte[128];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            // The serial-line shim leaves here the c_cflag the client asked for, as a pty keeps no parity or data bits.
            string tmp = Environment.GetEnvironmentVariable("TMPDIR");
            string lineFile = System.IO.Path.Combine(string.IsNullOrEmpty(tmp) ? "/tmp" : tmp, "ptyshim-line-" + slavePath.Substring(slavePath.LastIndexOf('/') + 1));
            System.IO.File.Delete(lineFile);
            string link = "COM" + options["port"];
            unlink(link);
            if (symlink(slavePath, link) != 0) return Fail("symlink " + link);
            Console.CancelKeyPress += (s, e) => unlink(link);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => unlink(link);
            Console.WriteLine("{0} ready: {1} {2},{3},{4},{5}, addresses {6}, model {7}, version {8}", link, slavePath, baud, parity, dataBits, stopBits,
                string.Join(",", controllers.Keys), model, version);
            Console.Out.Flush();

            var buffer = new byte[4096];
            var frame = new List<byte>();
            var fds = new[] { new PollFd { fd = master, events = POLLIN } };
            while (true)
            {
                // A frame ends at a silence on the line, as Modbus RTU frames do.
                fds[0].revents = 0;
                // A frame here ends after a 5 ms pause at any baud rate. Modbus RTU marks the end
                // with 3.5 character times of silence, which is about 4 ms at 9600 baud.
                int ready = poll(fds, 1, frame.Count == 0 ? -1 : 5);
                if (ready > 0)
                {
                    long n = (long)read(master, buffer, (IntPtr)buffer.Length);
                    if (n > 0) frame.AddRange(buffer.Take((int)n));
                    continue;
                }
                if (ready < 0 || frame.Count == 0) continue;
                var received = frame.ToArray();
                frame.Clear();
                Controller controller;
                if (received.Length < 4 || !controllers.TryGetValue(received[0], out controller)) continue;
                if (!Crc(received.Take(received.Length - 2)).SequenceEqual(received.Skip(received.Length - 2))) continue;
                tcgetattr(master, termios);
                uint cflag = System.IO.File.Exists(lineFile) ? uint.Parse(System.IO.File.ReadAllText(lineFile).Trim()) : BitConverter.ToUInt32(termios, 8);
                if (!LineMatches(cflag, baud, parity, dataBits, stopBits)) continue;
                var reply = controller.Answer(received.Take(received.Length - 2).ToArray());
                reply.AddRange(Crc(reply));
                var bytes = reply.ToArray();
                for (int offset = 0; offset < bytes.Length;)
                {
                    long n = (long)write(master, bytes.Skip(offset).ToArray(), (IntPtr)(bytes.Length - offset));
                    if (n <= 0) break;
                    offset += (int)n;
                }
            }
        }

        static bool LineMatches(uint cflag, int baud, Parity parity, int dataBits, StopBits stopBits)
        {
            int speed;
            Speeds.TryGetValue(cflag & CBAUD, out speed);
            var lineParity = (cflag & PARENB) == 0 ? Parity.None : (cflag & PARODD) != 0 ? Parity.Odd : Parity.Even;
            int lineBits = 5 + (int)((cflag & CSIZE) >> 4);
            var lineStop = (cflag & CSTOPB) != 0 ? StopBits.Two : StopBits.One;
            return speed == baud && lineParity == parity && lineBits == dataBits && lineStop == stopBits;
        }

        /// <summary>CRC-16 of Modbus RTU: start 0xFFFF, reflected polynomial 0xA001, low byte first.</summary>
        public static byte[] Crc(IEnumerable<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        static int Fail(string what)
        {
            Console.Error.WriteLine("{0} failed: errno {1}", what, Marshal.GetLastWin32Error());
            return 1;
        }
    }
}
