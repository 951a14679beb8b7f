/*
 * Pins down the rules beneath the upgrade program: command-line switches, settings-file versions,
 * image checks, the reply-block and checksum protocol, version comparison, upgrade runs that stop
 * early, BCD conversion, rounding and the serial port. CommandLine and IniFile keep static state,
 * so a test that uses settings first processes its own folder switch and then calls
 * IniFile.Initialise, in that order. Forms are built through UiThread.Run, and private members are
 * reached through Reflect. Whole program runs go through RunningProgram, which answers the message
 * boxes and waits for a given history line.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dBadgeFirmwareUpgrade.CommandLineModel;
using dBadgeFirmwareUpgrade.ConversionModel;
using dBadgeFirmwareUpgrade.IniFileModel;
using dBadgeFirmwareUpgrade.SerialPortModel;
using dBadgeFirmwareUpgrade.Strings;
using Xunit;

namespace dBadgeFirmwareUpgrade.Tests
{
    /// <summary>
    /// The rules, branches and error paths beneath what the program does for its users.
    /// </summary>
    public class RuleTests
    {
        #region command line

        /// <summary>
        /// A later switch with the same key wins regardless of case, and a value is split only at
        /// its first colon. A bare "/" or "/:x" gives no key, and arguments without a leading slash
        /// are not switches.
        /// </summary>
        [Theory]
        [InlineData(new[] { "/engineering" }, "engineering", "")]
        [InlineData(new[] { "/env:a", "/ENV:b" }, "env", "b")]
        [InlineData(new[] { "/env:a:b" }, "env", "a:b")]
        [InlineData(new[] { "/", "/:x" }, "", null)]
        [InlineData(new[] { "image.bin", "env:x" }, "env", null)]
        public void CommandLineKeepsTheLastValueOfEachSwitch(string[] args, string key, string value)
        {
            // Other cases set env, so the null expected in the last case holds only if Process
            // drops switches left by an earlier call.
            CommandLine.Process(args);
            Assert.Equal(value, CommandLine.GetParameter(key));
            // A bare switch gives an empty string, not null, so it still counts as present.
            Assert.Equal(value != null, CommandLine.ParameterExists(key));
        }

        [Fact]
        public void ABadLanguageIsReportedAndTheCultureKept()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                // The first argument of Write is the file's version, and the entries follow it as
                // section/key=value.
                settings.Write("1", "communications/settings=COM1,N");
                // The culture is read on the UI thread before the program starts, so the running
                // program's culture can be compared with it.
                string culture = UiThread.Run(() => System.Threading.Thread.CurrentThread.CurrentCulture.Name).Result;
                using (RunningProgram program = new RunningProgram(settings.Switch, "/language:xx-NOPE"))
                {
                    // Answer returns the text of the shown message box and dismisses it with OK.
                    // The text must be the bad-language message naming the rejected culture.
                    Assert.Equal(SRGeneral.BadLanguage("xx-NOPE"), RunningProgram.Answer(DialogResult.OK));
                    Assert.Contains("xx-NOPE", SRGeneral.BadLanguage("xx-NOPE"));
                    Assert.Equal(culture, program.FromMessageLoop(() => System.Threading.Thread.CurrentThread.CurrentCulture.Name));
                }
            }
        }

        #endregion

        #region settings file

        /// <summary>
        /// Processes only the folder switch, then returns every message shown during
        /// IniFile.Initialise, each of them answered.
        /// </summary>
        private static string[] Initialise(SettingsFolder settings)
        {
            CommandLine.Process(new[] { settings.Switch });
            return RunningProgram.AnsweringMessages(IniFile.Initialise);
        }

        [Fact]
        public void ASettingsFileWithoutVersionIsNotUsed()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                // A null version writes a file with no version entry at all.
                settings.Write(null, "mainForm/path=image.bin");
                Assert.Equal(new[] { SRGeneral.ErrorBadIniVersion }, Initialise(settings));
                // A rejected file's values are ignored, so the caller's default comes back.
                Assert.Equal("default", IniFile.ReadString("mainForm", "path", "default"));
                Assert.True(IniFile.Write());
                // Write reports success, yet the file still has no version entry, so the rejected
                // file was not replaced.
                Assert.Null(settings.Read("thisFile", "version"));
            }
        }

        [Fact]
        public void ASettingsFileOfALaterVersionIsNotUsed()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                // Version 2 is later than the 1 the other tests accept.
                settings.Write("2", "mainForm/path=image.bin");
                Assert.Equal(new[] { SRGeneral.ErrorLaterIniVersion }, Initialise(settings));
                Assert.Equal("default", IniFile.ReadString("mainForm", "path", "default"));
            }
        }

        [Fact]
        public void AMalformedSettingsFileIsNeitherUsedNorOverwritten()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                Directory.CreateDirectory(settings.Folder);
                File.WriteAllText(settings.File, "<settings><section");
                // As at a new start, no settings file has been accepted yet.
                Reflect.Set(typeof(IniFile), "initialised", false);
                // The unparsable file yields exactly one message.
                Assert.Single(Initialise(settings));

                IniFile.WriteString("mainForm", "path", "image.bin");
                // Write reports success, but the malformed text must survive unchanged.
                Assert.True(IniFile.Write());
                Assert.Equal("<settings><section", File.ReadAllText(settings.File));
            }
        }

        [Fact]
        public void AnEmptyValueReadsBackEmpty()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                // A version with no entries is accepted without any message.
                settings.Write("1");
                Assert.Empty(Initialise(settings));
                IniFile.WriteString("mainForm", "path", string.Empty);
                Assert.True(IniFile.Write());

                // Initialising again rereads the saved file. A stored empty string must differ
                // from a missing key, so the default is not returned.
                Assert.Empty(Initialise(settings));
                Assert.Equal(string.Empty, IniFile.ReadString("mainForm", "path", "default"));
            }
        }

        #endregion

        #region image file

        /// <summary>
        /// Only the first line "0350,V 3.12" with no checksum error and no cut-off passes. Changing
        /// the id, dropping the dot in the version, a checksum error of 1 or a cut-off of 2 each
        /// makes CheckFile return false.
        /// </summary>
        [Theory]
        [InlineData("0350,V 3.12", 0, 0, true)]
        [InlineData("0351,V 3.12", 0, 0, false)]
        [InlineData("0350,V 312", 0, 0, false)]
        [InlineData("0350,V 3.12", 1, 0, false)]
        [InlineData("0350,V 3.12", 0, 2, false)]
        public void CheckFileTakesOnlyA0350ImageWhoseChecksumIsZero(string firstLine, int checksumError, int cutOff, bool valid)
        {
            using (Line line = Line.Silent())
            using (MainForm form = UiThread.Run(() => new MainForm()).Result)
            {
                FirmwareImage image = new FirmwareImage(line.Folder, firstLine, checksumError, cutOff);
                // CheckFile is private, so it is called through Reflect with the image's path.
                Assert.Equal(valid, Reflect.Call(form, "CheckFile", image.Path));
            }
        }

        #endregion

        #region protocol

        [Fact]
        public void CalcCheckSumIsTheComplementOfTheSumOfTheWords()
        {
            // Bytes 34 12 01 00 are read as words 0x1234 and 0x0001, which sum to 0x1235. The
            // result, 0x10000 - 0x1235 = 0xEDCB, is the two's complement of the sum.
            Assert.Equal(0xEDCB, MainForm.CalcCheckSum(new byte[] { 0x34, 0x12, 0x01, 0x00 }, 4));
            Assert.Equal(0, MainForm.CalcCheckSum(new byte[4], 4));
            // A length past the end of the buffer gives 0 rather than an exception.
            Assert.Equal(0, MainForm.CalcCheckSum(new byte[] { 0x34, 0x12 }, 4));
        }

        /// <summary>
        /// Each case breaks one rule: a null reply, 21 bytes (one short of the 22 accepted), a zero
        /// at byte 0 or byte 1, an unwritten checksum, or a nonzero byte 3. 0xE7 at byte 0 and 0xC5
        /// at byte 1 are still accepted, as is a 134-byte reply.
        /// </summary>
        [Theory]
        [InlineData(-1, 0, 0, MainForm.ReceiveError.NULL_BLOCK)]
        [InlineData(21, 0, 0, MainForm.ReceiveError.BLOCK_LENGTH)]
        [InlineData(22, 0, 0x00, MainForm.ReceiveError.FIRST_SYNC)]
        [InlineData(22, 1, 0x00, MainForm.ReceiveError.SECOND_SYNC)]
        [InlineData(22, 20, 0x00, MainForm.ReceiveError.CHECKSUM)]
        [InlineData(22, 3, 0x01, MainForm.ReceiveError.ERROR_BYTE)]
        [InlineData(22, 0, 0xE7, MainForm.ReceiveError.NONE)]
        [InlineData(134, 1, 0xC5, MainForm.ReceiveError.NONE)]
        public void CheckReplyBlockFindsEachFault(int length, int index, int value, MainForm.ReceiveError error)
        {
            // A negative length leaves the reply null.
            byte[] reply = null;
            if (length > 0)
            {
                reply = new byte[length];
                reply[0] = 0xD7;
                reply[1] = 0xB5;
                reply[10] = 0x42;
                reply[index] = (byte)value;
                // With index 20 the checksum bytes stay zero, so the stored checksum cannot match
                // the nonzero sum over D7, B5 and 42.
                if (index != 20)
                {
                    // The checksum covers all but the last two bytes and is stored low byte first.
                    ushort cs = MainForm.CalcCheckSum(reply, length - 2);
                    reply[length - 2] = (byte)cs;
                    reply[length - 1] = (byte)(cs >> 8);
                }
            }
            using (MainForm form = UiThread.Run(() => new MainForm()).Result)
            {
                Assert.Equal(error, form.CheckReplyBlock(reply));
            }
        }

        /// <summary>
        /// The result describes the image relative to the badge: a badge at 03.10 and an image at
        /// 03.12 give NEWER. A null badge version or an unparsable image version gives UNKNOWN.
        /// </summary>
        [Theory]
        [InlineData("03.10", "03.12", MainForm.EFirmwareCompareResult.NEWER)]
        [InlineData("03.12", "03.12", MainForm.EFirmwareCompareResult.SAME)]
        [InlineData("03.12", "03.09", MainForm.EFirmwareCompareResult.OLDER)]
        [InlineData(null, "03.12", MainForm.EFirmwareCompareResult.UNKNOWN)]
        [InlineData("03.10", "XXX.XX-XX", MainForm.EFirmwareCompareResult.UNKNOWN)]
        public void CompareVersionComparesTheImageWithTheBadge(string badge, string image, MainForm.EFirmwareCompareResult result)
        {
            using (MainForm form = UiThread.Run(() => new MainForm()).Result)
            {
                form.CurrentFirmware = badge;
                // imageFileVersion and CompareVersion are private, so they are set and read
                // through Reflect.
                Reflect.Set(form, "imageFileVersion", image);
                Assert.Equal(result, Reflect.Get<MainForm.EFirmwareCompareResult>(form, "CompareVersion"));
            }
        }

        [Theory]
        [InlineData("350")]
        [InlineData("35X")]
        public void ReadModelTellsTheVariantById(string model)
        {
            // The Line is started with a --model argument, and ReadModel must return the same
            // text.
            using (Line line = new Line("--model", model))
            using (MainForm form = UiThread.Run(() => new MainForm()).Result)
            {
                // Communication settings are the port name followed by "N".
                form.Port.CommunicationSettings = new[] { line.Port, "N" };
                Assert.Equal(model, form.ReadModel());
            }
        }

        #endregion

        #region upgrade branches

        /// <summary>
        /// Runs an upgrade against the given port, answering the firmware question if one comes,
        /// until the history ends in the given line.
        /// </summary>
        private static void Upgrade(Line line, string port, int checksumError, DialogResult answer, string lastLine, string question = SRGeneral.Keys.NewerFirmwareQuestion)
        {
            // Writes version 1, the port and the image path, so the program finds both at start.
            using (SettingsFolder settings = new SettingsFolder())
            {
                FirmwareImage image = new FirmwareImage(line.Folder, checksumError: checksumError);
                settings.Write("1", "communications/settings=" + port + ",N", "mainForm/path=" + image.Path);
                using (RunningProgram program = new RunningProgram(settings.Switch))
                {
                    program.Click("performUpgrade");
                    // None means no question may appear before the history ends.
                    if (answer != DialogResult.None)
                    {
                        // The shown question must be the text of the given key's string.
                        Assert.Equal(SRGeneral.Keys.GetString(question), RunningProgram.Answer(answer));
                    }
                    program.WaitForHistory(lastLine);
                }
            }
        }

        [Fact]
        public void ALowBatteryStopsTheUpgrade()
        {
            // 2.09 is below the 2.1 named in the expected message.
            using (Line line = new Line("--battery", "2.09"))
            {
                // The firmware question is answered Yes before the battery message ends the
                // history.
                Upgrade(line, line.Port, 0, DialogResult.Yes, SRGeneral.BatteryTooLow(2.1));
                // No boot.bin appears in the line's folder.
                Assert.False(File.Exists(Path.Combine(line.Folder, "boot.bin")));
            }
        }

        [Theory]
        [InlineData("03.12", SRGeneral.Keys.SameFirmwareQuestion)]
        [InlineData("03.20", SRGeneral.Keys.OlderFirmwareQuestion)]
        public void NoToTheFirmwareQuestionStopsTheUpgrade(string firmware, string question)
        {
            // 03.12 matches the image's version and gives the same-firmware question, while 03.20
            // gives the older-firmware question.
            using (Line line = new Line("--firmware", firmware))
            {
                Upgrade(line, line.Port, 0, DialogResult.No, SRGeneral.AbortedByUser, question);
            }
        }

        [Fact]
        public void WithoutABadgeNothingIsSent()
        {
            using (Line line = Line.Silent())
            {
                // The port path names a file that does not exist, so no badge is found and no
                // question is asked.
                Upgrade(line, Path.Combine(line.Folder, "none"), 0, DialogResult.None, SRGeneral.DBadgeNotFound);
            }
        }

        [Fact]
        public void ACorruptImageIsNotSent()
        {
            using (Line line = new Line())
            {
                // A checksum error of 1 ends the run at the corrupt-image message, before any
                // question.
                Upgrade(line, line.Port, 1, DialogResult.None, SRGeneral.ImageFileCorrupt);
            }
        }

        #endregion

        #region conversion

        /// <summary>
        /// Nibbles 0, 1, 2, 3 give "123" when the first nibble is skipped and "012" when it is
        /// kept. Nibbles 1, D, 2, F give "1=2": D shows as '=' and F adds nothing.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x01, 0x23 }, 3, true, "123")]
        [InlineData(new byte[] { 0x01, 0x23 }, 3, false, "012")]
        [InlineData(new byte[] { 0x1D, 0x2F }, 4, true, "1=2")]
        public void BCD2StrReadsTwoDigitsAByte(byte[] bytes, int length, bool padLeft, string text)
        {
            Assert.Equal(text, Conversion.BCD2Str(bytes, 0, length, padLeft));
        }

        [Fact]
        public void RoundingTakesHalvesAwayFromZero()
        {
            // Halves go away from zero: -1.5 gives -2, -1.25 gives -1.3 and 0.125 gives 0.13.
            // RoundToPointFive goes to the nearest half, so 1.4 gives 1 and 2.7 gives 3.
            Assert.Equal(-2, Conversion.RoundToOne(-1.5));
            Assert.Equal(-1, Conversion.RoundToOne(-1.49));
            Assert.Equal(1.5, Conversion.RoundToPointFive(1.5));
            Assert.Equal(1, Conversion.RoundToPointFive(1.4));
            Assert.Equal(3, Conversion.RoundToPointFive(2.7));
            Assert.Equal(-1.3, Conversion.RoundToPointOne(-1.25));
            Assert.Equal(0.13, Conversion.RoundToPointZeroOne(0.125));
        }

        #endregion

        #region serial port

        [Fact]
        public void TheSerialPortClosesAtTheLastClose()
        {
            using (Line line = Line.Silent())
            {
                SerialPort port = new SerialPort();
                port.CommunicationSettings = new[] { line.Port, "N" };
                // Each Open is counted, and only the Close that brings the count to zero closes
                // the port.
                Assert.True(port.Open());
                Assert.True(port.Open());
                port.Close();
                Assert.True(port.IsOpen);
                port.Close();
                Assert.False(port.IsOpen);
                // An extra Close on a closed port does no harm, and the next Open still succeeds.
                port.Close();
                Assert.True(port.Open());
                port.Close();
                Assert.False(port.IsOpen);

                // A port name that does not exist makes Open return false.
                port.CommunicationSettings = new[] { Path.Combine(line.Folder, "none"), "N" };
                Assert.False(port.Open());
            }
        }

        [Fact]
        public void PortsSortByNumber()
        {
            // A name without a number sorts first. COM10 sorts after COM9 by its number, which a
            // plain text order would not do.
            ArrayList ports = new ArrayList { "COM10", "COM9", "COM1", "X" };
            ports.Sort(SerialPort.ComSortAscendingComparer());
            Assert.Equal(new object[] { "X", "COM1", "COM9", "COM10" }, ports.ToArray());
        }

        #endregion
    }
}
