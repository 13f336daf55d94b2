// Stand-in for GTA IV and its script hook (ScriptHookDotNet), not the game: its value types and enums,
// with the members the script uses.
using System;
using System.Globalization;

namespace GTA
{
    public struct Vector3
    {
        static readonly Random random = new Random();

        public static readonly Vector3 RelativeBack = new Vector3(0f, -1f, 0f);
        public static readonly Vector3 RelativeLeft = new Vector3(-1f, 0f, 0f);
        public static readonly Vector3 RelativeRight = new Vector3(1f, 0f, 0f);

        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public float DistanceTo(Vector3 other)
        {
            return new Vector3(X - other.X, Y - other.Y, Z - other.Z).Length();
        }

        /// <summary>A random point at the given distance, on the same level.</summary>
        public Vector3 Around(float distance)
        {
            double angle = random.NextDouble() * 2.0 * Math.PI;
            return new Vector3(X + distance * (float)Math.Cos(angle), Y + distance * (float)Math.Sin(angle), Z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator *(Vector3 v, float factor)
        {
            return new Vector3(v.X * factor, v.Y * factor, v.Z * factor);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z);
        }
    }

    public struct Model
    {
        readonly string name;

        public Model(string name)
        {
            this.name = name;
        }

        public static Model FromString(string name)
        {
            return new Model(name);
        }

        public static bool operator ==(Model a, Model b)
        {
            return a.name == b.name;
        }

        public static bool operator !=(Model a, Model b)
        {
            return a.name != b.name;
        }

        public override bool Equals(object other)
        {
            return other is Model && this == (Model)other;
        }

        public override int GetHashCode()
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class AnimationSet
    {
        readonly string name;

        public AnimationSet(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    [Flags]
    public enum AnimationFlags
    {
        None = 0,
        Unknown01 = 1 << 0,
        Unknown05 = 1 << 4,
        Unknown06 = 1 << 5,
        Unknown09 = 1 << 8,
        Unknown10 = 1 << 9,
        Unknown11 = 1 << 10
    }

    public enum Bone { RightHand }

    public enum Gender { Male, Female }

    public enum PedType { CivMale, CivFemale }

    public enum GameKey { MoveForwardOnly, MoveBackwardOnly, MoveLeftOnly, MoveRightOnly, FirstPerson }

    /// <summary>
    /// Only these weapons exist in this stub, while the hook's enum has many more, so "player
    /// weapon" with any other name fails to parse.
    /// </summary>
    public enum Weapon
    {
        Unarmed,
        Rifle_AK47, Rifle_M4, Shotgun_Baretta, Shotgun_Basic, SniperRifle_Basic, SniperRifle_M40A1, Heavy_RocketLauncher,
        Episodic_1, Episodic_2, Episodic_10, Episodic_11, Episodic_14, Episodic_15
    }
}
