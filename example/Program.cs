// The game's part, played by the stand-in in stubs/: creates PlayerMovement.Main as the script hook
// would, then drives it with commands from standard input, one a line (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GTA;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Reads commands from standard input until it ends; the tests call Run with their own
        /// reader instead.
        /// </summary>
        public static void Main()
        {
            Run(Console.In);
        }

        public static void Run(TextReader input)
        {
            // Must come before the script is created and the player is read, because NewGame
            // clears World.Peds and replaces LocalPlayer; a Ped taken before it would no longer be
            // the player's character.
            Game.NewGame();
            Script script = new PlayerMovement.Main();
            Ped player = Game.LocalPlayer.Character;
            // Peds are looked up by name for kill and gone. A repeated name replaces the entry
            // here, but the earlier ped stays in World.Peds, because the Ped constructor adds
            // itself there.
            Dictionary<string, Ped> peds = new Dictionary<string, Ped>();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                // "player" commands are keyed on their first two words, so "player speed 5"
                // selects "player speed"; every player line needs a second word.
                switch (words[0] + (words[0] == "player" ? " " + words[1] : ""))
                {
                    case "ped":
                        // Format: ped name gender x y heading money [car]. Any gender word other
                        // than "female" gives a male, and z is always 0, so "ped bob male 0 8 180
                        // 0" stands 8 ahead of the player and faces it.
                        Ped ped = new Ped(words[1], words[2] == "female" ? Gender.Female : Gender.Male,
                            new Vector3(Number(words[3]), Number(words[4]), 0f), Number(words[5]), int.Parse(words[6]));
                        if (words.Length > 7 && words[7] == "car") ped.CurrentVehicle = new Vehicle(ped);
                        peds[ped.Name] = ped;
                        break;
                    // Speed is set along +Y only, so "player speed 5" gives a velocity of (0, 5,
                    // 0) with length 5.
                    case "player speed": player.Velocity = new Vector3(0f, Number(words[2]), 0f); break;
                    // Weapon names must match the enum's case exactly, unlike key names below,
                    // which are parsed ignoring case.
                    case "player weapon": player.Weapons.CurrentType = (Weapon)Enum.Parse(typeof(Weapon), words[2]); break;
                    case "player crouch": player.Animation.Play(new AnimationSet("move_crouch"), "idle", 1f, AnimationFlags.None); break;
                    case "player swim": player.isSwimming = true; break;
                    case "player climb": player.IsClimbing = true; break;
                    case "player car": player.CurrentVehicle = new Vehicle(player); break;
                    case "key": script.PressKey((Keys)Enum.Parse(typeof(Keys), words[1], true)); break;
                    case "hold":
                    case "release":
                        int control;
                        bool hold = words[0] == "hold";
                        // A number is a pad control read through IS_CONTROL_PRESSED, so "hold 6"
                        // adds control 6; any other word must name a GameKey.
                        if (int.TryParse(words[1], out control))
                        {
                            if (hold) Game.HeldControls.Add(control); else Game.HeldControls.Remove(control);
                        }
                        else
                        {
                            GameKey key = (GameKey)Enum.Parse(typeof(GameKey), words[1]);
                            if (hold) Game.HeldKeys.Add(key); else Game.HeldKeys.Remove(key);
                        }
                        break;
                    case "frames":
                        // Each frame advances the world once and then fires the script's Tick, so
                        // "frames 10" gives ten Ticks.
                        for (int frame = int.Parse(words[1]); frame > 0; frame--) script.RunFrame();
                        break;
                    case "stop": player.StopAnimation(); break;
                    // A dead ped still exists and stays listed, but Ped.Frame no longer walks it
                    // toward its GoTo target.
                    case "kill": peds[words[1]].isAliveAndWell = false; break;
                    // The ped stays in the dictionary and in World.Peds, but Exists turns false,
                    // so World.GetPeds no longer finds it.
                    case "gone": peds[words[1]].Delete(); break;
                    case "show":
                        Console.WriteLine(player);
                        foreach (Ped each in peds.Values) Console.WriteLine(each);
                        break;
                    default: Console.WriteLine("unknown command: " + line); break;
                }
            }
        }

        /// <summary>
        /// Uses the invariant culture, so "19.5" parses the same on any machine locale.
        /// </summary>
        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
