/*
 * Drives the converter window the way a user would: each test gets a fresh temporary folder as its
 * current directory and a shown form, builds a WAV file or a sample kit there, fills the source
 * box, clicks a button, and then checks the bytes written beside the source and the text in the
 * log box. Wav assembles a minimal PCM WAV, WriteKit builds a kit header followed by raw sample
 * bytes, and Padded builds expected outputs zero-filled to a length. Options are set through Check
 * before Press.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The current folder belongs to the whole process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gbpcm.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so the constructor and Dispose bracket each test
    /// with its own folder and form.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Subclassed only to reach the form's protected drag handlers.
        /// </summary>
        class DropForm : Form1
        {
            public DragEventArgs Drop(string path)
            {
                // Offers one file path with Copy allowed and the effect starting at None, so a
                // Copy seen afterwards can only come from the form's handlers.
                var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                OnDragEnter(e);
                OnDragDrop(e);
                return e;
            }
        }

        /// <summary>
        /// Captured before the constructor changes the current folder, so Dispose can put it back.
        /// </summary>
        readonly string oldDir = Directory.GetCurrentDirectory();
        readonly string dir = Path.Combine(Path.GetTempPath(), "gbpcm-" + Guid.NewGuid().ToString("N"));
        readonly DropForm form = new DropForm();

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            // Shown because PerformClick only clicks a button that can be selected, which requires
            // it to be visible.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            // The old folder is restored before the delete, since Windows will not remove a folder
            // that is a process's current directory.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Searches nested containers too; Single throws when the name matches no control or
        /// several, and the cast throws on a wrong type.
        /// </summary>
        T Get<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        void Check(string name, bool on)
        {
            if (Get<ButtonBase>(name) is CheckBox box) box.Checked = on;
            else Get<RadioButton>(name).Checked = on;
        }

        string Log => Get<TextBox>("textBox2").Text;

        string Press(string button, string source)
        {
            Get<TextBox>("textBox1").Text = source;
            Get<Button>(button).PerformClick();
            return Log;
        }

        /// <summary>
        /// Writes a 44-byte header: the RIFF size is 36 plus the data, then a 16-byte fmt chunk and
        /// the data chunk. Byte rate and block align follow from the arguments, e.g. 4096 Hz mono
        /// 8-bit gives 4096 and 1, stereo 16-bit gives 16384 and 4. riff replaces the tag to make a
        /// bad file.
        /// </summary>
        static byte[] Wav(ushort fmtId, ushort channels, uint rate, ushort bits, byte[] data, string riff = "RIFF")
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes(riff)); w.Write(36 + data.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write(fmtId); w.Write(channels); w.Write(rate);
            w.Write(rate * channels * bits / 8); w.Write((ushort)(channels * bits / 8)); w.Write(bits);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(data.Length); w.Write(data);
            return ms.ToArray();
        }

        /// <summary>
        /// Writes relative to the current folder, which is dir, and returns the full path the form
        /// is given; outputs such as snd.pcm are then read from the same folder.
        /// </summary>
        string WriteWav(byte[] wav)
        {
            File.WriteAllBytes("snd.wav", wav);
            return Path.Combine(dir, "snd.wav");
        }

        /// <summary>
        /// Zero-fills head up to length; a head longer than length throws.
        /// </summary>
        static byte[] Padded(int length, params byte[] head) => head.Concat(new byte[length - head.Length]).ToArray();

        // A kit with the given samples one after another from 0x60, each named and flagged.
        string WriteKit(string[] names, byte loopBits, params byte[][] samples)
        {
            // Header layout: two-byte little-endian addresses from 0, three-byte names from 0x22,
            // loop flags at 0x5c.
            var kit = new byte[0x60];
            int addr = 0x4060;
            // Runs one past the last sample to store its end address: lengths 4, 2, 3 give 0x4060,
            // 0x4064, 0x4066 and 0x4069.
            for (int i = 0; i <= samples.Length; i++)
            {
                kit[i * 2] = (byte)addr; kit[i * 2 + 1] = (byte)(addr >> 8);
                if (i < samples.Length) { Encoding.ASCII.GetBytes(names[i]).CopyTo(kit, 0x22 + i * 3); addr += samples[i].Length; }
            }
            kit[0x5c] = loopBits;
            File.WriteAllBytes("kit.kit", kit.Concat(samples.SelectMany(s => s)).ToArray());
            return Path.Combine(dir, "kit.kit");
        }

        [Fact]
        public void OutputWritesPackedPcmAtDefaults()
        {
            // At the defaults every frame is kept: the high nibbles are paired, 0x00,0x10 giving
            // 0x01 and 0x80,0xFF giving 0x8F, and the lone seventh sample fills the high half of
            // 0x70 before zero padding to 16.
            string log = Press("FileOutput", WriteWav(Wav(1, 1, 4096, 8, new byte[] { 0x00, 0x10, 0x80, 0xFF, 0xA0, 0x35, 0x70 })));
            Assert.Equal(Padded(16, 0x01, 0x8F, 0xA3, 0x70), File.ReadAllBytes("snd.pcm"));
            Assert.Contains("Output Size  :16bytes", log);
        }

        [Fact]
        public void OutputStopsAtTheEndOfTheDataChunk()
        {
            // Two source frames make one output; the fifth frame is half a group, and a LIST chunk follows.
            var wav = Wav(1, 1, 8192, 8, new byte[] { 0x80, 0x80, 0xF0, 0xF0, 0x80 }).Concat(Encoding.ASCII.GetBytes("LIST\x04\0\0\0INFO"));
            Press("FileOutput", WriteWav(wav.ToArray()));
            // Only 0x80,0x80 and 0xF0,0xF0 count; the half group and the LIST bytes add nothing.
            Assert.Equal(Padded(16, 0x8F), File.ReadAllBytes("snd.pcm"));
        }

        [Fact]
        public void KitSplitsSamplesAsTheyAre()
        {
            // radioButton5 keeps samples unchanged; loop bits 0x02 mark the second sample, which
            // gets the _Loop suffix.
            Check("radioButton5", true);
            Press("LSDJconv", WriteKit(new[] { "AAA", "BBB", "CCC" }, 0x02, new byte[] { 1, 2, 3, 4 }, new byte[] { 5, 6 }, new byte[] { 7, 8, 9 }));
            Assert.Equal(new[] { "kit_AAA.bin", "kit_BBB_Loop.bin", "kit_CCC.bin" }, Directory.GetFiles(".", "*.bin").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes("kit_AAA.bin"));
            Assert.Equal(new byte[] { 5, 6 }, File.ReadAllBytes("kit_BBB_Loop.bin"));
            Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes("kit_CCC.bin"));
        }

        [Fact]
        public void KitResamplesWithoutAnExtraByte()
        {
            // At the default choice the fourteen bytes 0x00 to 0xDD come out as ten nibbles in
            // five bytes, then zero padding to 16.
            Press("LSDJconv", WriteKit(new[] { "one" }, 0, Enumerable.Range(0, 14).Select(i => (byte)(i * 0x11)).ToArray()));
            Assert.Equal(Padded(16, 0x02, 0x35, 0x67, 0x9A, 0xCD), File.ReadAllBytes("kit_one.bin"));
        }

        [Fact]
        public void DropPutsThePathInTheBox()
        {
            // The path need not exist; only the text box is checked.
            var e = form.Drop("/some/where/a.wav");
            Assert.Equal(DragDropEffects.Copy, e.Effect);
            Assert.Equal("/some/where/a.wav", Get<TextBox>("textBox1").Text);
        }

        [Fact]
        public void PlayDoesNotThrow()
        {
            // Passes as long as no exception escapes the click.
            Press("FilePlay", WriteWav(Wav(1, 1, 4096, 8, new byte[] { 0x80, 0x80 })));
        }

        [Fact]
        public void OptionRules()
        {
            // setBit3 starts disabled and only Hbyte enables it; PCM3bit clears and disables all
            // three boxes, and unticking it re-enables only End00 and align16byte.
            Assert.False(Get<CheckBox>("setBit3").Enabled);
            Check("PCM3bit", true);
            foreach (var name in new[] { "End00", "align16byte", "setBit3" })
            {
                Assert.False(Get<CheckBox>(name).Checked, name);
                Assert.False(Get<CheckBox>(name).Enabled, name);
            }
            Check("PCM3bit", false);
            Assert.True(Get<CheckBox>("End00").Enabled);
            Assert.True(Get<CheckBox>("align16byte").Enabled);
            Assert.False(Get<CheckBox>("setBit3").Enabled);
            Check("Hbyte", true);
            Assert.True(Get<CheckBox>("setBit3").Enabled);
        }

        [Theory]
        [InlineData("RIFX", 1, 8, 4096, "radioButton1", "Invalid file.")]
        [InlineData("RIFF", 2, 8, 4096, "radioButton1", "PCM format data only.")]
        [InlineData("RIFF", 1, 24, 4096, "radioButton1", "8/16 bit only.")]
        [InlineData("RIFF", 1, 8, 4096, "radioButton2", "no support up sampling.")]
        [InlineData("RIFF", 1, 8, 96000, "radioButton5", "Sample rate too high.")]
        public void OutputRejects(string riff, int fmtId, int bits, int rate, string choice, string message)
        {
            // Each row breaks one rule: a wrong RIFF tag, format 2, 24 bits, radioButton2 on a
            // 4096 Hz source, or 96 kHz with radioButton5. The log then holds only the error and
            // no snd.pcm appears.
            Check(choice, true);
            string log = Press("FileOutput", WriteWav(Wav((ushort)fmtId, 1, (uint)rate, (ushort)bits, new byte[12], riff)));
            Assert.Equal("error.\r\n" + message, log);
            Assert.False(File.Exists("snd.pcm"));
        }

        [Fact]
        public void OutputOneSamplePerByteWithBit3AndEndSign()
        {
            // One sample per byte: each high nibble stays high and bit 3 adds 0x08, so 0xA0
            // becomes 0xA8 and 0x35 becomes 0x38; End00 appends 0x00, and with align16byte off
            // nothing is padded.
            Check("Hbyte", true);
            Check("setBit3", true);
            Check("End00", true);
            Check("align16byte", false);
            Press("FileOutput", WriteWav(Wav(1, 1, 4096, 8, new byte[] { 0x00, 0xA0, 0x35 })));
            Assert.Equal(new byte[] { 0x08, 0xA8, 0x38, 0x00 }, File.ReadAllBytes("snd.pcm"));
        }

        [Fact]
        public void Output3BitEndsWithFF()
        {
            // Three samples give three bytes plus the 0xFF end; PCM3bit turns 16-byte alignment
            // off, so there is no padding.
            Check("PCM3bit", true);
            Press("FileOutput", WriteWav(Wav(1, 1, 4096, 8, new byte[] { 0xF0, 0x80, 0x20 })));
            Assert.Equal(new byte[] { 0x74, 0x10, 0xFF }, File.ReadAllBytes("snd.pcm"));
        }

        [Fact]
        public void Output16BitStereoAveragesChannels()
        {
            // Frames average to 0, 32767, -32768 and -1000, giving nibbles 8, F, 0 and 7; the last
            // frame's 1000 and -3000 meet at -1000, just under the midpoint.
            var frames = new short[] { 0, 0, 32767, 32767, -32768, -32768, 1000, -3000 };
            Press("FileOutput", WriteWav(Wav(1, 2, 4096, 16, frames.SelectMany(BitConverter.GetBytes).ToArray())));
            Assert.Equal(Padded(16, 0x8F, 0x07), File.ReadAllBytes("snd.pcm"));
        }
    }
}
