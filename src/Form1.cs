/*
 * Converts the audio data of a PCM WAV file into a file of 4-bit samples, and splits a .kit file
 * into separate .bin sample files. Settings live in the form's controls, and Convert and
 * LSDJconv_Click read them at the moment they run; the check-box handlers keep clashing options
 * from being set together. Convert parses the RIFF header, averages channels to mono, resamples,
 * limits each sample to 0..15, then packs one or two samples per byte and pads the end.
 * SampleRateConv does a similar averaging resample on data already packed as nibbles. Results and
 * errors go to textBox2, whose text ErrMsg replaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace gbpcm
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
        /// <summary>
        /// Windows multimedia call, used here only to preview the chosen WAV; the string is taken
        /// as a file path because SND_FILENAME is passed with it.
        /// </summary>
        [DllImport("winmm.dll")]
        static extern bool PlaySound(string s1, IntPtr i1, int i2);
        //----
        const int SND_SYNC = 0;
        /// <summary>
        /// Makes PlaySound return at once while the sound plays, so the form stays responsive
        /// during the preview.
        /// </summary>
        const int SND_ASYNC = 1;
        const int SND_LOOP = 8;
        const int SND_FILENAME = 0x00020000;
		const int SND_RESOURCE = 0x00040004;
        //----
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button FileRef;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// Selects packing two 4-bit samples per byte, the earlier one in the high nibble; Hbyte
		/// selects one sample per byte, placed in the high nibble.
		/// </summary>
		private System.Windows.Forms.RadioButton HLbyte;
		private System.Windows.Forms.RadioButton Hbyte;
		/// <summary>
		/// When checked, an output byte of zero becomes 1 and zero bytes are appended, so that a
		/// zero byte appears only after the sample data.
		/// </summary>
		private System.Windows.Forms.CheckBox End00;
		/// <summary>
		/// When checked, zero bytes pad the output to a whole multiple of 16 bytes.
		/// </summary>
		private System.Windows.Forms.CheckBox align16byte;
		private System.Windows.Forms.Button FilePlay;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.RadioButton radioButton5;
		private System.Windows.Forms.Button FileOutput;
		private System.Windows.Forms.TextBox textBox2;
		/// <summary>
		/// In one-sample-per-byte mode, ORs 0x08 into every output byte.
		/// </summary>
		private System.Windows.Forms.CheckBox setBit3;
		/// <summary>
		/// Keeps only the top 3 bits of each sample and ends the file with 0xFF; its handler
		/// unchecks and disables End00, align16byte and setBit3.
		/// </summary>
		private System.Windows.Forms.CheckBox PCM3bit;
		private System.Windows.Forms.Button LSDJconv;
        private ToolTip toolTip1;
        private System.ComponentModel.IContainer components;

		public Form1()
		{
			InitializeComponent();

		}

		/// <summary>
		/// Only fills the path box; nothing is converted until Output or Kit is clicked, and both
		/// read the path from textBox1 again.
		/// </summary>
		private void FileRef_Click(object sender, System.EventArgs e)
		{
            openFileDialog1.FileName = "";
            openFileDialog1.Title = "Source Wave File";
            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "WAV file (*.wav)|*.wav|LSDJ sample (*.kit)|*.kit|ALL files (*.*)|*.*";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                textBox1.Text = openFileDialog1.FileName;
            }
		}

        private void FilePlay_Click(object sender, EventArgs e)
        {
            // Only an existing path whose extension is not .kit is played; anything else is
            // ignored without a message.
            if (File.Exists(textBox1.Text) && (Path.GetExtension(textBox1.Text).ToLower() != ".kit"))
            {
                Form1.PlaySound(textBox1.Text, IntPtr.Zero, SND_ASYNC | SND_FILENAME);
            }
        }

		//--------
		void Convert(string FN)
		{
            // Each early exit reports through ErrMsg, and each exit after the stream opens also
            // closes both the reader and the stream.
            if (!File.Exists(FN))
            {
                ErrMsg(7);
                return;
            }
			FileInfo FI1 = new FileInfo(FN);
            // 44 bytes is the size of the smallest canonical WAV header (the RIFF, fmt and data
            // chunk headers together), so a shorter file cannot hold one.
            if (FI1.Length < 44)
            {
                ErrMsg(1);  // invalid file.
                return;
            }
            // The encoding only turns the four-byte chunk tags into strings for comparison; plain
            // ASCII tags read the same in it.
            Encoding enc1 = Encoding.GetEncoding("Shift_JIS");
			FileStream FS1;
            try
            {
                FS1 = new FileStream(FN, FileMode.Open);
            }
            catch
            {
                ErrMsg(8);
                return;
            }
			BinaryReader br = new BinaryReader(FS1);
			byte[] bRIFF = br.ReadBytes(4);
			// The RIFF size is read only to move past it; it is not checked against the file
			// length.
			uint sz = br.ReadUInt32();
			byte[] bwvfmt = br.ReadBytes(4);
			byte[] bfmt = br.ReadBytes(4);

            if (enc1.GetString(bRIFF) != "RIFF") { ErrMsg(1); br.Close(); FS1.Close(); return; }
            if (enc1.GetString(bwvfmt) != "WAVE") { ErrMsg(1); br.Close(); FS1.Close(); return; }
            if (enc1.GetString(bfmt) != "fmt ") { ErrMsg(1); br.Close(); FS1.Close(); return; }
			// The fmt fields are read in their fixed order after the tag; fsz is not used to skip
			// extra fmt bytes, so the byte scan below finds the data chunk.
			uint fsz	= br.ReadUInt32();					// Chank Size
			int fmtID	= br.ReadUInt16();					// Format ID
			int ch		= br.ReadUInt16();					// # of Channels
			uint frq	= br.ReadUInt32();					// Sample Rate
			uint bsp	= br.ReadUInt32();					// Data Speed
			int Bsz		= br.ReadUInt16();					// Block Size
			int rate	= br.ReadUInt16();					// Bit Rate
            // These lines append, so the info text builds up during one conversion;
            // FileOutput_Click clears it beforehand.
            textBox2.Text += "Format ID    :" + PCMFormat(fmtID) + "\r\n";
            textBox2.Text += "# ofChannels :" + PCMCH(ch) + "\r\n";
            textBox2.Text += "Sample Rate  :" + frq.ToString() + " Hz\r\n";
            textBox2.Text += "Data Speed   :" + bsp.ToString() + " Byte/sec\r\n";
            textBox2.Text += "Block Size   :" + Bsz.ToString() + "\r\n";
            textBox2.Text += "Bit Rate     :" + rate.ToString() + " bit\r\n";
            if (fmtID != 1)     // not PCM wave -> error
            {
                ErrMsg(4);
                br.Close(); FS1.Close(); return;
            }
            // The non-short-circuit & still evaluates every comparison; only 4, 8 and 16 bits per
            // sample pass.
            if (((rate != 4) & (rate != 8) & (rate != 16)))      // not 4,8 or 16bit -> error
            {
                ErrMsg(3);
                br.Close(); FS1.Close(); return;
            }
            long DAsz = 0;
            try
            {
                // Reads forward until the bytes 0x64 0x61 0x74 0x61 (the ASCII tag "data") match
                // in a row, then reads the chunk length after them; reaching the end first rejects
                // the file.
                while (!((br.ReadByte() == 0x64) && (br.ReadByte() == 0x61) && (br.ReadByte() == 0x74) && (br.ReadByte() == 0x61)))
                {
                }
                DAsz = br.ReadUInt32();
            }
            catch (EndOfStreamException)
            {
                ErrMsg(1);
                br.Close(); FS1.Close(); return;
            }
            if (DAsz == 0)     // data chunk none -> error
            {
                ErrMsg(1);
                br.Close(); FS1.Close(); return;
            }
            textBox2.Text += "Data Size    :" + DAsz.ToString() + "bytes\r\n";
            int freq = 0;
            if (frq == 0)     // no samplerate -> error
            {
                ErrMsg(1);
                br.Close(); FS1.Close(); return;
            }
            // The three buttons share one group and Form1_Load checks the first, so freq ends up
            // as 4096, 8192 or the source rate.
            if (radioButton1.Checked) { freq = 4096; }
			if (radioButton2.Checked) { freq = 8192; }
			if (radioButton5.Checked) { freq = (int)frq; }
            // Example: asking for 8192 Hz from a 4000 Hz source is refused, because the loop below
            // can only average several frames into one.
            if (freq > frq)   // down sampling only
            {
                ErrMsg(2); // no support up sampling.
                br.Close(); FS1.Close(); return;
            }
            if (frq > 48000)  // not support over 48K Hz
            {
                ErrMsg(6);
                br.Close(); FS1.Close(); return;
            }
			// Example: a 44100 Hz source converted to 8192 Hz gives conv of about 0.1858.
			double conv = (double)freq / frq;
			int[]data = new int[]{0, 0};
            // Holds one value in 0..15 per output sample until the packing stage below.
            List<int> output = new List<int>();
			int temp;
			double convdata;
            // The empty catch below ends reading at end of stream. A data size larger than the
            // file still yields the samples read so far, but a half-gathered output sample is
            // dropped, as is one that runs past the end of the data chunk.
            try
            {
                // Each pass builds one output sample: temp rises by freq per input frame until it
                // reaches frq, and every frame is weighted by conv. Example: at 44100 to 8192,
                // temp goes 8192, 16384 and so on up to 49152, so 6 frames are summed, and the sum
                // times 0.1858 is about 1.11 times their mean. temp restarts at 0 on every pass.
                while ((DAsz > 0))
                {
				    convdata = 0;
				    temp = 0;
                    while ((temp < frq))
                    {
					    data[0] = 0;
                        for (int i = 0; i < ch; i++)
                        {
                            if ((rate == 4))
                            {
                                data[0] = (data[0] + br.ReadByte());
                                DAsz--;
						    }
                            if ((rate == 8))
                            {
                                data[0] = (data[0] + br.ReadByte());
                                DAsz--;
						    }
                            if ((rate == 16))
                            {
                                data[0] = (data[0] + br.ReadInt16());
                                DAsz -= 2;
                            }
					    }
                        // Integer division averages the channels, e.g. stereo values 100 and 51
                        // give 75.
                        data[0] = (ch > 1 ? (data[0] / ch) : data[0]);
					    // When no rate change is asked for, each frame passes through unscaled as
					    // its own output sample.
					    convdata += ((freq != frq) ? (data[0] * conv) : data[0]);
					    temp += freq;
				    }
                    if (DAsz < 0) { break; }
                    int tempd = (int)convdata;
                    // 8-bit WAV samples are unsigned 0..255, so shifting right by 4 keeps the top
                    // nibble, 0..15; 4-bit input is not shifted and relies on the clamp below.
                    if (rate == 8) tempd = tempd >> 4;
                    if (rate == 16)
                    {
                        // 16-bit samples are signed: clamp, add 0x8000 for 0..65535, then shift by
                        // 12. Examples: -32768 gives 0, 0 gives 32768 and then 8, 32767 gives
                        // 65535 and then 15.
                        if (tempd > 0x7FFF) { tempd = 0x7FFF; }
                        if (tempd < -32768) { tempd = -32768; }
					    tempd += 0x8000;
                        tempd = tempd >> 12;
				    }
				    // A final clamp keeps every width in 0..15, e.g. an 8-bit sum scaled past 255
				    // still becomes 15.
				    if((tempd > 0xF)) { tempd = 0xF; }
				    if((tempd < 0)) { tempd = 0; } 
                    output.Add(tempd);
			    }
            }
            catch
            {
            }
            br.Close();
            FS1.Close();
			//--
            string outFN = Path.GetFileNameWithoutExtension(FN) + ".pcm";
            // Only the bare file name is kept, so the output goes to the current working
            // directory, and FileMode.Create replaces any file already there.
            FS1 = new FileStream(outFN, FileMode.Create, FileAccess.Write);
            // bInc is true while a high nibble waits in datatemp for its low partner.
            bool bInc = false;
            int outputCNT = 0;
            int datatemp = 0;
            for (int i = 0; i < output.Count; i++)
            {
                if (Hbyte.Checked == true) //every --> high-nibble
                {
                    if (PCM3bit.Checked == true)
                    { 
                        // Drops the low bit and copies the 3-bit value into both nibbles, e.g. 13
                        // becomes 6 and then 0x66.
                        output[i] = (output[i] >> 1) * 16 + (output[i] >> 1);
                    }
                    else
                    {
                        // Moves the sample to the high nibble, e.g. 9 becomes 0x90, or 0x98 with
                        // setBit3 checked.
                        output[i] = output[i] << 4;
                        if (setBit3.Checked == true)
                        {
                            output[i] = output[i] | 0x08;
                        }
                        if ((output[i] == 0) && (End00.Checked == true))
                        {
                            output[i] = 1;
                        }
                    }
                    FS1.WriteByte((byte)output[i]);
                    outputCNT++;
                }
                else //low/high 2 nibble -> 1byte
                {
                    if (PCM3bit.Checked == true)
                    { 
                        output[i] = output[i] >> 1;
                    }
                    // The earlier sample ends in the high nibble: samples 3 then 10 give 0x03,
                    // then 0x30 | 0x0A = 0x3A.
                    datatemp = datatemp << 4;
                    datatemp = datatemp | output[i];
                    if (bInc)
                    {
                        // End00 is tested on the packed byte, so only a pair of zero samples
                        // becomes 0x01.
                        if (datatemp == 0 && (End00.Checked == true)) { datatemp = 1; }
                        FS1.WriteByte((byte)datatemp);
                        bInc = false;
                        outputCNT++;
                        datatemp = 0;
                    }
                    else
                    {
                        bInc = true;
                        // With an odd sample count the last value has no partner; it is written in
                        // the high nibble with a zero low nibble, e.g. 7 gives 0x70.
                        if (i == (output.Count - 1))//last data (16n+1)
                        {
                            FS1.WriteByte((byte)(datatemp << 4));
                            outputCNT++;
                        }
                    }
                }
            }
            // Example: 37 bytes written gives mod16 5, so 11 zeros pad to 48; exactly 48 bytes
            // with End00 gets 16 more zeros, so a zero still ends the data.
            int mod16 = outputCNT % 16;
            if (align16byte.Checked == true)
            {
                if (mod16 != 0)
                {
                    for (int i = 0; i < (16 - mod16); i++)
                    {
                        FS1.WriteByte(0);
                    }
                }
                else     // 16n byte
                {
                    if (End00.Checked == true)
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            FS1.WriteByte(0);
                        }
                    }
                }
            }
            else
            {
                // Without alignment, End00 adds a single zero after the samples.
                if (End00.Checked == true) { FS1.WriteByte(0); }
            }
            if (PCM3bit.Checked == true)
            {
                // Appended last, after any padding; since the PCM3bit handler unchecks End00 and
                // align16byte, from the form it normally follows the samples directly.
                FS1.WriteByte(0xFF);
            }
            FS1.Close();
            // The size is read back from disk after closing, so it includes the padding and the
            // end bytes.
            FileInfo FI = new FileInfo(outFN);
            textBox2.Text += "Output Size  :" + FI.Length.ToString() + "bytes\r\n";
        }
		private void FileOutput_Click(object sender, System.EventArgs e)
		{
            // A path that does not exist returns silently and leaves the previous info text in
            // place.
            if (!File.Exists(textBox1.Text))
            {
                return;
            }
            textBox2.Text = "";
            if (textBox1.Text != "") Convert(textBox1.Text);
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Sets the defaults that Convert relies on: one rate button checked, for 4096 Hz, and
			// two-per-byte packing; checking HLbyte also runs its handler, which disables setBit3.
			radioButton1.Checked = true;
			HLbyte.Checked = true;
            End00.Enabled = true;
			align16byte.Enabled = true;
            align16byte.Checked = true;
		}

		#region Convert Data Functions
		/// <summary>
		/// Maps a WAV format tag to a display name; every if is tested in turn, at most one can
		/// match, and an unlisted tag stays "unknown".
		/// </summary>
		String PCMFormat(int i1)
		{
            string strRET = "unknown";
		    if ( i1 == 0 ) {
                strRET = "unknown";
		    }
		    if ( i1 == 1 ) {
                strRET = "PCM";
		    }
            if (i1 == 2)
            {
                strRET = "MS ADPCM ";
            }
            if (i1 == 5)
            {
                strRET = "IBM CSVD";
            }
            if (i1 == 6)
            {
                strRET = "A-Law";
            }
            if (i1 == 7)
            {
                strRET = "μ-Law";
            }
            if (i1 == 16)
            {
                strRET = "OKI ADPCM";
            }
            if (i1 == 17)
            {
                strRET = "IMA/DVI ADPCM";
            }
            if (i1 == 18)
            {
                strRET = "MediaSpace ADPCM";
            }
            if (i1 == 19)
            {
                strRET = "Sierra ADPCM";
            }
            if (i1 == 20)
            {
                strRET = "ADPCM (G.723)";
            }
            if (i1 == 21)
            {
                strRET = "DIGISTD";
            }
            if (i1 == 22)
            {
                strRET = "DIGIFIX";
            }
            if (i1 == 32)
            {
                strRET = "YAMAHA ADPCM";
            }
            if (i1 == 33)
            {
                strRET = "SONARC";
            }
            if (i1 == 34)
            {
                strRET = "TrueSpeech";
            }
            if (i1 == 35)
            {
                strRET = "Echo Speech1";
            }
            if (i1 == 36)
            {
                strRET = "AF36 (Audiofile)";
            }
            if (i1 == 37)
            {
                strRET = "Apix";
            }
            if (i1 == 38)
            {
                strRET = "AF10 (Audiofile)";
            }
            if (i1 == 48)
            {
                strRET = "AC2 (Dolby)";
            }
            if (i1 == 49)
            {
                strRET = "GSM 6.10 ";
            }
            if (i1 == 51)
            {
                strRET = "ANTEX ADPCM";
            }
            if (i1 == 52)
            {
                strRET = "VQLPC (Control Resources)";
            }
            if (i1 == 53)
            {
                strRET = "DIGIREAL";
            }
            if (i1 == 54)
            {
                strRET = "DIGIADPCM";
            }
            if (i1 == 55)
            {
                strRET = "CR10 (Control Resources)";
            }
            if (i1 == 64)
            {
                strRET = "ADPCM (G.721)";
            }
            if (i1 == 0x0110)
            {
                strRET = " IBM μ-LAW";
            }
            if (i1 == 0x0210)
            {
                strRET = " IBM A-LAW";
            }
            if (i1 == 0x0310)
            {
                strRET = " IBM ADPCM";
            }
            if (i1 == 0x0220)
            {
                strRET = " Creative Labs ADPCM";
            }
            if (i1 == 0x0230)
            {
                strRET = " FM TOWNS";
            }
            if (i1 == 0x0100)
            {
                strRET = " Olivetti GSM";
            }
            if (i1 == 0x0101)
            {
                strRET = " Olivetti ADPCM";
            }
            if (i1 == 0x0102)
            {
                strRET = " Olivetti CELP";
            }
            if (i1 == 0x0103)
            {
                strRET = " Olivetti SBC";
            }
            if (i1 == 0x0104)
            {
                strRET = " Olivetti OPR";
            }
		    return strRET;
		    /*
			0x0000 - unknown
			0x0001 - PCM
			0x0002 - MS ADPCM 
            0x0005 - IBM CSVD
			0x0006 - A-Law
			0x0007 - μ-Law
			0x0010 - OKI ADPCM
			0x0011 - IMA/DVI ADPCM
			0x0012 - MediaSpace ADPCM
			0x0013 - Sierra ADPCM
			0x0014 - ADPCM (G.723)
			0x0015 - DIGISTD
			0x0016 - DIGIFIX
			0x0020 - YAMAHA ADPCM
			0x0021 - SONARC
			0x0022 - TrueSpeech
			0x0023 - Echo Speech1
			0x0024 - AF36 (Audiofile)
			0x0025 - Apix
			0x0026 - AF10 (Audiofile)
			0x0030 - AC2 (Dolby)
			0x0031 - GSM 6.10 
			0x0033 - ANTEX ADPCM
			0x0034 - VQLPC (Control Resources)
			0x0035 - DIGIREAL
			0x0036 - DIGIADPCM
			0x0037 - CR10 (Control Resources)
			0x0040 - ADPCM (G.721)
			0x0110 - IBM μ-LAW
			0x0210 - IBM A-LAW
			0x0310 - IBM ADPCM
			0x0220 - Creative Labs ADPCM
			0x0230 - FM TOWNS
			0x0100 - Olivetti GSM
			0x0101 - Olivetti ADPCM
			0x0102 - Olivetti CELP
			0x0103 - Olivetti SBC
			0x0104 - Olivetti OPR
		    */
        }

		/// <summary>
		/// Names a channel count of 1 or 2; any other count shows as "unknown".
		/// </summary>
		String PCMCH(int i1)
		{
            string strRET = "unknown";
		    if ( i1 == 1 ) {
		        strRET = "monoral";
		    }
		    if ( i1 == 2 ) {
		        strRET = "stereo";
		    }
		    return strRET;
        }
        /// <summary>
        /// Replaces the info text rather than appending to it, so header lines shown before a
        /// failure are lost; a code with no message shows "unknown".
        /// </summary>
        void ErrMsg(int i1)
        {
            string strRET = "unknown";
            if (i1 == 1) { strRET = "Invalid file."; }
            if (i1 == 2) { strRET = "no support up sampling."; }
            if (i1 == 3) { strRET = "8/16 bit only."; }
            if (i1 == 4) { strRET = "PCM format data only."; }
            if (i1 == 5) { strRET = "Data too large."; }
            if (i1 == 6) { strRET = "Sample rate too high."; }
            if (i1 == 7) { strRET = "File not dound."; }
            if (i1 == 8) { strRET = "File open error."; }
            textBox2.Text = "error.\r\n" + strRET;
        }
		#endregion
        #region LSDJ Text to Binary Functions
        /// <summary>
        /// Reads the whole .kit file, takes sample start offsets, names and loop flags from its
        /// header, and writes each usable sample to its own .bin file, resampled when a fixed rate
        /// is selected.
        /// </summary>
        private void LSDJconv_Click(object sender, EventArgs e)
        {
            if (!File.Exists(textBox1.Text))
            {
                return;
            }
            if (Path.GetExtension(textBox1.Text).ToLower() != ".kit")
            {
                return;
            }
            string orgName = Path.GetFileNameWithoutExtension(textBox1.Text);
            byte[] LSDJbin = File.ReadAllBytes(textBox1.Text);
            // 96 bytes covers every header field read below: 16 address words from offset 0, 16
            // three-byte names from 0x22, and the loop flag bytes 0x5C and 0x5D.
            if (LSDJbin.Length < 96)
            {
                //error
                return;
            }
            int[] splitAddrs = new int[17];//end addr require
            int[] sampleSizes = new int[16];
            string[] SplitNames = new string[16];
            bool[] isLoop = new bool[16];
            // Slot 16 holds a fixed end bound, so the size loop can take each next start minus
            // this start, the last sample included.
            splitAddrs[16] = 0x8000;
            for (int i = 0; i < 16; i++)
            {
                // Each start is a little-endian 16-bit word minus 0x4000, e.g. bytes 0x60 0x40
                // give 0x4060 - 0x4000 = 0x60, used as an offset into the file.
                splitAddrs[i] = (LSDJbin[(i * 2)] + (LSDJbin[(i * 2 + 1)] << 8)) - 0x4000;
            }
            for (int i = 1; i < 17; i++)
            {
                // Example: starts 0x60 and 0x1A0 give a size of 0x140 bytes; a size of zero or
                // less makes the loop below skip the slot.
                sampleSizes[i - 1] = splitAddrs[i] - splitAddrs[i - 1];
            }
            for (int i = 0; i < 16; i++)
            {
                // Each name is three raw bytes taken one by one as characters.
                SplitNames[i] = ((char)LSDJbin[(0x22 + (i * 3))]).ToString() +
                                             ((char)LSDJbin[(0x22 + (i * 3) + 1)]).ToString() +
                                             ((char)LSDJbin[(0x22 + (i * 3) + 2)]).ToString();
            }
            for (int i = 0; i < 8; i++)
            {
                // Bit i of 0x5C flags sample i, and bit i of 0x5D flags sample i+8; e.g. 0x5C =
                // 0x05 marks samples 0 and 2 as looping.
                isLoop[i]= ((LSDJbin[0x5c] & (1 << i)) == 0) ? false : true;
                isLoop[i+8]= ((LSDJbin[0x5d] & (1 << i)) == 0) ? false : true;
            }
            // Covers slots 0 to 14; a slot is written only if its size is positive and its start
            // lies inside the file.
            for (int i = 0; i < 15; i++)
            {
                if (sampleSizes[i] > 0 && splitAddrs[i] > 0 && splitAddrs[i] < LSDJbin.Length )
                {
                    byte[] sampleBin = new byte[sampleSizes[i]];
                    for (int j = 0; j < sampleSizes[i]; j++)
                    {
                        sampleBin[j] = LSDJbin[splitAddrs[i] + j];
                    }
                    string outName = orgName + "_" + SplitNames[i];
                    if(isLoop[i]) { outName += "_Loop"; }
                    // When name.bin already exists in the current directory, where the file is
                    // also written, the slot index is added, e.g. kit_ABC_[3].
                    if (File.Exists(outName + ".bin"))
                    {
                        outName = outName + "_[" + i.ToString() +"]";
                    }
                    // With a fixed rate chosen, the nibbles are resampled from 11468 to that rate
                    // with 16-byte alignment and no end marker; with "same as source" the bytes
                    // are copied unchanged.
                    if (radioButton1.Checked || radioButton2.Checked)
                    {
                        if (radioButton1.Checked) { File.WriteAllBytes(outName + ".bin", SampleRateConv(sampleBin, 11468, 4096, true, false)); }
                        if (radioButton2.Checked) { File.WriteAllBytes(outName + ".bin", SampleRateConv(sampleBin, 11468, 8192, true, false)); }
                        textBox2.Text = "Divide LSDJ sample .\r\nOutput GBMC format.\r\n";
                    }
                    else
                    {
                        File.WriteAllBytes(outName + ".bin", sampleBin);
                        textBox2.Text = "Divide LSDJ sample.";
                    }
                }
            }
        }
        /// <summary>
        /// Each input byte gives two samples, high nibble first, and samples are summed until the
        /// running ratio reaches 1, then averaged. Example: 11468 to 4096 makes conv about 0.357,
        /// so convtemp reaches 1.07 on the third sample, and nibbles 4, 6 and 8 average to 6; later
        /// groups have 3 or 4 samples.
        /// </summary>
        private byte[] SampleRateConv(byte[] inbin, int inRate, int outRate, bool align16, bool end00)
        {
            List<byte> output = new List<byte>();
            double conv = (double)outRate / inRate;
            double convtemp = 0;
            int n = 1;
            double datatemp = 0;
            bool first = true;
            int outtemp = 0;
            for (int inPos = 0; inPos < inbin.Length * 2; inPos++)
            {
                datatemp += ((inPos & 1) == 0) ? (inbin[inPos / 2] >> 4) : (inbin[inPos / 2] & 0xF);
                convtemp += conv;
                if (convtemp >= 1)
                {
                    // Math.Round rounds halves to even by default, so a sum of 5 over 2 samples
                    // gives 2.
                    datatemp = Math.Round(datatemp / n);
                    if (datatemp > 15) { datatemp = 15; }
                    if (datatemp < 0) { datatemp = 0; }
                    if (first)
                    {
                        // The first value of a pair takes the high nibble and the second the low
                        // nibble, the same order as the input.
                        outtemp = (int)datatemp << 4;
                        first = false;
                    }
                    else
                    {
                        outtemp = outtemp | (int)datatemp;
                        if (end00 && outtemp == 0) { outtemp = 1; }
                        output.Add((byte)outtemp);
                        first = true;
                    }
                    convtemp--;
                    // n is set to 0 because the n++ below runs at once and counts the next sample
                    // as 1.
                    n = 0;
                    datatemp = 0;
                }
                n++;
            }
            // An odd output count leaves the last value in the high nibble with a zero low nibble.
            if (!first)//last data (16n+1)
            {
                output.Add((byte)outtemp);
            }
            if (align16)
            {
                // Pads with zeros to a multiple of 16; a count already on 16 gets 16 more zeros
                // only with end00, so a zero still ends the data.
                if (output.Count % 16 != 0)
                {
                    while (output.Count % 16 != 0)
                    {
                        output.Add(0);
                    }
                }
                else
                {
                    if (end00)
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            output.Add(0);
                        }
                    }
                }
            }
            else
            {
                if (end00)
                {
                    output.Add(0);
                }
            }
            return (output.ToArray());
        }
        #endregion
        /// <summary>
        /// Both radio handlers run on every switch, since one button unchecks as the other checks;
        /// setBit3 is cleared and left enabled only in one-per-byte mode.
        /// </summary>
        private void Hbyte_CheckedChanged(object sender, EventArgs e)
        {
            setBit3.Checked = false;
            setBit3.Enabled = (Hbyte.Checked == true) ? true : false;
        }

        private void HLbyte_CheckedChanged(object sender, EventArgs e)
        {
            setBit3.Checked = false;
            setBit3.Enabled = (HLbyte.Checked == true) ? false : true;
        }

        private void End00_CheckedChanged(object sender, EventArgs e)
        {
            // End00 and 3-bit mode exclude each other, so checking End00 unchecks PCM3bit.
            if(End00.Checked == true) PCM3bit.Checked = false;
        }

        private void PCM3bit_CheckedChanged(object sender, EventArgs e)
        {
            if(PCM3bit.Checked== true)
            {
                End00.Checked = false;
                align16byte.Checked= false;
                setBit3.Checked= false;
                End00.Enabled= false;
                align16byte.Enabled = false;
                setBit3.Enabled = false;
            }
            else
            {
                End00.Enabled= true;
                align16byte.Enabled= true;
                // setBit3 is re-enabled only when one-per-byte mode is selected, as in the radio
                // handlers.
                if (HLbyte.Checked == false)
                {
                    setBit3.Enabled = true;
                }
            }
        }

        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first of several dropped files is used, and it replaces the path box text.
            textBox1.Text = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
        }

        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; anything else is refused, so DragDrop does not
            // run for it.
            e.Effect = e.Data.GetData(DataFormats.FileDrop) != null ? DragDropEffects.Copy : DragDropEffects.None;
        }
        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// components owns the tooltip and is disposed only on an explicit Dispose call, not
			// from the finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.FileRef = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButton5 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.setBit3 = new System.Windows.Forms.CheckBox();
            this.HLbyte = new System.Windows.Forms.RadioButton();
            this.Hbyte = new System.Windows.Forms.RadioButton();
            this.End00 = new System.Windows.Forms.CheckBox();
            this.align16byte = new System.Windows.Forms.CheckBox();
            this.FilePlay = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.FileOutput = new System.Windows.Forms.Button();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.PCM3bit = new System.Windows.Forms.CheckBox();
            this.LSDJconv = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(15, 12);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(316, 19);
            this.textBox1.TabIndex = 0;
            // 
            // FileRef
            // 
            this.FileRef.Location = new System.Drawing.Point(337, 12);
            this.FileRef.Name = "FileRef";
            this.FileRef.Size = new System.Drawing.Size(46, 19);
            this.FileRef.TabIndex = 1;
            this.FileRef.Text = "Ref.";
            this.FileRef.UseVisualStyleBackColor = true;
            this.FileRef.Click += new System.EventHandler(this.FileRef_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton5);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Location = new System.Drawing.Point(15, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(139, 93);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Output Frq. Rate";
            // 
            // radioButton5
            // 
            this.radioButton5.AutoSize = true;
            this.radioButton5.Location = new System.Drawing.Point(18, 66);
            this.radioButton5.Name = "radioButton5";
            this.radioButton5.Size = new System.Drawing.Size(104, 16);
            this.radioButton5.TabIndex = 2;
            this.radioButton5.TabStop = true;
            this.radioButton5.Text = "same as source";
            this.radioButton5.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(18, 44);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(60, 16);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "8192Hz";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(18, 22);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(60, 16);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "4096Hz";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.setBit3);
            this.groupBox2.Controls.Add(this.HLbyte);
            this.groupBox2.Controls.Add(this.Hbyte);
            this.groupBox2.Location = new System.Drawing.Point(160, 37);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(171, 93);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Data Format";
            // 
            // setBit3
            // 
            this.setBit3.AutoSize = true;
            this.setBit3.Location = new System.Drawing.Point(32, 40);
            this.setBit3.Name = "setBit3";
            this.setBit3.Size = new System.Drawing.Size(79, 16);
            this.setBit3.TabIndex = 2;
            this.setBit3.Text = "set bit 3=1";
            this.setBit3.UseVisualStyleBackColor = true;
            // 
            // HLbyte
            // 
            this.HLbyte.AutoSize = true;
            this.HLbyte.Location = new System.Drawing.Point(20, 66);
            this.HLbyte.Name = "HLbyte";
            this.HLbyte.Size = new System.Drawing.Size(85, 16);
            this.HLbyte.TabIndex = 1;
            this.HLbyte.TabStop = true;
            this.HLbyte.Text = "2data/1byte";
            this.HLbyte.UseVisualStyleBackColor = true;
            this.HLbyte.CheckedChanged += new System.EventHandler(this.HLbyte_CheckedChanged);
            // 
            // Hbyte
            // 
            this.Hbyte.AutoSize = true;
            this.Hbyte.Location = new System.Drawing.Point(20, 18);
            this.Hbyte.Name = "Hbyte";
            this.Hbyte.Size = new System.Drawing.Size(85, 16);
            this.Hbyte.TabIndex = 0;
            this.Hbyte.TabStop = true;
            this.Hbyte.Text = "1data/1byte";
            this.Hbyte.UseVisualStyleBackColor = true;
            this.Hbyte.CheckedChanged += new System.EventHandler(this.Hbyte_CheckedChanged);
            // 
            // End00
            // 
            this.End00.AutoSize = true;
            this.End00.Location = new System.Drawing.Point(15, 136);
            this.End00.Name = "End00";
            this.End00.Size = new System.Drawing.Size(173, 16);
            this.End00.TabIndex = 4;
            this.End00.Text = "$00=end sign(data $00->$01)";
            this.End00.UseVisualStyleBackColor = true;
            this.End00.CheckedChanged += new System.EventHandler(this.End00_CheckedChanged);
            // 
            // align16byte
            // 
            this.align16byte.AutoSize = true;
            this.align16byte.Location = new System.Drawing.Point(15, 158);
            this.align16byte.Name = "align16byte";
            this.align16byte.Size = new System.Drawing.Size(92, 16);
            this.align16byte.TabIndex = 5;
            this.align16byte.Text = "Align 16 byte";
            this.align16byte.UseVisualStyleBackColor = true;
            // 
            // FilePlay
            // 
            this.FilePlay.Location = new System.Drawing.Point(336, 37);
            this.FilePlay.Name = "FilePlay";
            this.FilePlay.Size = new System.Drawing.Size(47, 19);
            this.FilePlay.TabIndex = 7;
            this.FilePlay.Text = "Play";
            this.FilePlay.UseVisualStyleBackColor = true;
            this.FilePlay.Click += new System.EventHandler(this.FilePlay_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // FileOutput
            // 
            this.FileOutput.Location = new System.Drawing.Point(337, 109);
            this.FileOutput.Name = "FileOutput";
            this.FileOutput.Size = new System.Drawing.Size(47, 21);
            this.FileOutput.TabIndex = 8;
            this.FileOutput.Text = "Output";
            this.FileOutput.UseVisualStyleBackColor = true;
            this.FileOutput.Click += new System.EventHandler(this.FileOutput_Click);
            // 
            // textBox2
            // 
            this.textBox2.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBox2.Location = new System.Drawing.Point(201, 136);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(182, 129);
            this.textBox2.TabIndex = 9;
            // 
            // PCM3bit
            // 
            this.PCM3bit.AutoSize = true;
            this.PCM3bit.Location = new System.Drawing.Point(15, 210);
            this.PCM3bit.Name = "PCM3bit";
            this.PCM3bit.Size = new System.Drawing.Size(71, 16);
            this.PCM3bit.TabIndex = 10;
            this.PCM3bit.Text = "3bit PCM";
            this.PCM3bit.UseVisualStyleBackColor = true;
            this.PCM3bit.CheckedChanged += new System.EventHandler(this.PCM3bit_CheckedChanged);
            // 
            // LSDJconv
            // 
            this.LSDJconv.Location = new System.Drawing.Point(336, 62);
            this.LSDJconv.Name = "LSDJconv";
            this.LSDJconv.Size = new System.Drawing.Size(47, 23);
            this.LSDJconv.TabIndex = 11;
            this.LSDJconv.Text = "Kit";
            this.LSDJconv.UseVisualStyleBackColor = true;
            this.LSDJconv.Click += new System.EventHandler(this.LSDJconv_Click);
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(389, 273);
            this.Controls.Add(this.LSDJconv);
            this.Controls.Add(this.PCM3bit);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.FileOutput);
            this.Controls.Add(this.FilePlay);
            this.Controls.Add(this.align16byte);
            this.Controls.Add(this.End00);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.FileRef);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "GB PCM Converter";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
	}
}
