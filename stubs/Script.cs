// Stand-in for GTA IV and its script hook (ScriptHookDotNet), not the game: the script base class
// the hook loads, with the calls the host makes to run it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event EventHandler<KeyEventArgs> KeyDown;

        protected Script()
        {
            // PlayerMovement.net.dll reads PlayerMovement.ini beside it.
            string assembly = Path.ChangeExtension(GetType().Assembly.Location, null);
            Settings = new SettingsFile(Path.ChangeExtension(assembly, ".ini"));
        }

        public SettingsFile Settings { get; private set; }

        /// <summary>The game runs one frame while the script waits; no Tick fires meanwhile.</summary>
        public void Wait(int ms)
        {
            Game.Frame();
        }

        /// <summary>Host side: one game frame, then the script's Tick.</summary>
        public void RunFrame()
        {
            Game.Frame();
            if (Tick != null) Tick(this, EventArgs.Empty);
        }

        /// <summary>Host side: a key press sent to the script.</summary>
        public void PressKey(Keys key)
        {
            if (KeyDown != null) KeyDown(this, new KeyEventArgs(key));
        }
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; private set; }
    }

    /// <summary>NAME=KeyName lines of the script's settings file.</summary>
    public class SettingsFile
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal SettingsFile(string path)
        {
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals > 0) values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public Keys GetValueKey(string name, Keys defaultValue)
        {
            string value;
            Keys key;
            return values.TryGetValue(name, out value) && Enum.TryParse(value, true, out key) ? key : defaultValue;
        }
    }
}
