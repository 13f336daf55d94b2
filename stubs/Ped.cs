// Stand-in for GTA IV and its script hook (ScriptHookDotNet), not the game: a ped that plays one
// animation at a time, walks to a GoTo target and turns, as far as a script sees it.
using System;
using System.Globalization;

namespace GTA
{
    public class Ped
    {
        /// <summary>Distance a walking ped covers in one frame.</summary>
        public const float WalkStep = 0.5f;

        /// <summary>Normalised time an animation plays on in one frame.</summary>
        public const float AnimationStep = 0.1f;

        bool exists = true;
        Vector3? walkTarget;
        string animationSet, animationName;
        float animationTime;

        public Ped(string name, Gender gender, Vector3 position, float heading, int money)
        {
            Name = name;
            Gender = gender;
            Position = position;
            Heading = heading;
            Money = money;
            isAliveAndWell = true;
            Weapons = new WeaponCollection();
            Task = new PedTasks(this);
            Animation = new PedAnimation(this);
            World.Peds.Add(this);
        }

        public string Name { get; private set; }
        public Gender Gender { get; private set; }
        public Vector3 Position { get; set; }
        /// <summary>Degrees: 0 faces +Y, 90 faces -X.</summary>
        public float Heading { get; set; }
        public Vector3 Velocity { get; set; }
        public int Money { get; set; }
        public WeaponCollection Weapons { get; private set; }
        public PedTasks Task { get; private set; }
        public PedAnimation Animation { get; private set; }
        public Vehicle CurrentVehicle { get; set; }
        public bool isSwimming { get; set; }
        public bool IsClimbing { get; set; }
        public bool isAliveAndWell { get; set; }
        public bool BlockPermanentEvents { get; set; }

        public PedType PedType
        {
            get { return Gender == Gender.Female ? PedType.CivFemale : PedType.CivMale; }
        }

        public bool isInVehicle()
        {
            return CurrentVehicle != null;
        }

        public bool Exists()
        {
            return exists;
        }

        /// <summary>Host side: the ped leaves the world.</summary>
        public void Delete()
        {
            exists = false;
        }

        /// <summary>
        /// Empty in this stub; in the hook it lets the game remove the ped when it wants, while
        /// here the ped stays in World.Peds.
        /// </summary>
        public void NoLongerNeeded()
        {
        }

        public void BecomeMissionCharacter()
        {
        }

        /// <summary>Moves the ped by the vector turned to its heading.</summary>
        public void ApplyForceRelative(Vector3 force)
        {
            // Unlike the game, which pushes the ped through its physics, the position jumps at
            // once by the turned vector, so a force of length 1 moves the ped exactly 1.
            double radians = Heading * Math.PI / 180.0;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            Position += new Vector3(force.X * cos - force.Y * sin, force.X * sin + force.Y * cos, force.Z);
        }

        internal bool IsFacing(Ped other, float angle)
        {
            float difference = Math.Abs((HeadingTo(other.Position) - Heading + 540f) % 360f - 180f);
            return difference <= angle;
        }

        float HeadingTo(Vector3 target)
        {
            double degrees = Math.Atan2(-(target.X - Position.X), target.Y - Position.Y) * 180.0 / Math.PI;
            return (float)((degrees + 360.0) % 360.0);
        }

        internal void Play(AnimationSet set, string name)
        {
            animationSet = set.ToString();
            animationName = name;
            animationTime = 0f;
            Console.WriteLine(Name + " plays " + animationSet + "/" + name);
        }

        internal bool IsPlaying(string set, string name)
        {
            return animationSet == set && animationName == name;
        }

        internal float GetAnimationTime(string set, string name)
        {
            return IsPlaying(set, name) ? animationTime : 0f;
        }

        internal void SetAnimationTime(string set, string name, float time)
        {
            if (IsPlaying(set, name)) animationTime = time;
        }

        /// <summary>Host side: the ped's own move ends its animation.</summary>
        public void StopAnimation()
        {
            animationSet = animationName = null;
        }

        internal void WalkTo(Vector3? target)
        {
            walkTarget = target;
        }

        internal void TurnTo(Vector3 target)
        {
            Heading = HeadingTo(target);
        }

        internal void Frame()
        {
            if (animationName != null) animationTime = Math.Min(1f, animationTime + AnimationStep);
            if (walkTarget == null || !isAliveAndWell) return;

            Vector3 target = walkTarget.Value;
            float distance = Position.DistanceTo(target);
            if (distance > 0f) Heading = HeadingTo(target);
            if (distance <= WalkStep)
            {
                Position = target;
                walkTarget = null;
            }
            else
            {
                float share = WalkStep / distance;
                Position += new Vector3((target.X - Position.X) * share, (target.Y - Position.Y) * share, (target.Z - Position.Z) * share);
            }
        }

        public override string ToString()
        {
            string playing = animationName == null ? "nothing"
                : animationSet + "/" + animationName + " " + animationTime.ToString("0.00", CultureInfo.InvariantCulture);
            return Name + " at " + Position + " heading " + Heading.ToString("0", CultureInfo.InvariantCulture)
                + " plays " + playing + " money " + Money
                + (walkTarget != null ? " walking to " + walkTarget.Value : "")
                + (isInVehicle() ? " in car" : "") + (isAliveAndWell ? "" : " dead") + (exists ? "" : " gone");
        }
    }

    public class PedAnimation
    {
        readonly Ped ped;

        internal PedAnimation(Ped ped)
        {
            this.ped = ped;
        }

        /// <summary>
        /// Speed and flags are ignored here: the animation always advances by AnimationStep each
        /// frame and stops at 1 rather than looping or holding as the flags would direct in the
        /// game.
        /// </summary>
        public void Play(AnimationSet set, string name, float speed, AnimationFlags flags)
        {
            ped.Play(set, name);
        }

        public bool isPlaying(AnimationSet set, string name)
        {
            return ped.IsPlaying(set.ToString(), name);
        }

        public float GetCurrentAnimationTime(AnimationSet set, string name)
        {
            return ped.GetAnimationTime(set.ToString(), name);
        }
    }

    public class PedTasks
    {
        readonly Ped ped;

        internal PedTasks(Ped ped)
        {
            this.ped = ped;
        }

        public bool AlwaysKeepTask { get; set; }

        /// <summary>
        /// Speed and flags are ignored here as well, and the ped starts the animation at once.
        /// </summary>
        public void PlayAnimation(AnimationSet set, string name, float speed, AnimationFlags flags)
        {
            ped.Play(set, name);
        }

        public void GoTo(Vector3 position)
        {
            ped.WalkTo(position);
        }

        public void TurnTo(Ped other)
        {
            ped.TurnTo(other.Position);
        }

        public void ClearAll()
        {
            ped.StopAnimation();
            ped.WalkTo(null);
        }

        /// <summary>
        /// Does the same as ClearAll in this stub; in the game it also breaks off the ped's current
        /// action on the spot.
        /// </summary>
        public void ClearAllImmediately()
        {
            ClearAll();
        }
    }

    public class WeaponCollection
    {
        public Weapon CurrentType { get; set; }
    }

    public class Vehicle
    {
        readonly Ped driver;

        public Vehicle(Ped driver)
        {
            this.driver = driver;
        }

        public void SoundHorn(int duration)
        {
            Console.WriteLine(driver.Name + "'s car honks " + duration + " ms");
        }
    }
}
