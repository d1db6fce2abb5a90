using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace SnailQuest
{
    /// <summary>
    /// Plays the game's MIDI files, each loaded under a name, with WPF's MediaPlayer.
    /// </summary>
    public class MidiHelper
    {
        public delegate void NoArgDelegate();

        private Dictionary<string, MediaPlayer> players = new Dictionary<string, MediaPlayer>();
        private Dictionary<string, NoArgDelegate> endCallbacks = new Dictionary<string, NoArgDelegate>();

        public void Load(string name, string path)
        {
            MediaPlayer player = new MediaPlayer();
            player.MediaEnded += (s, e) =>
            {
                // Take the callback first: it may play this name again.
                NoArgDelegate endCallback = endCallbacks[name];
                endCallbacks[name] = null;
                player.Stop();
                if (endCallback != null) endCallback();
            };
            player.Open(new Uri(Path.GetFullPath(path)));
            players[name] = player;
            endCallbacks[name] = null;
        }

        // Plays the file from its start; endCallback is called once when it has played to its end.
        // Callable from any thread: the work is done on the player's own thread.
        public void Play(string name, NoArgDelegate endCallback)
        {
            MediaPlayer player = players[name];
            player.Dispatcher.Invoke(new Action(() =>
            {
                endCallbacks[name] = endCallback;
                player.Stop();
                player.Play();
            }));
        }

        // Stops every file without calling its end callback.
        public void StopAll()
        {
            foreach (KeyValuePair<string, MediaPlayer> pair in players)
            {
                pair.Value.Dispatcher.Invoke(new Action(() =>
                {
                    endCallbacks[pair.Key] = null;
                    pair.Value.Stop();
                }));
            }
        }

        public void DisposeAll()
        {
            foreach (MediaPlayer player in players.Values)
            {
                player.Close();
            }
        }
    }
}
