// Stand-in for Xam.Plugin.SimpleAudioPlayer (not served here): the phone's speaker is a device, so the
// player reads the loaded sound and reports on the text screen what it plays.
using System;
using System.IO;
using Acr.UserDialogs;
using Plugin.SimpleAudioPlayer;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        double Volume { get; set; }
        bool Loop { get; set; }
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new Abstractions.TextAudioPlayer();
    }
}

// The package's old namespace, still imported by the app.
namespace Plugin.SimpleAudioPlayer.Abstractions
{
    class TextAudioPlayer : ISimpleAudioPlayer
    {
        byte[] sound;

        public double Volume { get; set; } = 0.5;
        public bool Loop { get; set; }
        bool IsPlaying;

        public bool Load(Stream audioStream)
        {
            Stop();
            sound = null;
            if (audioStream == null)
                return false;
            using (var copy = new MemoryStream())
            {
                audioStream.CopyTo(copy);
                sound = copy.ToArray();
            }
            return sound.Length > 0;
        }

        public void Play()
        {
            if (sound == null || sound.Length == 0)
                return;
            IsPlaying = true;
            TextScreen.Show($"[sound] playing {sound.Length} bytes at volume {Volume:0.##}{(Loop ? ", looped" : "")}");
        }

        public void Stop()
        {
            if (!IsPlaying)
                return;
            IsPlaying = false;
            TextScreen.Show("[sound] stopped");
        }
    }
}
