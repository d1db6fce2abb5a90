// Stand-in for the irrKlang sound library (namespace IrrKlang), which no package registry serves:
// only what SnailQuest calls. It plays WAV files with System.Media.SoundPlayer, one sound at a time.
// The real irrKlang.NET4.dll can take its place.
using System.Media;

namespace IrrKlang
{
    public class ISoundEngine
    {
        // The playing sound's player, kept alive while it plays.
        private SoundPlayer player;

        public ISound Play2D(string soundFileName)
        {
            return Play2D(soundFileName, false);
        }

        public ISound Play2D(string soundFileName, bool playLooped)
        {
            player = new SoundPlayer(soundFileName);
            if (playLooped)
            {
                player.PlayLooping();
            }
            else
            {
                player.Play();
            }
            return new ISound();
        }
    }

    public class ISound
    {
    }
}
