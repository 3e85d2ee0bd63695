/*
 * Checks the sound manager the engine uses to play, loop, mute and stop named sounds, using silent
 * WAV files written to temporary files. Sounds are registered by name with AddFile and then
 * addressed only by that name. The first fact also records the update events the manager reports.
 * The second checks that a short sound stops counting as playing once it has run out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Wrappers;
using Xunit;

namespace Signals.Tests
{
    public class SoundManagerTests
    {
        // A silent 16 bit mono WAV of the given length.
        private static string WriteWav(double seconds)
        {
            // 8000 samples per second at 2 bytes each, so 5 seconds give 80000 data bytes.
            int rate = 8000;
            int data = (int)(rate * seconds) * 2;
            string path = Path.GetTempFileName();
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size counts everything after its own field: 36 header bytes plus the
                // data.
                w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVE".ToCharArray());
                // A 16-byte format chunk: PCM format 1, one channel.
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                // Byte rate is the sample rate times 2 bytes; block align 2, 16 bits per sample.
                w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
            }
            return path;
        }

        // The engine rings, loops and silences its sounds by these answers (CPZRing, trackbuzz).
        [Fact]
        public void PlaysLoopsAndKillsByName()
        {
            string wav = WriteWav(5);
            try
            {
                using (SoundManager sm = new SoundManager(IntPtr.Zero))
                {
                    List<SoundManager.SoundUpdateEventType> reported = new List<SoundManager.SoundUpdateEventType>();
                    sm.onUpdate += delegate(SoundManager s, string name, SoundManager.SoundUpdateEventType type, double pan, double volume) { reported.Add(type); };
                    sm.AddFile("CPZRing", wav);
                    sm.AddFile("trackbuzz", wav);

                    sm.Play("CPZRing", -3000);
                    Assert.True(sm.IsPlaying("CPZRing"));
                    sm.KillNonRepeating("CPZRing");
                    Assert.False(sm.IsPlaying("CPZRing"));

                    sm.PlayLoop("trackbuzz");
                    // KillNonRepeating leaves a looping sound looping, though not counted as
                    // playing; only Kill ends the loop.
                    sm.KillNonRepeating("trackbuzz");
                    Assert.True(sm.IsLooping("trackbuzz"));
                    Assert.False(sm.IsPlaying("trackbuzz"));
                    sm.Kill("trackbuzz");
                    Assert.False(sm.IsLooping("trackbuzz"));

                    // While muted, Play starts nothing and reports no event.
                    sm.Mute = true;
                    sm.Play("CPZRing");
                    Assert.False(sm.IsPlaying("CPZRing"));

                    // The KillNonRepeating of the playing ring is reported as Kill. The one on the
                    // loop, which stops nothing, reports nothing, and so does the muted Play.
                    Assert.Equal(new[] { SoundManager.SoundUpdateEventType.Play, SoundManager.SoundUpdateEventType.Kill,
                        SoundManager.SoundUpdateEventType.PlayLoop, SoundManager.SoundUpdateEventType.Kill }, reported.ToArray());
                }
            }
            finally
            {
                File.Delete(wav);
            }
        }

        [Fact]
        public void AShortSoundEndsByItself()
        {
            // 0.05 seconds is 400 samples, 800 data bytes; the 200 ms wait below is four times its
            // length.
            string wav = WriteWav(0.05);
            try
            {
                using (SoundManager sm = new SoundManager(IntPtr.Zero))
                {
                    sm.AddFile("genericbeep", wav);
                    sm.Play("genericbeep");
                    Assert.True(sm.IsPlaying("genericbeep"));
                    System.Threading.Thread.Sleep(200);
                    Assert.False(sm.IsPlaying("genericbeep"));
                }
            }
            finally
            {
                File.Delete(wav);
            }
        }
    }
}
