/*
 * Reads a RIFF WAVE file into memory and finds its fmt and data chunks; its duration is the data
 * length divided by the byte rate. Render clones the whole file and rescales only the PCM samples
 * in the data chunk, leaving the headers as they are, so the copy is still a WAV stream. Load
 * returns null for content that isn't a WAVE file, so callers test for that value instead of
 * catching an exception.
 */
using System;
using System.IO;

namespace Common.Wrappers
{
    /// <summary>
    /// A RIFF WAVE file read into memory: its length in time, and a copy of it at a given volume
    /// and balance for System.Media.SoundPlayer, which plays a WAV stream as it is.
    /// </summary>
    internal class WaveSound
    {
        private readonly byte[] file;
        private readonly int dataOffset;
        private readonly int dataLength;
        private readonly int channels;
        private readonly int bitsPerSample;
        private readonly bool pcm;

        private WaveSound(byte[] file, int dataOffset, int dataLength, int channels, int bitsPerSample, int byteRate, bool pcm)
        {
            this.file = file;
            this.dataOffset = dataOffset;
            this.dataLength = dataLength;
            this.channels = channels;
            this.bitsPerSample = bitsPerSample;
            this.pcm = pcm;
            // A byte rate of 0, as when no fmt chunk was read, gives a zero duration instead of an
            // infinite one. For example, 88200 data bytes at 176400 bytes per second last 0.5 s.
            Duration = byteRate > 0 ? TimeSpan.FromSeconds((double)dataLength / byteRate) : TimeSpan.Zero;
        }

        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Reads the file at path; null when it is not a WAVE file.
        /// </summary>
        public static WaveSound Load(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            if (b.Length < 12 || ReadTag(b, 0) != "RIFF" || ReadTag(b, 8) != "WAVE")
            {
                return null;
            }
            // A dataOffset of -1 marks that no data chunk was found, and a channels value of 0
            // marks that no fmt chunk was found; both are checked after the loop.
            int format = 0, channels = 0, byteRate = 0, bits = 0, dataOffset = -1, dataLength = 0;
            int pos = 12;
            while (pos + 8 <= b.Length)
            {
                string tag = ReadTag(b, pos);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                // A size that reads as negative, or a body that starts past the end, stops the
                // scan.
                if (size < 0 || body > b.Length)
                {
                    break;
                }
                // The fmt body holds the format tag at offset 0, the channel count at 2, the byte
                // rate at 8 and the bits per sample at 14.
                if (tag == "fmt " && size >= 16 && body + 16 <= b.Length)
                {
                    format = BitConverter.ToInt16(b, body);
                    channels = BitConverter.ToInt16(b, body + 2);
                    byteRate = BitConverter.ToInt32(b, body + 8);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (tag == "data")
                {
                    dataOffset = body;
                    // The length is clipped to the bytes the file actually holds, so a truncated
                    // file still yields the samples it has.
                    dataLength = Math.Min(size, b.Length - body);
                    // The scan ends at the data chunk, so a fmt chunk placed after it is never
                    // read, channels stays 0 and Load returns null.
                    break;
                }
                // RIFF pads odd-sized chunks with one byte, so a chunk of size 7 moves the scan 8
                // bytes past its body.
                pos = body + size + (size & 1);
            }
            if (dataOffset < 0 || channels <= 0)
            {
                return null;
            }
            return new WaveSound(b, dataOffset, dataLength, channels, bits, byteRate, format == 1);
        }

        private static string ReadTag(byte[] b, int offset)
        {
            // Past the end an empty tag is returned, and it matches no chunk name.
            return offset + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, offset, 4) : "";
        }

        /// <summary>
        /// The file with its samples scaled: volume 0..1, pan in hundredths of a decibel
        /// (negative lowers the right channel, positive the left). Only 8 and 16 bit PCM is
        /// scaled; other formats are returned as they are.
        /// </summary>
        public MemoryStream Render(double volume, double pan)
        {
            byte[] copy = (byte[])file.Clone();
            if (pcm && (bitsPerSample == 8 || bitsPerSample == 16))
            {
                double left = volume, right = volume;
                // Pan is in hundredths of a decibel, so the factor is 10^(-|pan|/2000). A pan of
                // 2000 (20 dB) gives 0.1, and a pan of 600 gives about 0.5.
                double attenuation = Math.Pow(10, -Math.Abs(pan) / 2000.0);
                // Only stereo sound is panned; other channel counts get the volume alone.
                if (channels == 2)
                {
                    if (pan > 0) left *= attenuation;
                    else if (pan < 0) right *= attenuation;
                }
                int bytes = bitsPerSample / 8;
                int frame = bytes * channels;
                // The loop advances by whole frames, so a trailing partial frame is left unscaled.
                for (int i = dataOffset; i + frame <= dataOffset + dataLength; i += frame)
                {
                    for (int ch = 0; ch < channels; ch++)
                    {
                        double f = channels == 2 ? (ch == 0 ? left : right) : volume;
                        int at = i + ch * bytes;
                        if (bytes == 2)
                        {
                            // 16-bit samples are signed and little-endian. The product is clamped
                            // to the short range, so a high gain saturates instead of wrapping
                            // round.
                            short s = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, BitConverter.ToInt16(copy, at) * f));
                            copy[at] = (byte)(s & 0xFF);
                            copy[at + 1] = (byte)((s >> 8) & 0xFF);
                        }
                        else
                        {
                            // 8-bit samples are unsigned and centred on 128, so they are scaled
                            // about 128. At volume 0.5, a sample of 200 becomes 164.
                            copy[at] = (byte)Math.Max(0, Math.Min(255, 128 + (copy[at] - 128) * f));
                        }
                    }
                }
            }
            // A new MemoryStream starts at position 0, so SoundPlayer reads the copy from its RIFF
            // header.
            return new MemoryStream(copy);
        }
    }
}
