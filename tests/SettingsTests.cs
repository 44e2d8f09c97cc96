/*
 * Checks how settings.ini is created, updated line by line and read back by the form's constructor
 * and by Startup. Every test starts by deleting the file, and the assembly attribute turns off
 * parallel runs because these and the device tests share that file and static device values.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LI_Communicator.Tests
{
    public class SettingsTests
    {
        private readonly string ini = Path.Combine(Application.StartupPath, "settings.ini");

        public SettingsTests() { File.Delete(ini); }

        [Fact]
        public void FirstStartWritesTheDefaults()
        {
            // Constructing the form alone creates the file with its four default lines.
            new LI_Communicator().Dispose();
            Assert.Equal(new[] { "firmwarePath=", "voicePath=", "comPort=", "useStatic=N" }, File.ReadAllLines(ini));
        }

        [Fact]
        public void ChoicesInTheFormAreReadBackAndShownAtNextStart()
        {
            using (LI_Communicator form = new LI_Communicator())
            {
                form.tb_Firmware.Text = "/media/fw.bin";
                form.tb_Voice.Text = "/media/voice.bin";
                form.chk_Static.Checked = true;
            }
            // Reading after the form is disposed shows each change was written at once by its
            // handler.
            Startup read = new Startup(Application.StartupPath);
            Assert.Equal(new[] { "/media/fw.bin", "/media/voice.bin", "Y" }, new[] { read.firmwarePath, read.voicePath, read.useStaticChecked });
            using (LI_Communicator form = new LI_Communicator())
            {
                Assert.Equal(new[] { "/media/fw.bin", "/media/voice.bin" }, new[] { form.tb_Firmware.Text, form.tb_Voice.Text });
                Assert.True(form.chk_Static.Checked);
            }
        }

        [Fact]
        public void StoringThePortChangesOnlyTheComPortLine()
        {
            new Startup(Application.StartupPath);
            new Startup("/x/fw.bin", "/x/voice.bin", "Y", Application.StartupPath);
            // The two-argument form replaces the comPort line and leaves the other three as the
            // call above wrote them.
            new Startup("/dev/ttyUSB9", Application.StartupPath);
            Assert.Equal(new[] { "firmwarePath=/x/fw.bin", "voicePath=/x/voice.bin", "comPort=/dev/ttyUSB9", "useStatic=Y" }, File.ReadAllLines(ini));
        }
    }
}
