// Stand-in for GTA IV and its script hook (ScriptHookDotNet), not the game: a small world in memory
// that lets a script's own code run. What the game would show goes to the console, one line each.
using System;
using System.Collections.Generic;

namespace GTA
{
    public static class Game
    {
        /// <summary>Game time of one frame, in ms.</summary>
        public const int FrameTime = 100;

        /// <summary>Held game keys and pad controls.</summary>
        public static readonly HashSet<GameKey> HeldKeys = new HashSet<GameKey>();
        public static readonly HashSet<int> HeldControls = new HashSet<int>();

        static string shownText;

        static Game()
        {
            NewGame();
        }

        public static int GameTime { get; private set; }
        public static Player LocalPlayer { get; private set; }

        /// <summary>An empty world: the player alone at the origin, facing +Y.</summary>
        public static void NewGame()
        {
            GameTime = 0;
            shownText = null;
            HeldKeys.Clear();
            HeldControls.Clear();
            World.Peds.Clear();
            World.Objects.Clear();
            LocalPlayer = new Player(new Ped("player", Gender.Male, new Vector3(0f, 0f, 0f), 0f, 0));
        }

        /// <summary>Time moves on, animations play toward their end and walking peds step.</summary>
        public static void Frame()
        {
            GameTime += FrameTime;
            foreach (Ped ped in World.Peds) ped.Frame();
        }

        public static bool isGameKeyPressed(GameKey key)
        {
            return HeldKeys.Contains(key);
        }

        public static void DisplayText(string text)
        {
            if (text != shownText) Console.WriteLine("text: " + text.TrimEnd());
            shownText = text;
        }
    }

    public class Player
    {
        internal Player(Ped character)
        {
            Character = character;
        }

        public Ped Character { get; private set; }

        public int Money
        {
            get { return Character.Money; }
            set
            {
                if (value != Character.Money) Console.WriteLine("player money: " + value);
                Character.Money = value;
            }
        }
    }

    public static class World
    {
        public static readonly List<Ped> Peds = new List<Ped>();
        internal static readonly List<Object> Objects = new List<Object>();

        public static Ped[] GetPeds(Vector3 position, float radius)
        {
            return Peds.FindAll(ped => ped.Exists() && ped.Position.DistanceTo(position) <= radius).ToArray();
        }

        public static Object[] GetAllObjects()
        {
            return Objects.ToArray();
        }

        public static Object CreateObject(Model model, Vector3 position)
        {
            Object created = new Object(model, position);
            Objects.Add(created);
            Console.WriteLine(model + " created at " + position);
            return created;
        }
    }

    public class Object
    {
        Ped holder;

        internal Object(Model model, Vector3 position)
        {
            Model = model;
            Position = position;
        }

        public Model Model { get; private set; }
        public Vector3 Position { get; private set; }

        public bool Exists()
        {
            return World.Objects.Contains(this);
        }

        /// <summary>
        /// Rotation and bone are ignored, and the position is set once from the ped's position plus
        /// offset, so unlike an attached object in the game it does not follow the ped afterwards.
        /// </summary>
        public void AttachToPed(Ped ped, Bone bone, Vector3 offset, Vector3 rotation)
        {
            holder = ped;
            Position = ped.Position + offset;
            Console.WriteLine(Model + " in " + ped.Name + "'s " + bone);
        }

        public void Detach()
        {
            Console.WriteLine(Model + " dropped by " + holder.Name + " at " + Position);
            holder = null;
        }

        public void Delete()
        {
            World.Objects.Remove(this);
            Console.WriteLine(Model + " deleted");
        }

        /// <summary>
        /// Empty in this stub; in the hook it hands the object back to the game to clean up, while
        /// here it stays in World.Objects until Delete is called.
        /// </summary>
        public void NoLongerNeeded()
        {
        }
    }
}

namespace GTA.Native
{
    /// <summary>The natives the script calls, answered from the world.</summary>
    public static class Function
    {
        public static void Call(string name, params object[] args)
        {
            Call<object>(name, args);
        }

        public static T Call<T>(string name, params object[] args)
        {
            object result = null;
            switch (name)
            {
                case "IS_CONTROL_PRESSED":
                    result = Game.HeldControls.Contains((int)args[1]);
                    break;
                case "HAS_CHAR_SPOTTED_CHAR_IN_FRONT":
                    result = ((Ped)args[0]).IsFacing((Ped)args[1], 90f);
                    break;
                case "IS_CHAR_FACING_CHAR":
                    result = ((Ped)args[0]).IsFacing((Ped)args[1], (float)args[2]);
                    break;
                case "IS_PED_CLIMBING":
                    result = ((Ped)args[0]).IsClimbing;
                    break;
                case "SET_CHAR_ANIM_CURRENT_TIME":
                    ((Ped)args[0]).SetAnimationTime((string)args[1], (string)args[2], (float)args[3]);
                    break;
                case "PRINT_STRING_WITH_LITERAL_STRING_NOW":
                    Console.WriteLine("text: " + args[1]);
                    break;
                // Natives other than the six above throw NotSupportedException here, whereas the
                // hook passes any native name on to the game.
                default:
                    throw new NotSupportedException(name);
            }
            return (T)result;
        }
    }
}
