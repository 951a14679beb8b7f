/*
 * Drives the program end to end through its window, one user task per test. Each test prepares a
 * SettingsFolder and, where a badge is needed, a Line. It then starts the program with
 * command-line switches, clicks controls or menu entries, and answers message boxes in the order
 * the program raises them. Finally it checks the window, the settings left behind and the files
 * the line received. Forms are touched only through Invoke, program.Ui or program.FromMessageLoop,
 * because they run on a thread other than the test's. Wait.Until and Wait.For poll, since the
 * program reacts to a click asynchronously.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dBadgeFirmwareUpgrade.HelpModel;
using dBadgeFirmwareUpgrade.SerialPortModel;
using dBadgeFirmwareUpgrade.Strings;
using Xunit;

namespace dBadgeFirmwareUpgrade.Tests
{
    /// <summary>
    /// One test for each thing a user does with the program, each run through the program as its
    /// users start it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Walks the whole control tree depth first, yielding each control before its own children,
        /// so controls nested in panels of a dialog are found too.
        /// </summary>
        private static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        [Fact]
        public void StartWritesTheSettingsFromTheDefaultAndShowsTheWindow()
        {
            using (SettingsFolder settings = new SettingsFolder())
            using (RunningProgram program = new RunningProgram(settings.Switch))
            {
                // The default port setting asks for the IR adapter, which is not here.
                Assert.Equal(SRGeneral.USBNotFound, RunningProgram.Answer(DialogResult.OK));

                // The version entry matches the "1" that the other tests pass first to
                // settings.Write.
                Assert.Equal("1", settings.Read("thisFile", "version"));
                // The ribbon stub is a MenuStrip with one ToolStripMenuItem per page. The icon and
                // caption are ToolStripLabels, so OfType keeps only the page menus.
                string[] pages = program.Ui(() => program.Form.Controls.OfType<MenuStrip>().Single().Items.OfType<ToolStripMenuItem>().Select(m => m.Text).ToArray());
                Assert.Equal(new[] { "Application", "Instrument" }, pages);
                Assert.Equal(SRGeneral.SelectImagePath, program.Field<Control>("imageFilePath").Text);
                // The button's state is set when the form goes idle.
                Wait.Until(() => !program.Field<Control>("performUpgrade").Enabled, "Perform upgrade to be disabled", 5);
            }
        }

        [Fact]
        public void SwitchesPickTheSettingsFolderAndTheCulture()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                // Entries are written as "section/key=value". This port setting is read back below
                // as two parts, port name and flag.
                settings.Write("1", "communications/settings=COM1,N");
                using (RunningProgram program = new RunningProgram(settings.Switch, "/language:de-DE"))
                {
                    Assert.Equal(new[] { "COM1", "N" }, program.Form.Port.CommunicationSettings);
                    // Culture belongs to a thread, so it is read on the program's message-loop
                    // thread; the test thread would report its own culture.
                    Assert.Equal("de-DE de-DE", program.FromMessageLoop(() => Thread.CurrentThread.CurrentCulture.Name + " " + Thread.CurrentThread.CurrentUICulture.Name));
                }
            }
        }

        [Fact]
        public void TheChosenImageShowsAndIsSavedForTheNextStart()
        {
            // A silent line is one where no badge answers, as the cancel test below relies on.
            using (Line line = Line.Silent())
            using (SettingsFolder settings = new SettingsFolder())
            {
                FirmwareImage image = new FirmwareImage(line.Folder);
                settings.Write("1", "communications/settings=COM1,N");
                using (RunningProgram program = new RunningProgram(settings.Switch))
                {
                    program.Click("browseImageFilePath");
                    // The file dialog is taken as the first loaded open form that is not the main
                    // window.
                    Form dialog = Wait.For(() => RunningProgram.OpenForms().FirstOrDefault(f => RunningProgram.Loaded(f) && !(f is MainForm)), "the file dialog");
                    dialog.Invoke((MethodInvoker)(() =>
                    {
                        // The exact type test leaves out subclasses such as ComboBoxEdit. The
                        // file-type box is the one listing the text before the first '|' of the
                        // filter, so a filter "Bin|*.bin" would give "Bin". The other plain combo
                        // box takes the file name.
                        ComboBox[] boxes = Controls(dialog).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ToArray();
                        ComboBox fileType = boxes.Single(c => c.Items.Cast<object>().Any(i => i.ToString() == SRGeneral.BinFilter.Split('|')[0]));
                        boxes.Single(c => c != fileType).Text = image.Path;
                        // The "&" is stripped because a button caption may carry a mnemonic
                        // marker. The English "Open" means the dialog must show English text.
                        Controls(dialog).OfType<Button>().Single(b => b.Text.Replace("&", "") == "Open").PerformClick();
                    }));

                    Wait.Until(() => program.Field<Control>("performUpgrade").Enabled, "Perform upgrade to be enabled");
                    Assert.Equal(image.Path, program.Field<string>("ImageFilePathText"));
                    Assert.Equal(image.Path, program.Field<Control>("imageFilePath").Text);
                }
                // This is read after the program has ended, because settings are written when it
                // ends, as the Exit test also shows.
                Assert.Equal(image.Path, settings.Read("mainForm", "path"));

                // A second start must pick up the saved path without any file dialog.
                using (RunningProgram program = new RunningProgram(settings.Switch))
                {
                    Assert.Equal(image.Path, program.Field<string>("ImageFilePathText"));
                }
            }
        }

        [Fact]
        public void UpgradeSendsTheImageToTheBadge()
        {
            using (Line line = new Line("--firmware", "03.10"))
            using (SettingsFolder settings = new SettingsFolder())
            {
                FirmwareImage image = new FirmwareImage(line.Folder);
                // settings.Write takes the version first and then any number of entries.
                settings.Write("1", line.Settings, "mainForm/path=" + image.Path);
                using (RunningProgram program = new RunningProgram(settings.Switch))
                {
                    program.Click("performUpgrade");
                    // Answers must be given in the order the program asks: first the firmware
                    // question, then the instruction about the LED.
                    Assert.Equal(SRGeneral.NewerFirmwareQuestion, RunningProgram.Answer(DialogResult.Yes));
                    Assert.Equal(SRGeneral.BlueLED, RunningProgram.Answer(DialogResult.OK));

                    string[] history = program.WaitForHistory(SRGeneral.UpgradeSuccess);
                    // The history must match exactly and in order, so a step that is missing,
                    // repeated or reordered fails the test.
                    Assert.Equal(new[] { SRGeneral.CheckingImageFile, SRGeneral.LookingForDBadge, SRGeneral.SendingStartBootstrap, SRGeneral.SendingBootCode, SRGeneral.ExecutingBootCode, SRGeneral.SendingBaseCode, SRGeneral.Eeprom2Flash, SRGeneral.UpgradeSuccess }, history);
                    // After success the progress value equals the bar's Maximum, that is, 100
                    // percent.
                    Assert.Equal(program.Field<DevExpress.XtraEditors.Repository.RepositoryItemProgressBar>("statusBarProgressBar").Maximum, program.Field<DevExpress.XtraBars.BarEditItem>("statusBarProgress").EditValue);
                }
                // The line stores what it received in boot.bin and base.bin in its folder, and
                // both are compared byte for byte with the image's parts.
                Assert.Equal(image.Boot, File.ReadAllBytes(Path.Combine(line.Folder, "boot.bin")));
                Assert.Equal(image.Base, File.ReadAllBytes(Path.Combine(line.Folder, "base.bin")));
            }
        }

        [Fact]
        public void CancelStopsTheBootstrapRetries()
        {
            using (Line line = Line.Silent())
            using (SettingsFolder settings = new SettingsFolder())
            {
                FirmwareImage image = new FirmwareImage(line.Folder);
                settings.Write("1", line.Settings, "mainForm/path=" + image.Path);
                using (RunningProgram program = new RunningProgram(settings.Switch, "/engineering"))
                {
                    program.Click("performUpgrade");
                    // No badge answers, so its firmware is unknown; the engineering switch goes on.
                    Assert.Equal(SRGeneral.UnknownFirmwareQuestion, RunningProgram.Answer(DialogResult.Yes));
                    Wait.Until(() => program.History.Last() == SRGeneral.SendingStartBootstrap, "the bootstrap");
                    // The only ToolStripButton on the status strip is the cancel item, since the
                    // progress item is a ToolStripProgressBar. Available is read rather than
                    // Visible, because Visible also turns false when the strip itself is not
                    // shown.
                    Assert.True(program.Ui(() => program.Form.Controls.OfType<StatusStrip>().Single().Items.OfType<ToolStripButton>().Single().Available));

                    program.Click(form => form.Controls.OfType<StatusStrip>().Single().Items.OfType<ToolStripButton>().Single());
                    // Cancelling asks two questions in turn, and both must be answered Yes before
                    // the upgrade fails.
                    Assert.Equal(SRGeneral.CancelAreYouSureQuestion, RunningProgram.Answer(DialogResult.Yes));
                    Assert.Equal(SRGeneral.CancelUpgradeQuestion, RunningProgram.Answer(DialogResult.Yes));
                    program.WaitForHistory(SRGeneral.UpgradeFail);
                }
            }
        }

        [Fact]
        public void CommunicationOptionsApplyOnOkOnly()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                settings.Write("1", "communications/settings=COM1,N");
                using (RunningProgram program = new RunningProgram(settings.Switch))
                {
                    program.ClickMenu("Instrument", "Options", "Communication");
                    SerialOptionForm dialog = RunningProgram.WaitForForm<SerialOptionForm>();
                    // The whole block runs on the dialog's thread, and Invoke returns the answer
                    // as an object. The test records whether the machine has any serial port,
                    // because the expected port name depends on it.
                    bool portsListed = (bool)dialog.Invoke((System.Func<bool>)(() =>
                    {
                        Assert.False(Reflect.Get<CheckBox>(dialog, "autoDetect").Checked);
                        Reflect.Get<DevExpress.XtraEditors.ComboBoxEdit>(dialog, "serialPorts").EditValue = "COM7";
                        Reflect.Get<Button>(dialog, "ok").PerformClick();
                        return Reflect.Get<ComboBox>(dialog, "serialPorts").Items.Count > 0;
                    }));
                    // With no serial port on the machine the dialog keeps the old name.
                    Wait.Until(() => program.Ui(() => program.Form.Port.PortName) == (portsListed ? "COM7" : "COM1"), "the port to change");

                    program.ClickMenu("Instrument", "Options", "Communication");
                    dialog = RunningProgram.WaitForForm<SerialOptionForm>();
                    dialog.Invoke((MethodInvoker)(() =>
                    {
                        Reflect.Get<DevExpress.XtraEditors.ComboBoxEdit>(dialog, "serialPorts").EditValue = "COM9";
                        // Both the port and auto-detect are changed before Cancel, so any leak of
                        // either into the port would show in the check below.
                        Reflect.Get<CheckBox>(dialog, "autoDetect").Checked = true;
                        Reflect.Get<Button>(dialog, "cancel").PerformClick();
                    }));
                    Wait.Until(() => !dialog.Visible, "the dialog to close");
                    Assert.Equal(new[] { portsListed ? "COM7" : "COM1", "N" }, program.Ui(() => program.Form.Port.CommunicationSettings));
                }
            }
        }

        [Fact]
        public void AboutShowsTheProductPartNumberAndVersion()
        {
            using (SettingsFolder settings = new SettingsFolder())
            {
                settings.Write("1", "communications/settings=COM1,N");
                using (RunningProgram program = new RunningProgram(settings.Switch))
                {
                    program.ClickMenu("Application", "Help", "About");
                    AboutForm about = RunningProgram.WaitForForm<AboutForm>();
                    // Each row of the about list becomes "caption=value", where SubItems[1] is the
                    // second column.
                    string[] rows = (string[])about.Invoke((System.Func<string[]>)(() =>
                        Reflect.Get<ListView>(about, "infoList").Items.Cast<ListViewItem>().Select(r => r.Text + "=" + r.SubItems[1].Text).ToArray()));
                    Assert.Equal(new[] { "Application=dBadgeFirmwareUpgrade", "Part number=193255A", "Version=193.255-01.06" }, rows);
                    about.Invoke((MethodInvoker)(() => Reflect.Get<Button>(about, "ok").PerformClick()));
                    Wait.Until(() => !about.Visible, "About to close");
                }
            }
        }

        [Fact]
        public void ExitClosesTheWindowAndWritesTheSettings()
        {
            using (SettingsFolder settings = new SettingsFolder())
            using (RunningProgram program = new RunningProgram(settings.Switch))
            {
                // With default settings the missing IR adapter box must be dismissed first, as in
                // the first test.
                RunningProgram.Answer(DialogResult.OK);
                // Nothing is written before exit, so the entry is still absent here.
                Assert.Null(settings.Read("communications", "settings"));

                program.ClickMenu("Application", "File", "Exit");
                Wait.Until(() => program.Ended, "the program to end");
                // On exit the default port setting is written, here "COM1,Y".
                Assert.Equal("COM1,Y", settings.Read("communications", "settings"));
            }
        }

        [Fact]
        public void ReadsTheBadgesHeader()
        {
            using (Line line = new Line("--serial", "AB12345", "--model", "352", "--firmware", "02.07", "--battery", "2.45"))
            using (MainForm form = UiThread.Run(() => new MainForm()).Result)
            {
                // Points the form's port at the line's port, with the "N" flag.
                form.Port.CommunicationSettings = new[] { line.Port, "N" };
                Assert.Equal("AB12345", form.ReadSerialNumber());
                Assert.Equal("352", form.ReadModel());
                Assert.Equal("02.07", form.ReadFirmware());
                // The voltage is compared exactly, so 2.45 must come back as the same double the
                // line was given.
                Assert.Equal(2.45, form.ReadBatteryVoltage());
            }
        }
    }
}
