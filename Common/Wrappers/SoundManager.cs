using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Wrappers
{
    public delegate void SoundUpdateEvent(SoundManager sender, string name, SoundManager.SoundUpdateEventType type, double pan, double volume);

    /// <summary>
    /// Plays the named WAV sounds of a simulation: once, or looping until killed, at the manager's
    /// volume and a pan in DirectSound units (hundredths of a decibel, -10000 left to 10000 right).
    /// Sounds are played through System.Media.SoundPlayer from a copy scaled to the volume and
    /// pan. Without a sound device nothing is heard, but what plays and for how long is kept the
    /// same, so IsPlaying and IsLooping answer as they would with sound.
    /// Every play and kill is reported through onUpdate, so a multiplayer host can pass it on.
    /// </summary>
    public class SoundManager : IDisposable
    {
        public enum SoundUpdateEventType
        {
            Play,
            PlayLoop,
            Kill
        }

        private class Playing
        {
            public SoundPlayer Player;
            public DateTime Until;
            public bool Looping;
        }

        public event SoundUpdateEvent onUpdate;

        private readonly Dictionary<string, WaveSound> sounds = new Dictionary<string, WaveSound>();
        private readonly Dictionary<string, Playing> playing = new Dictionary<string, Playing>();
        private readonly object sync = new object();
        private readonly bool hasDevice;
        private int volume = 100;

        public SoundManager(IntPtr owner)
            : this(owner, Guid.Empty)
        {
        }

        /// <summary>
        /// owner is the window the sounds belong to; device one of EnumerateDevices, Guid.Empty
        /// for the default one. System.Media plays on the system's default output, whichever
        /// device is named.
        /// </summary>
        public SoundManager(IntPtr owner, Guid device)
        {
            hasDevice = EnumerateDevices().Count > 0;
        }

        /// <summary>
        /// The sound outputs of this machine by name: on Windows the default one, elsewhere the
        /// ALSA cards, the first of them as the default ("Primary Sound Driver", Guid.Empty).
        /// Empty when there is none.
        /// </summary>
        public static Dictionary<string, Guid> EnumerateDevices()
        {
            Dictionary<string, Guid> devices = new Dictionary<string, Guid>();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                devices.Add("Primary Sound Driver", Guid.Empty);
                return devices;
            }
            try
            {
                const string cards = "/proc/asound/cards";
                if (!File.Exists(cards))
                {
                    return devices;
                }
                foreach (string line in File.ReadAllLines(cards))
                {
                    Match m = Regex.Match(line, @"^\s*\d+\s+\[[^\]]*\]:\s*(.+)$");
                    if (!m.Success)
                    {
                        continue;
                    }
                    if (devices.Count == 0)
                    {
                        devices.Add("Primary Sound Driver", Guid.Empty);
                    }
                    string name = m.Groups[1].Value.Trim();
                    if (!devices.ContainsKey(name))
                    {
                        using (MD5 md5 = MD5.Create())
                        {
                            devices.Add(name, new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name))));
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return devices;
        }

        /// <summary>
        /// Volume in percent, 0 to 100.
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set { volume = Math.Max(0, Math.Min(100, value)); }
        }

        /// <summary>
        /// A muted manager starts no sound; what plays already plays on.
        /// </summary>
        public bool Mute { get; set; }

        /// <summary>
        /// Where the listener sits on the panel.
        /// </summary>
        public Point ObserverLocation { get; set; }

        /// <summary>
        /// Registers the WAV file at path under name. A file that isn't a WAVE file is refused with
        /// an InvalidDataException.
        /// </summary>
        public void AddFile(string name, string path)
        {
            WaveSound sound = WaveSound.Load(path);
            if (sound == null)
            {
                throw new InvalidDataException("Not a WAVE file: " + path);
            }
            lock (sync)
            {
                sounds[name] = sound;
            }
        }

        /// <summary>
        /// Length of the sound registered under name in seconds; 0 for a name not registered.
        /// </summary>
        public double LengthOf(string name)
        {
            lock (sync)
            {
                WaveSound sound;
                return sounds.TryGetValue(name, out sound) ? sound.Duration.TotalSeconds : 0;
            }
        }

        public void Play(string name)
        {
            Play(name, 0);
        }

        public void Play(string name, int pan)
        {
            Start(name, pan, 1.0, false);
        }

        /// <summary>
        /// Plays name at the volume (percent) and balance of location.
        /// </summary>
        public void Play2D(string name, SoundLocation location)
        {
            Start(name, location.Balance, Math.Max(0, Math.Min(100, location.Volume)) / 100.0, false);
        }

        public void PlayLoop(string name)
        {
            PlayLoop(name, 0);
        }

        public void PlayLoop(string name, int pan)
        {
            Start(name, pan, 1.0, true);
        }

        /// <summary>
        /// True while a single play of name lasts.
        /// </summary>
        public bool IsPlaying(string name)
        {
            lock (sync)
            {
                Playing p;
                return playing.TryGetValue(name, out p) && !p.Looping && DateTime.UtcNow < p.Until;
            }
        }

        public bool IsLooping(string name)
        {
            lock (sync)
            {
                Playing p;
                return playing.TryGetValue(name, out p) && p.Looping;
            }
        }

        /// <summary>
        /// Moves a looping sound to pan.
        /// </summary>
        public void PanLooping(string name, int pan)
        {
            lock (sync)
            {
                if (!IsLooping(name))
                {
                    return;
                }
                StopLocked(name);
            }
            Start(name, pan, 1.0, true);
        }

        /// <summary>
        /// Stops name, looping or not.
        /// </summary>
        public void Kill(string name)
        {
            lock (sync)
            {
                StopLocked(name);
            }
            Report(name, SoundUpdateEventType.Kill, 0, 0);
        }

        /// <summary>
        /// Stops a single play of name; a loop of it goes on.
        /// </summary>
        public void KillNonRepeating(string name)
        {
            lock (sync)
            {
                Playing p;
                if (!playing.TryGetValue(name, out p) || p.Looping)
                {
                    return;
                }
                StopLocked(name);
            }
            Report(name, SoundUpdateEventType.Kill, 0, 0);
        }

        private void Start(string name, double pan, double level, bool loop)
        {
            double gain = level * volume / 100.0;
            lock (sync)
            {
                WaveSound sound;
                if (Mute || !sounds.TryGetValue(name, out sound))
                {
                    return;
                }
                StopLocked(name);
                Playing p = new Playing();
                p.Looping = loop;
                p.Until = DateTime.UtcNow + sound.Duration;
                if (hasDevice)
                {
                    try
                    {
                        p.Player = new SoundPlayer(sound.Render(gain, pan));
                        if (loop)
                        {
                            p.Player.PlayLooping();
                        }
                        else
                        {
                            p.Player.Play();
                        }
                    }
                    catch (Exception)
                    {
                        // The device refused the sound: it stays silent, its time runs all the same.
                        p.Player = null;
                    }
                }
                playing[name] = p;
            }
            Report(name, loop ? SoundUpdateEventType.PlayLoop : SoundUpdateEventType.Play, pan, gain * 100.0);
        }

        private void StopLocked(string name)
        {
            Playing p;
            if (playing.TryGetValue(name, out p))
            {
                playing.Remove(name);
                if (p.Player != null)
                {
                    try
                    {
                        p.Player.Stop();
                    }
                    catch (Exception)
                    {
                    }
                    p.Player.Dispose();
                }
            }
        }

        private void Report(string name, SoundUpdateEventType type, double pan, double vol)
        {
            SoundUpdateEvent handler = onUpdate;
            if (handler != null)
            {
                handler(this, name, type, pan, vol);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                foreach (string name in new List<string>(playing.Keys))
                {
                    StopLocked(name);
                }
                sounds.Clear();
            }
        }
    }
}
