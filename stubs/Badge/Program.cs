// Stand-in for the badge at the other end of the serial line. It talks on its standard input and
// output, which socat joins to a pseudo-terminal that the program opens as its port:
//
//   socat pty,raw,echo=0,link=COM1 EXEC:"mono Badge.exe --firmware 03.10"
//
// It answers the commands that MainForm sends: the download header (model, firmware, serial number
// and battery from the command line), the boot mode, the code blocks, the boot code start and the
// flash update, when it writes the boot and base code it received to boot.bin and base.bin. It
// prints one line a command on standard error and answers nothing to a block with a bad checksum.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Badge
{
    public static class Program
    {
        private const byte DOWNLOAD_HEADER = 0x01;
        private const byte LOAD_BOOT_CODE = 0x70;
        private const byte EXECUTE_FLASH_UPDATE = 0x71;
        private const byte EXECUTE_BOOT_CODE = 0x72;
        private const byte SET_BOOT_MODE = 0x7b;

        private static readonly byte[] header = new byte[128];
        private static readonly SortedDictionary<int, byte[]> bootCode = new SortedDictionary<int, byte[]>();
        private static readonly SortedDictionary<int, byte[]> baseCode = new SortedDictionary<int, byte[]>();
        private static bool bootCodeRunning;
        private static string outputFolder = ".";

        public static int Main(string[] args)
        {
            string firmware = "03.10";
            string battery = "3.00";
            string serialNumber = "1234567";
            string model = "350";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--firmware": firmware = args[i + 1]; break;
                    case "--battery": battery = args[i + 1]; break;
                    case "--serial": serialNumber = args[i + 1]; break;
                    case "--model": model = args[i + 1]; break;
                    case "--out": outputFolder = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: Badge.exe [--firmware NN.NN] [--battery V.VV] [--serial 7CHARS] [--model 350|352|35X] [--out FOLDER]");
                        return 2;
                }
            }

            // The model is the number 0350 in BCD, low byte first, then the id of the variant.
            header[0] = 0x50;
            header[1] = 0x03;
            header[2] = model == "352" ? (byte)1 : model == "35X" ? (byte)255 : (byte)0;
            string[] version = firmware.Split('.');
            header[3] = byte.Parse(version[0], CultureInfo.InvariantCulture);
            header[4] = byte.Parse(version[1], CultureInfo.InvariantCulture);
            for (int i = 0; i < 7; i++)
            {
                header[10 + i] = i < serialNumber.Length ? (byte)serialNumber[i] : (byte)' ';
            }
            int hundredths = (int)Math.Round(double.Parse(battery, CultureInfo.InvariantCulture) * 100);
            header[80] = (byte)hundredths;
            header[81] = (byte)(hundredths >> 8);

            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            Console.Error.WriteLine("badge: model {0}, firmware {1}, serial number {2}, battery {3} V", model, firmware, serialNumber, battery);

            byte[] block;
            while ((block = ReadBlock(input)) != null)
            {
                byte[] reply = Answer(block);
                if (reply != null)
                {
                    output.Write(reply, 0, reply.Length);
                    output.Flush();
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads up to the next command block: a sync pair, the size in 16-bit words, and the rest.
        /// Returns null at the end of the input.
        /// </summary>
        private static byte[] ReadBlock(Stream input)
        {
            int previous = -1;
            while (true)
            {
                int b = input.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                if ((previous == 0xE8 && b == 0xC6) || (previous == 0xF8 && b == 0xD6))
                {
                    int size = input.ReadByte();
                    if (size < 2)
                    {
                        return null;
                    }
                    byte[] block = new byte[size * 2];
                    block[0] = (byte)previous;
                    block[1] = (byte)b;
                    block[2] = (byte)size;
                    for (int i = 3; i < block.Length; i++)
                    {
                        int next = input.ReadByte();
                        if (next < 0)
                        {
                            return null;
                        }
                        block[i] = (byte)next;
                    }
                    return block;
                }
                previous = b;
            }
        }

        private static byte[] Answer(byte[] block)
        {
            int length = block.Length;
            if (CheckSum(block, length - 2) != block[length - 2] + block[length - 1] * 256)
            {
                Console.Error.WriteLine("bad checksum: no reply");
                return null;
            }

            switch (block[3])
            {
                case DOWNLOAD_HEADER:
                    Console.Error.WriteLine("DOWNLOAD_HEADER");
                    return Reply(block[3], header);

                case SET_BOOT_MODE:
                    Console.Error.WriteLine("SET_BOOT_MODE");
                    bootCodeRunning = false;
                    bootCode.Clear();
                    baseCode.Clear();
                    return Reply(block[3], null);

                case LOAD_BOOT_CODE:
                    int address = block[4] + block[5] * 256;
                    byte[] code = new byte[128];
                    Array.Copy(block, 6, code, 0, code.Length);
                    (bootCodeRunning ? baseCode : bootCode)[address] = code;
                    Console.Error.WriteLine("LOAD_BOOT_CODE {0} 0x{1:X4}", bootCodeRunning ? "base" : "boot", address);
                    return Reply(block[3], null);

                case EXECUTE_BOOT_CODE:
                    Console.Error.WriteLine("EXECUTE_BOOT_CODE 0x{0:X2}{1:X2}", block[5], block[6]);
                    bootCodeRunning = true;
                    return Reply(block[3], null);

                case EXECUTE_FLASH_UPDATE:
                    Console.Error.WriteLine("EXECUTE_FLASH_UPDATE: {0} bytes of boot code, {1} bytes of base code",
                        Save(bootCode, "boot.bin"), Save(baseCode, "base.bin"));
                    return Reply(block[3], null);

                default:
                    Console.Error.WriteLine("command 0x{0:X2}: no reply", block[3]);
                    return null;
            }
        }

        /// <summary>
        /// A reply: the reply sync pair, the size, 0 for no error, the data and the checksum. It is
        /// 134 bytes long with the header and 22 without.
        /// </summary>
        private static byte[] Reply(byte command, byte[] data)
        {
            byte[] reply = new byte[data == null ? 22 : 134];
            reply[0] = 0xD7;
            reply[1] = 0xB5;
            reply[2] = (byte)(reply.Length / 2);
            if (data != null)
            {
                Array.Copy(data, 0, reply, 4, data.Length);
            }
            else
            {
                reply[4] = command;
            }
            int cs = CheckSum(reply, reply.Length - 2);
            reply[reply.Length - 2] = (byte)cs;
            reply[reply.Length - 1] = (byte)(cs >> 8);
            return reply;
        }

        /// <summary>
        /// The two's complement of the sum of the little-endian 16-bit words.
        /// </summary>
        private static int CheckSum(byte[] data, int size)
        {
            int sum = 0;
            for (int i = 0; i + 1 < size; i += 2)
            {
                sum += data[i] + data[i + 1] * 256;
            }
            return (0x10000 - (sum & 0xFFFF)) & 0xFFFF;
        }

        private static int Save(SortedDictionary<int, byte[]> blocks, string name)
        {
            using (FileStream file = File.Create(Path.Combine(outputFolder, name)))
            {
                foreach (byte[] code in blocks.Values)
                {
                    file.Write(code, 0, code.Length);
                }
                return (int)file.Length;
            }
        }
    }
}
