/*
 * Lists the format tags and format descriptors of every ACM driver, then, when a file is named,
 * opens it through AcmReader, scans it, and prints its CD-audio size and playing time. With a
 * second argument it copies the converted PCM into that file. Exit code 1 means AcmReader.Create
 * threw InvalidFileFormat or ScanInputFile failed; otherwise the code is 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Valvidor.Audio;
using Valvidor.Audio.Acm;
using Valvidor.Logging;

namespace Valvidor.Examples
{
    /// <summary>
    /// Lists the ACM drivers with their format tags and formats; given a WAV or MP3 file, reads it
    /// as CD audio (44.1 kHz, 16 bit, stereo PCM) and, given an output file, writes that PCM there.
    /// </summary>
    internal static class AudioInfo
    {
        static int Main(string[] args)
        {
            AcmManager mgr = new AcmManager(new Logger());
            foreach (AcmDriver d in mgr.Drivers)
            {
                Console.WriteLine("Driver " + d.DriverID + ": " + d.ShortName + " (" + d.LongName + ")");
                foreach (AcmFormat f in d.Formats)
                {
                    Console.WriteLine("  Tag " + f.Tag + " '" + f.Name + "', " + f.FormatCount + " formats");
                }
                foreach (AcmFormatDetails f in d.FormatDescriptors)
                {
                    Console.WriteLine("    " + f.Name);
                }
            }
            // The driver listing above runs even with no arguments; without a file to convert, the
            // program stops here.
            if (args.Length == 0)
            {
                return 0;
            }

            AcmReader reader;
            try
            {
                reader = AcmReader.Create(mgr, args[0]);
            }
            catch (InvalidFileFormat ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            short lmin, lmax, rmin, rmax;
            // ScanInputFile must succeed before ByteCount and the other format values are printed.
            if (!reader.ScanInputFile(out lmin, out lmax, out rmin, out rmax))
            {
                Console.Error.WriteLine("cannot convert '" + args[0] + "' to CD audio");
                return 1;
            }
            // Playing time is ByteCount / (SampleRate * BytesPerSample). For example, 1,764,000
            // bytes at 44100 Hz with 4 bytes per sample gives 10.00 s.
            Console.WriteLine(reader.FileTypeString + " '" + reader.Name + "': " + reader.ByteCount + " bytes of CD audio, "
                + reader.SampleRate + " Hz, " + reader.NumberOfChannels + " channels, " + reader.BitsPerChannel + " bits, "
                + ((double)reader.ByteCount / (reader.SampleRate * reader.BytesPerSample)).ToString("0.00") + " s");
            if (args.Length > 1)
            {
                // The unmanaged buffer and the managed array are both PreferredReadSize bytes long
                // and are reused for every chunk. Read fills the unmanaged buffer, and
                // Marshal.Copy moves the data into the array that FileStream.Write needs.
                IntPtr buf = Marshal.AllocHGlobal(reader.PreferredReadSize);
                byte[] bytes = new byte[reader.PreferredReadSize];
                using (FileStream output = new FileStream(args[1], FileMode.Create))
                {
                    int n;
                    // Rewind is called before copying so the PCM is read from the start of the
                    // audio.
                    reader.Rewind();
                    // The loop stops when Read returns 0 or less, and only the first n bytes of
                    // each chunk are written.
                    while ((n = reader.Read(buf, bytes.Length)) > 0)
                    {
                        Marshal.Copy(buf, bytes, 0, n);
                        output.Write(bytes, 0, n);
                    }
                }
                Marshal.FreeHGlobal(buf);
                Console.WriteLine("PCM written to '" + args[1] + "'");
            }
            return 0;
        }
    }
}
