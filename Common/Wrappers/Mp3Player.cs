using System;
using System.IO;
using System.Media;

namespace Common.Wrappers
{
    /// <summary>
    /// Plays one sound file at a time (announcements, colleagues' remarks) at Volume percent.
    /// A WAV file is played through System.Media.SoundPlayer; an MP3 file can't be decoded on
    /// what runs here and plays silently. Either way IsBusy is true for the length of the file,
    /// read from its header (WAV) or its frame headers (MP3), so callers pace their sounds alike.
    /// </summary>
    public class Mp3Player : IDisposable
    {
        private SoundPlayer player;
        private DateTime busyUntil = DateTime.MinValue;
        private int volume;

        public Mp3Player(int volume)
        {
            Volume = volume;
        }

        /// <summary>
        /// Volume in percent, 0 to 100.
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set { volume = Math.Max(0, Math.Min(100, value)); }
        }

        public bool IsBusy
        {
            get { return DateTime.UtcNow < busyUntil; }
        }

        /// <summary>
        /// Stops what plays and plays the file at path.
        /// </summary>
        public void Play(string path)
        {
            Stop();
            WaveSound wave = WaveSound.Load(path);
            if (wave != null)
            {
                busyUntil = DateTime.UtcNow + wave.Duration;
                if (SoundManager.EnumerateDevices().Count > 0)
                {
                    try
                    {
                        player = new SoundPlayer(wave.Render(volume / 100.0, 0));
                        player.Play();
                    }
                    catch (Exception)
                    {
                        // No usable device: silent.
                        player = null;
                    }
                }
            }
            else
            {
                busyUntil = DateTime.UtcNow + Mp3Duration(File.ReadAllBytes(path));
            }
        }

        private void Stop()
        {
            busyUntil = DateTime.MinValue;
            if (player != null)
            {
                try
                {
                    player.Stop();
                }
                catch (Exception)
                {
                }
                player.Dispose();
                player = null;
            }
        }

        private static readonly int[] bitratesV1L3 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        private static readonly int[] bitratesV2L3 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };
        private static readonly int[] rates = { 44100, 48000, 32000, 0 };

        /// <summary>
        /// The length of an MPEG layer III stream: the sum of its frames, each 1152 samples
        /// (MPEG 1) or 576 (MPEG 2 and 2.5) long. An ID3v2 tag at the start is skipped.
        /// </summary>
        internal static TimeSpan Mp3Duration(byte[] b)
        {
            int pos = 0;
            if (b.Length >= 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
            {
                pos = 10 + ((b[6] & 0x7F) << 21 | (b[7] & 0x7F) << 14 | (b[8] & 0x7F) << 7 | (b[9] & 0x7F));
            }
            double seconds = 0;
            while (pos + 4 <= b.Length)
            {
                if (b[pos] != 0xFF || (b[pos + 1] & 0xE0) != 0xE0)
                {
                    pos++;
                    continue;
                }
                int version = (b[pos + 1] >> 3) & 3;   // 3 = MPEG 1, 2 = MPEG 2, 0 = MPEG 2.5
                int layer = (b[pos + 1] >> 1) & 3;     // 1 = layer III
                int bitrateIndex = b[pos + 2] >> 4;
                int rateIndex = (b[pos + 2] >> 2) & 3;
                int padding = (b[pos + 2] >> 1) & 1;
                if (version == 1 || layer != 1 || rates[rateIndex] == 0)
                {
                    pos++;
                    continue;
                }
                int rate = rates[rateIndex] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                int bitrate = (version == 3 ? bitratesV1L3 : bitratesV2L3)[bitrateIndex] * 1000;
                if (bitrate == 0)
                {
                    pos++;
                    continue;
                }
                int samples = version == 3 ? 1152 : 576;
                int length = samples / 8 * bitrate / rate + padding;
                seconds += (double)samples / rate;
                pos += Math.Max(length, 1);
            }
            return TimeSpan.FromSeconds(seconds);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
