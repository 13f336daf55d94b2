/*
 * Adds extra player moves to the game: a crawl mode, dive rolls and slides while running, happy
 * and angry gestures, and two dances that draw in nearby pedestrians. Key presses arrive in
 * Main_KeyDown, which starts an action or, while crawling, passes the key to CrawlKeyDown. Crawl
 * movement and each dance mode run as Tick handlers that are attached when they start and detached
 * when they end. The dance handlers share four parallel lists (audience, goToTimes, goToPositions,
 * animPlayingList) that use the same index for the same ped, so every add and removal must touch
 * all four. Many steps block with Wait(0) until an animation reports that it is playing or has
 * reached a given normalised time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Native;
namespace PlayerMovement
{
    /// <summary>
    /// A Script whose constructor hooks KeyDown and Tick; every other member runs from those events
    /// or from handlers attached later.
    /// </summary>
    public class Main : Script
    {
        //Crawl anim names
        private const string CRAWL_FORWARD = "crawl_fwd_loop";
        private const string CRAWL_SLIDE_RIGHT = "crawl_slide_right";
        private const string CRAWL_SLIDE_LEFT = "crawl_slide_left";
        private const string CRAWL_ROLL_RIGHT = "crawl_roll_right";
        private const string CRAWL_ROLL_LEFT = "crawl_roll_left";
        private const string CRAWL_IDLE = "crawl_idle";
        /// <summary>
        /// GET_UP_FAST is the clip CrawlKeyDown plays from getUpAnims when crawling ends and the
        /// player was not crouched when the crawl began.
        /// </summary>
        private const string GET_UP_NORMAL = "get_up_normal";
        private const string GET_UP_SLOW = "get_up_slow";
        private const string GET_UP_INJURED = "get_up_injured";
        private const string GET_UP_FAST = "get_up_fast";


        //Crouch anim names
        private const string CROUCH_IDLE = "idle";
        private const string CROUCH_GET_UP = "crouchidle2idle";
        /// <summary>
        /// StartCrawl plays this clip to lower a standing player before the crawl idle starts.
        /// </summary>
        private const string CROUCH_DOWN = "idle2crouchidle";

        //Cover dive names
        private const string DIVE_ROLL_HIGH = "high_l_pistol";
        /// <summary>
        /// DiveRoll uses the low roll while crouched and the high roll otherwise. Slide uses a high
        /// left or right clip when ArmedRifle is true and a low one otherwise.
        /// </summary>
        private const string DIVE_ROLL_LOW = "low_l_pistol";
        private const string SLIDE_HIGH_LEFT = "high_l_rifle";
        private const string SLIDE_HIGH_RIGHT = "high_r_rifle";
        private const string SLIDE_LOW_LEFT = "low_l_rifle";
        private const string SLIDE_LOW_RIGHT = "low_r_rifle";

        //Vaulting
        private const string VAULT_START = "vault_start";

        //Misc
        private const string MISSDWAYNEDANCE = "dance_loop_b";

        //Settings keys
        Keys
            DANCE_PARTY_KEY,
            DANCE_FOR_MONEY_KEY,
            HAPPY_GESTURE_KEY,
            ANGRY_GESTURE_KEY,
            SLIDE_KEY,
            ROLL_KEY,
            CRAWL_KEY,
            CRAWL_ROLL_RIGHT_KEY,
            CRAWL_ROLL_LEFT_KEY;

        //Monitoring booleans
        bool
          isCrawling,
          wasCrouched,
          isDancing,
          isDancingForMoney;

        /// <summary>
        /// Normalised time written into the forward crawl clip while crawling backward. It is set
        /// to 1 when a crawl starts and whenever the crawl idle is restarted, so each backward
        /// crawl counts down from the end of the clip.
        /// </summary>
        float crawlTime;

        /// <summary>
        /// One shared generator serves dance choice, watcher clip choice, the tipper draw and the
        /// slide side.
        /// </summary>
        Random random;

        /// <summary>
        /// These sets are built once in the constructor. currentDance is the exception: each new
        /// dance start replaces it.
        /// </summary>
        AnimationSet
             crawlAnims,
             getUpAnims,
             crouchAnims,
             coverDiveAnims,
             climbAnims,
             missDwayne3Anims,
             currentDance,
             watchAnims,
             gestureAnims,
             mpGestureAnims,
             nikoGestureAnims;

        /// <summary>
        /// Together with currentDance, this names the clip the player has to keep playing. EndDance
        /// ends the dance on the first update where it is no longer playing.
        /// </summary>
        string
            currentDanceName;

        /// <summary>
        /// gaveMoneyList holds peds that have already tipped. It survives between dances so
        /// GetAudienceDanceForMoney skips those peds. audience holds the peds recruited for the
        /// running dance.
        /// </summary>
        List<Ped>
            gaveMoneyList,
            audience;

        /// <summary>
        /// goToTimes[i] is the GameTime of the last GoTo or TurnTo given to audience[i]. Both
        /// throttles in the ticks measure from this one value.
        /// </summary>
        List<int> goToTimes;

        /// <summary>
        /// goToPositions[i] is the spot near the player chosen when audience[i] was recruited. It
        /// is not updated if the player moves afterwards.
        /// </summary>
        List<Vector3> goToPositions;

        /// <summary>
        /// animPlayingList[i] is the clip audience[i] plays once it is close and facing the player:
        /// a dance, a watcher cheer, or the give clip for tippers.
        /// </summary>
        List<AnimationInfo> animPlayingList;

        /// <summary>
        /// CrawlMove_Tick accepts this native control check on pad 0, control 6, as an alternative
        /// to holding the FirstPerson key for sideways crawling.
        /// </summary>
        private bool LeftTriggerPressed()
        {
            return Function.Call<bool>("IS_CONTROL_PRESSED", 0, 6);
        }

        private bool PlayerIsCrouched()
        {
            // Returns true as soon as any listed clip from the four crouch movement sets is
            // playing. The || chain stops at the first match. StartCrawl and DiveRoll both use
            // this result.
            return Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "run")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "walk_turn_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "rstop_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "wstop_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "crouchidle2idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "run_turn_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "walk_turn_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "turn_360_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "walk")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "wstart")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "idle2crouchidle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "wstop_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "turn_360_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "run_turn_l2")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "run_turn_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "rstop_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch"), "run_turn_r2")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_hgun"), "idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_hgun"), "fire")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "run")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "walk_turn_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "rstop_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "wstop_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "crouchidle2idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "run_turn_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "crouch_roll_bwd")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "walk_turn_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "turn_360_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "walk")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "crouch_roll_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "crouch_roll_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "wstart")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "idle2crouchidle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "wstop_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "crouch_roll_fwd")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "turn_360_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "run_turn_l2")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "run_turn_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "rstop_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rifle"), "run_turn_r2")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "run")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "walk_turn_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "rstop_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "wstop_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "crouchidle2idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "run_turn_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "idle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "walk_turn_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "turn_360_r")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "walk")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "wstart")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "idle2crouchidle")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "wstop_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "turn_360_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "run_turn_l2")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "run_turn_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "rstop_l")
                || Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_crouch_rpg"), "run_turn_r2");
        }

        private bool ArmedRifle()
        {
            // True when the current weapon type equals any listed entry. Slide uses this to choose
            // between the high and low slide clips.
            return Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Rifle_AK47
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Rifle_M4
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Shotgun_Baretta
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Shotgun_Basic
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.SniperRifle_Basic
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.SniperRifle_M40A1
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_14
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_15
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_10
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_1
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_11
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_2
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Episodic_1
                || Game.LocalPlayer.Character.Weapons.CurrentType == Weapon.Heavy_RocketLauncher;
        }

        private bool PlayerMoving()
        {
            // True while any of the four directional move keys is held. The wait loops in Slide
            // and DiveRoll use it.
            return Game.isGameKeyPressed(GameKey.MoveLeftOnly) 
                || Game.isGameKeyPressed(GameKey.MoveRightOnly) 
                || Game.isGameKeyPressed(GameKey.MoveForwardOnly) 
                || Game.isGameKeyPressed(GameKey.MoveBackwardOnly);
        }

        private bool SeenByPedFront(Ped ped)
        {
            // Native check that the ped has spotted the player in front of it. Both recruiting
            // methods require this before a ped can join.
            return Function.Call<bool>("HAS_CHAR_SPOTTED_CHAR_IN_FRONT", ped, Game.LocalPlayer.Character);
        }

        private bool IsPedFacing(Ped ped, float angle = 25f)
        {
            // Native facing test within the given angle, 25 by default. When it is false, the
            // dance ticks give the ped a TurnTo task.
            return Function.Call<bool>("IS_CHAR_FACING_CHAR", ped, Game.LocalPlayer.Character, angle);
        }

        public Main()
        {
            //Initialize
            animPlayingList = new List<AnimationInfo>();
            // The lists are created before any Tick is attached, because DanceDebugTick reads
            // audience from its first run.
            audience = new List<Ped>();
            gaveMoneyList = new List<Ped>();
            goToTimes = new List<int>();
            goToPositions = new List<Vector3>();
            random = new Random();

            //********DANCE ANIMATIONS********
            watchAnims = new AnimationSet("amb@watch_melee");

            //********CRAWL ANIMATIONS********
            crawlAnims = new AnimationSet("misskbtruck");
            getUpAnims = new AnimationSet("get_up");
            crouchAnims = new AnimationSet("move_crouch");
            coverDiveAnims = new AnimationSet("cover_dive");
            climbAnims = new AnimationSet("climb_std");
            missDwayne3Anims = new AnimationSet("missdwayne3");
            gestureAnims = new AnimationSet("gestures@male");
            nikoGestureAnims = new AnimationSet("gestures@niko");
            mpGestureAnims = new AnimationSet("gestures@mp_male");

            // KeyDown and DanceDebugTick stay attached for the script's lifetime. AudienceTick,
            // DanceForMoneyTick and CrawlMove_Tick are attached and detached as needed.
            KeyDown += Main_KeyDown;
            Tick += DanceDebugTick;

            //****SETTINGS*****

            DANCE_PARTY_KEY = Settings.GetValueKey("DANCE_REVOLUTION", Keys.OemQuestion);
            DANCE_FOR_MONEY_KEY = Settings.GetValueKey("DANCE_FOR_MONEY", Keys.OemPeriod);
            HAPPY_GESTURE_KEY = Settings.GetValueKey("HAPPY_GESTURE", Keys.OemQuotes);
            ANGRY_GESTURE_KEY = Settings.GetValueKey("ANGRY_GESTURE", Keys.OemSemicolon);
            ROLL_KEY = Settings.GetValueKey("DIVE_ROLL", Keys.X);
            SLIDE_KEY = Settings.GetValueKey("SLIDE", Keys.V);
            CRAWL_KEY = Settings.GetValueKey("CRAWL", Keys.T);
            CRAWL_ROLL_LEFT_KEY = Settings.GetValueKey("CRAWL_ROLL_LEFT", Keys.E);
            // This defaults to X like ROLL_KEY. The two don't collide: while crawling,
            // Main_KeyDown passes every key to CrawlKeyDown and returns, so X rolls in a crawl and
            // dives otherwise.
            CRAWL_ROLL_RIGHT_KEY = Settings.GetValueKey("CRAWL_ROLL_RIGHT", Keys.X);
        }

        private void DanceDebugTick(object sender, EventArgs e)
        {
            // With nobody recruited, nothing is drawn, so this handler shows text only during a
            // dance.
            if (audience.Count == 0) return;

            string debugText = "";

            // Builds one line per audience member from three of the parallel lists, so it depends
            // on them staying aligned by index.
            for (int i = 0; i < audience.Count; i++)
            {
                debugText +=
                "Type: " +
                audience[i].PedType +
                " GoToTime: " +
                goToTimes[i] +
                " Gto Pos: " +
                goToPositions[i] +
                Environment.NewLine;
            }

            Game.DisplayText(debugText);
        }

        private void AudienceTick(object sender, EventArgs e)
        {
            //If the player is no longer dancing, remove the tick.
            if (EndDance(AudienceTick)) return;

            // Walks backward so that RemoveAt inside the loop does not shift an unvisited ped into
            // an index that was already passed.
            for (int i = audience.Count - 1; i > -1; i--)
            {
                // Peds that no longer exist are dropped before any property is read from them.
                if (!audience[i].Exists())
                {
                    RemoveFromAllLists(i);
                    continue;
                }

                // Dead or injured peds are released and removed, and the loop moves on.
                if (CleanDeadAudience(i)) continue;

                //Make them run to the same position as the player
                if (audience[i].Position.DistanceTo(Game.LocalPlayer.Character.Position) > 3f)
                {
                    // Re-issues GoTo at most every 2000 ms. For example, with goToTimes[i] = 10000
                    // and GameTime = 11600, a TurnTo would be allowed (1600 > 1500) but a GoTo
                    // would not (1600 < 2000).
                    if ((Game.GameTime - goToTimes[i]) > 2000)
                    {
                        goToTimes[i] = Game.GameTime;
                        audience[i].Task.GoTo(goToPositions[i]);
                    }
                }
                //Turn to face the player
                else if (!IsPedFacing(audience[i]))
                {
                    // TurnTo uses a shorter 1500 ms throttle, measured from the same timestamp.
                    if ((Game.GameTime - goToTimes[i] > 1500))
                    {
                        goToTimes[i] = Game.GameTime;
                        audience[i].Task.TurnTo(Game.LocalPlayer.Character);
                    }
                }
                else
                {
                    // Dancers get Unknown01 added to Unknown05; the watcher cheer clips from
                    // watchAnims do not.
                    var animationFlags = AnimationFlags.Unknown05;

                    if (animPlayingList[i].AnimSet != watchAnims)
                    {
                        animationFlags |= AnimationFlags.Unknown01;
                    }


                    // Re-sends the clip every frame until it reports playing. Each Wait(0) holds
                    // this tick on one ped until that ped's clip starts.
                    while (!audience[i].Animation.isPlaying(animPlayingList[i].AnimSet, animPlayingList[i].Name))
                    {
                        audience[i].Task.PlayAnimation(animPlayingList[i].AnimSet, animPlayingList[i].Name, 3.5f, animationFlags);
                        Wait(0);
                    }
                }
            }
        }

        private void DanceForMoneyTick(object sender, EventArgs e)
        {
            //If the player is no longer dancing, remove the tick.
            if (EndDance(DanceForMoneyTick))
            {
                // When the dance ends, every world object using the cash pile model is deleted.
                // This includes the props that tippers dropped during the dance.
                foreach (GTA.Object obj in World.GetAllObjects())
                {
                    if (obj.Exists() && obj.Model == Model.FromString("CJ_CASH_PILE_1"))
                    {
                        obj.Delete();
                    }
                }
                return;
            }

            for (int i = audience.Count - 1; i > -1; i--)
            {
                if (!audience[i].Exists())
                {
                    RemoveFromAllLists(i);
                    continue;
                }
                if (CleanDeadAudience(i)) continue;

                //Make them run to the same position as the player
                if (audience[i].Position.DistanceTo(Game.LocalPlayer.Character.Position) > 2f)
                {
                    // Same 2000 ms GoTo throttle as AudienceTick, but tippers must come within 2
                    // units instead of 3.
                    if ((Game.GameTime - goToTimes[i]) > 2000)
                    {
                        goToTimes[i] = Game.GameTime;
                        audience[i].Task.GoTo(goToPositions[i]);
                    }
                }
                //Turn to face the player
                else if (!IsPedFacing(audience[i]))
                {
                    if ((Game.GameTime - goToTimes[i] > 1500))
                    {
                        goToTimes[i] = Game.GameTime;
                        audience[i].Task.TurnTo(Game.LocalPlayer.Character);
                    }
                }
                else
                {
                    // A close, facing tipper gets a cash prop in its hand and then waits through
                    // the give clip before its money moves to the player.
                    DropMoney(i, CreateMoney(i));

                    // The tipper is released right after paying and is removed from the lists, so
                    // each tipper pays at most once per recruitment.
                    audience[i].NoLongerNeeded();

                    if (audience[i].isAliveAndWell)
                    {
                        audience[i].BlockPermanentEvents = false;
                        audience[i].Task.ClearAllImmediately();
                    }

                    // The ped has already been put on gaveMoneyList inside DropMoney.
                    RemoveFromAllLists(i);
                }
            }
        }

        /// <summary>
        /// Checked every update: once the player's dance has stopped, removes the tick and releases
        /// the audience.
        /// </summary>
        /// <param name="tick">The dance's tick handler.</param>
        /// <returns>If true, the dance has ended and the calling tick should return.</returns>
        private bool EndDance(EventHandler tick)
        {
            // The dance lasts only as long as the player's chosen clip keeps playing. It ends once
            // that clip stops for any reason.
            if (!Game.LocalPlayer.Character.Animation.isPlaying(currentDance, currentDanceName))
            {
                Text("I'll be here all week ladies and gentleman", 2000);
                // Detaches whichever tick handler was passed in, so both dance modes share this
                // method.
                Tick -= tick;
                // Both flags are cleared, so either dance can start next.
                isDancing = isDancingForMoney = false;

                // Each surviving ped gets its event blocking lifted and its tasks cleared, undoing
                // the setup from AddToAudience or AddToTippers.
                for (int i = audience.Count - 1; i > -1; i--)
                {
                    if (audience[i].Exists())
                    {
                        audience[i].NoLongerNeeded();

                        if (audience[i].isAliveAndWell)
                        {
                            audience[i].BlockPermanentEvents = false;
                            audience[i].Task.ClearAllImmediately();
                        }
                    }
                }

                // All four parallel lists are cleared together so they stay aligned.
                audience.Clear();
                goToTimes.Clear();
                goToPositions.Clear();
                animPlayingList.Clear();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases and removes the ped at i if it is gone or not alive and well. A true result
        /// tells the calling loop to skip to the next index.
        /// </summary>
        private bool CleanDeadAudience(int i)
        {
            if (!audience[i].Exists() || !audience[i].isAliveAndWell)
            {
                audience[i].NoLongerNeeded();

                RemoveFromAllLists(i);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every removal from the dance lists goes through here, so the four lists always keep the
        /// same length and order.
        /// </summary>
        private void RemoveFromAllLists(int i)
        {
            audience.RemoveAt(i);
            goToTimes.RemoveAt(i);
            goToPositions.RemoveAt(i);
            animPlayingList.RemoveAt(i);
        }

        private AnimationInfo ChooseDance()
        {
            // Next(0, 8) returns 0 to 7. Values 0 to 6 select specific cases and 7 falls to
            // default, so each of the eight dances has a 1 in 8 chance.
            int choice = random.Next(0, 8);

            switch (choice)
            {
                case 0:
                    return new AnimationInfo(missDwayne3Anims, MISSDWAYNEDANCE);
                case 1:
                    return new AnimationInfo(new AnimationSet("amb@dance_femidl_a"), "loop_a");
                case 2:
                    return new AnimationInfo(new AnimationSet("amb@dance_femidl_b"), "loop_b");
                case 3:
                    return new AnimationInfo(new AnimationSet("amb@dance_femidl_c"), "loop_c");
                case 4:
                    return new AnimationInfo(new AnimationSet("amb@dance_maleidl_a"), "loop_a");
                case 5:
                    return new AnimationInfo(new AnimationSet("amb@dance_maleidl_b"), "loop_b");
                case 6:
                    return new AnimationInfo(new AnimationSet("amb@dance_maleidl_c"), "loop_c");
                default:
                    return new AnimationInfo(new AnimationSet("amb@dance_maleidl_d"), "loop_d");
            }
        }

        private void AddToAudience(Ped ped)
        {
            // The ped ignores events, holds its tasks and becomes a mission character until
            // EndDance or a dance tick reverses this.
            ped.BlockPermanentEvents = true;
            ped.Task.AlwaysKeepTask = true;
            ped.Task.ClearAll();
            ped.BecomeMissionCharacter();

            audience.Add(ped);
            // Starting the timestamp at now means AudienceTick waits 2000 ms before re-issuing a
            // GoTo to this ped.
            goToTimes.Add(Game.GameTime);

            //Watching Male or dancing female
            if (ped.Gender == Gender.Female)
            {
                // Female peds dance with a clip from ChooseDance; all other peds get a watcher
                // cheer.
                animPlayingList.Add(ChooseDance());
            }
            else
            {
                // Next(97, 102) returns 97 to 101, which cast to char gives 'a' to 'e', so the
                // clip is cheer_on_fight_a to cheer_on_fight_e.
                int r = random.Next(97, 102);
                animPlayingList.Add(new AnimationInfo(watchAnims, "cheer_on_fight_" + (char)r));
            }

            //The following code makes them run to a certain point.
            //They stop when they are within a certain distance of that point.
            Vector3 spot = Game.LocalPlayer.Character.Position.Around(2.5f);
            // The target is a random point within 2.5 units of the player, fixed at the moment of
            // recruitment.
            goToPositions.Add(spot);

            // A GoTo is issued only beyond 3 units, the same distance AudienceTick uses to keep a
            // ped walking.
            if (ped.Position.DistanceTo(Game.LocalPlayer.Character.Position) > 3f)
            {
                ped.Task.GoTo(spot);
            }
        }

        private void AddToTippers(Ped ped)
        {
            // Same setup as AddToAudience. Tippers get a tighter target spot and a different clip.
            ped.BlockPermanentEvents = true;
            ped.Task.AlwaysKeepTask = true;
            ped.Task.ClearAll();
            ped.BecomeMissionCharacter();

            audience.Add(ped);
            goToTimes.Add(Game.GameTime);
            // Every tipper plays the same give animation. DropMoney waits for it to reach its end
            // or stop.
            animPlayingList.Add(new AnimationInfo(new AnimationSet("amb@beg_standing"), "give_obj"));

            //The following code makes them run to a certain point.
            //They stop when they are within a certain distance of that point.
            Vector3 spot = Game.LocalPlayer.Character.Position.Around(1.5f);
            // Tippers aim for a point within 1.5 units and are sent only if more than 1 unit from
            // the player. DanceForMoneyTick then keeps them walking while beyond 2 units.
            goToPositions.Add(spot);

            if (ped.Position.DistanceTo(Game.LocalPlayer.Character.Position) > 1f)
            {
                ped.Task.GoTo(spot);
            }
        }

        private void GetAudience()
        {
            // Scans peds within 20 units of the player. The player is excluded, as are peds that
            // don't exist, aren't alive and well, or haven't spotted the player in front.
            foreach (Ped ped in World.GetPeds(Game.LocalPlayer.Character.Position, 20f))
            {
                if (ped.Exists()
                    && ped != Game.LocalPlayer.Character
                    && ped.isAliveAndWell
                    && SeenByPedFront(ped))
                {
                    if (ped.isInVehicle())
                    {
                        // A ped in a vehicle sounds its horn instead of joining. It is checked
                        // again on each later dance key press.
                        ped.CurrentVehicle.SoundHorn(3000);
                    }
                    else if (!audience.Contains(ped))
                    {
                        // The Contains check stops a repeated key press from adding the same ped
                        // twice and breaking the alignment of the lists.
                        AddToAudience(ped);
                    }
                }
            }
        }

        private void GetAudienceDanceForMoney()
        {
            foreach (Ped ped in World.GetPeds(Game.LocalPlayer.Character.Position, 20f))
            {
                // Next(0, 10) <= 6 is true for 0 to 6, so about 7 in 10 eligible peds join. The
                // draw happens for each existing ped before the remaining checks run.
                if (ped.Exists()
                    && random.Next(0, 10) <= 6
                    && ped != Game.LocalPlayer.Character
                    && ped.isAliveAndWell
                    && SeenByPedFront(ped)
                    && !gaveMoneyList.Contains(ped)
                    && !audience.Contains(ped))
                {
                    AddToTippers(ped);
                }
            }
        }

        private void StartDance()
        {
            // The two dance modes are exclusive; a key for one does nothing while the other runs.
            if (isDancingForMoney)
            {
                return;
            }
            // The tick is attached only once. Pressing the key again mid-dance picks a new dance
            // and recruits more peds.
            if (!isDancing)
            {
                isDancing = true;
                Tick += AudienceTick;
            }

            AnimationInfo dance = ChooseDance();
            currentDance = dance.AnimSet;
            currentDanceName = dance.Name;

            // StartAnimOnPlayer does not return until the clip plays, so the next EndDance check
            // sees the new dance as running.
            StartAnimOnPlayer(currentDance, currentDanceName, 1f, AnimationFlags.Unknown11 | AnimationFlags.Unknown01);

            GetAudience();
        }

        private void StartDanceForMoney()
        {
            if (isDancing) 
            {
                return;
            }

            // Dead or vanished peds are pruned from gaveMoneyList before a new money dance starts.
            for (int i = gaveMoneyList.Count - 1; i > -1; i--)
            {
                if (!gaveMoneyList[i].Exists() || !gaveMoneyList[i].isAliveAndWell)
                {
                    gaveMoneyList.RemoveAt(i);
                }
            }

            if (!isDancingForMoney)
            {
                isDancingForMoney = true;
                // Attached once, like AudienceTick. Repeated presses reuse the running handler.
                Tick += DanceForMoneyTick;
            }

            AnimationInfo dance = ChooseDance();
            currentDance = dance.AnimSet;
            currentDanceName = dance.Name;

            StartAnimOnPlayer(currentDance, currentDanceName, 1f, AnimationFlags.Unknown11 | AnimationFlags.Unknown01);

            // Tippers are drawn fresh on each press. Anyone already in the audience or in
            // gaveMoneyList is skipped.
            GetAudienceDanceForMoney();
        }

        private GTA.Object CreateMoney(int i)
        {
            // The prop is created 100 units above the ped and then attached to its right hand at a
            // small offset.
            GTA.Object moneyProp = World.CreateObject(new Model("CJ_CASH_PILE_1"), audience[i].Position + new Vector3(0f, 0f, 100f));
            moneyProp.AttachToPed(audience[i], Bone.RightHand, new Vector3(0.1f, 0.1f, 0f), new Vector3(0f, 0f, 0f));

            return moneyProp;
        }

        private void DropMoney(int i, GTA.Object drop)
        {
            // Waits until the give animation is playing, then until its normalised time reaches 1,
            // the end of the clip, or until it stops playing (the ped was killed or interrupted).
            // Only then are the ped's cash moved to the player and the ped's money set to 0.
            while (!audience[i].Animation.isPlaying(animPlayingList[i].AnimSet, animPlayingList[i].Name))
            {
                audience[i].Animation.Play(animPlayingList[i].AnimSet, animPlayingList[i].Name, 1f, AnimationFlags.Unknown01);
                Wait(0);
            }
            while (audience[i].Animation.isPlaying(animPlayingList[i].AnimSet, animPlayingList[i].Name)
                && audience[i].Animation.GetCurrentAnimationTime(animPlayingList[i].AnimSet, animPlayingList[i].Name) < 1f)
            {
                Wait(0);
            }

            // The ped's whole money total is added to the player's, and the ped is left with 0.
            Game.LocalPlayer.Money += audience[i].Money;
            audience[i].Money = 0;

            //Don't allow this ped to be picked as a tipper again
            gaveMoneyList.Add(audience[i]);

            // Detaching leaves the prop in the world after the handoff. The cash model sweep in
            // DanceForMoneyTick removes it when the dance ends.
            drop.Detach();
            drop.NoLongerNeeded();
        }

        private void Main_KeyDown(object sender, GTA.KeyEventArgs e)
        {
            // No move starts while the player is in a vehicle, swimming or climbing. This includes
            // the crawl keys, so a crawl can't be left from those states.
            if (Game.LocalPlayer.Character.isInVehicle() || Game.LocalPlayer.Character.isSwimming) 
            {
                return;
            }

            if (Function.Call<bool>("IS_PED_CLIMBING", Game.LocalPlayer.Character))
            {
                return;
            }

            // While crawling, every key goes to CrawlKeyDown and none of the actions below can
            // start.
            if (isCrawling)
            {
                CrawlKeyDown(e);
                return;
            }

            //If you push the dance party key, begin the dance
            if (e.Key == DANCE_PARTY_KEY)
            {
                // The checks are separate ifs, not else-if, so a key bound to several actions runs
                // each of them in this order.
                StartDance();
            }
            if (e.Key == DANCE_FOR_MONEY_KEY)
            {
                StartDanceForMoney();
            }
            if (e.Key == HAPPY_GESTURE_KEY)
            {
                // Gestures.GetGestureInfo supplies the set and clip for the mood, which is then
                // played on the player.
                AnimationInfo gesture = Gestures.GetGestureInfo(Mood.Happy);
                Game.LocalPlayer.Character.Animation.Play(gesture.AnimSet, gesture.Name, 3.5f, AnimationFlags.Unknown11 | AnimationFlags.Unknown09);
            }
            if (e.Key == ANGRY_GESTURE_KEY)
            {
                AnimationInfo gesture = Gestures.GetGestureInfo(Mood.Angry);
                Game.LocalPlayer.Character.Animation.Play(gesture.AnimSet, gesture.Name, 3.5f, AnimationFlags.Unknown11 | AnimationFlags.Unknown09);
            }
            if (e.Key == ROLL_KEY)
            {
                // DiveRoll and Slide do nothing unless the player is already moving faster than 3.
                DiveRoll();
            }
            if (e.Key == SLIDE_KEY)
            {
                Slide();
            }
            if (e.Key == CRAWL_KEY)
            {
                StartCrawl();
            }         
        }

        private void CrawlKeyDown(GTA.KeyEventArgs e)
        {
            //Exit crawl mode
            if (e.Key == CRAWL_KEY)
            {
                // The movement tick is detached first so it can't restart a crawl clip over the
                // get-up.
                Tick -= CrawlMove_Tick;

                // The exit clip depends on wasCrouched, which StartCrawl recorded: a standing
                // start gets up fast, and a crouched start returns to the crouch idle at its last
                // frame.
                if (!wasCrouched)
                {
                    Game.LocalPlayer.Character.Task.PlayAnimation(getUpAnims, GET_UP_FAST, 3.5f, AnimationFlags.Unknown01);
                }
                else
                {
                    wasCrouched = false;
                    StartAnimOnPlayer(crouchAnims, CROUCH_IDLE, 3.5f, AnimationFlags.Unknown01);

                    //Look as though no transition has taken place
                    SetAnimationTime(crouchAnims, CROUCH_IDLE, 1f);
                }

                // isCrawling is cleared last. From the next key press on, Main_KeyDown handles
                // keys normally again.
                isCrawling = false;
            }

            //Roll right
            if (e.Key == CRAWL_ROLL_RIGHT_KEY)
            {
                // The roll runs at speed 15. The loop blocks until its normalised time reaches 1,
                // and then the crawl idle resumes.
                StartAnimOnPlayer(crawlAnims, CRAWL_ROLL_RIGHT, 15, AnimationFlags.Unknown10 | AnimationFlags.Unknown06 | AnimationFlags.Unknown01);

                while (Game.LocalPlayer.Character.Animation.GetCurrentAnimationTime(crawlAnims, CRAWL_ROLL_RIGHT) < 1f)
                {
                    Wait(0);
                }

                Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_IDLE, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
            }

            //Roll left
            if (e.Key == CRAWL_ROLL_LEFT_KEY)
            {
                StartAnimOnPlayer(crawlAnims, CRAWL_ROLL_LEFT, 15, AnimationFlags.Unknown10 | AnimationFlags.Unknown06 | AnimationFlags.Unknown01);

                while (Game.LocalPlayer.Character.Animation.GetCurrentAnimationTime(crawlAnims, CRAWL_ROLL_LEFT) < 1f)
                {
                    // The left roll also stops waiting once the move_player walk clip plays; the
                    // right roll has no such exit.
                    if (Game.LocalPlayer.Character.Animation.isPlaying(new AnimationSet("move_player"), "walk")) 
                    { 
                        break; 
                    }

                    Wait(0);
                }

                Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_IDLE, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
            }
        }

        private void CrawlMove_Tick(object sender, EventArgs e)
        {
            //Move forward
            if (Game.isGameKeyPressed(GameKey.MoveForwardOnly))
            {
                // The forward loop is started only when not already playing, so holding the key
                // doesn't restart it every tick.
                if (!Game.LocalPlayer.Character.Animation.isPlaying(crawlAnims, CRAWL_FORWARD))
                {
                    Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_FORWARD, 20f, AnimationFlags.Unknown11 | AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
                }
            }
            //Move backward
            else if (Game.isGameKeyPressed(GameKey.MoveBackwardOnly))
            {
                // Backward crawling pushes the player back by 0.5 each tick and plays the forward
                // loop in reverse by stepping its time down.
                Game.LocalPlayer.Character.ApplyForceRelative(Vector3.RelativeBack * 0.5f);

                if (!Game.LocalPlayer.Character.Animation.isPlaying(crawlAnims, CRAWL_FORWARD))
                {
                    Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_FORWARD, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);                    
                }
                // Starting from 1, crawlTime goes 0.99, 0.98, and so on. The first value below 0
                // wraps to 0.99, so the reversed loop repeats.
                crawlTime -= 0.01f;
                crawlTime = crawlTime < 0f ? 0.99f : crawlTime;
                SetAnimationTime(crawlAnims, CRAWL_FORWARD, crawlTime);
            }
            //Move left
            else if (Game.isGameKeyPressed(GameKey.MoveLeftOnly) && (Game.isGameKeyPressed(GameKey.FirstPerson) || LeftTriggerPressed()))
            {
                // Sideways crawling needs the move key plus either the FirstPerson key or the pad
                // control in LeftTriggerPressed. A move key alone falls through to idle.
                if (!Game.LocalPlayer.Character.Animation.isPlaying(crawlAnims, CRAWL_SLIDE_LEFT))
                {
                    Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_SLIDE_LEFT, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
                }
                // A sideways force of 0.25 is applied each tick while the keys are held.
                Game.LocalPlayer.Character.ApplyForceRelative(Vector3.RelativeRight * 0.25f);
            }
            //Move Right
            else if (Game.isGameKeyPressed(GameKey.MoveRightOnly) && (Game.isGameKeyPressed(GameKey.FirstPerson) || LeftTriggerPressed()))
            {
                if (!Game.LocalPlayer.Character.Animation.isPlaying(crawlAnims, CRAWL_SLIDE_RIGHT))
                {
                    Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_SLIDE_RIGHT, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
                }
                Game.LocalPlayer.Character.ApplyForceRelative(Vector3.RelativeLeft * 0.25f);
            }
            else if (!Game.LocalPlayer.Character.Animation.isPlaying(crawlAnims, CRAWL_IDLE))
            {
                // Switching to idle resets crawlTime, so the next backward crawl starts from the
                // end of the clip.
                crawlTime = 1f;
                Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_IDLE, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
            }
        }

        private void StartCrawl()
        {
            // Recorded so that CrawlKeyDown can return the player to the same stance later.
            wasCrouched = PlayerIsCrouched();

            Tick += CrawlMove_Tick;
            crawlTime = 1f;
            if (!wasCrouched)
            {
                Game.LocalPlayer.Character.Task.PlayAnimation(crouchAnims, CROUCH_DOWN, 5f, AnimationFlags.Unknown01);
                // A standing player first plays the crouch-down clip, and the crawl idle starts
                // once that clip reaches 0.3 of its length.
                while (Game.LocalPlayer.Character.Animation.GetCurrentAnimationTime(crouchAnims, CROUCH_DOWN) < 0.3f)
                {
                    Wait(0);
                }
            }

            Game.LocalPlayer.Character.Task.PlayAnimation(crawlAnims, CRAWL_IDLE, 3.5f, AnimationFlags.Unknown05 | AnimationFlags.Unknown01);
            // isCrawling is set only after the crawl idle starts, so keys pressed during the
            // transition still go through the normal path.
            isCrawling = true;
        }

        private void Slide()
        {
            // Does nothing unless the player's speed is above 3.
            if (Game.LocalPlayer.Character.Velocity.Length() > 3.0f)
            {
                // Next(0, 2) gives 0 or 1, so left and right are equally likely.
                bool slideLeft = random.Next(0, 2) == 0;

                string slideName = 
                    ArmedRifle()
                    ? slideLeft
                        ? SLIDE_HIGH_LEFT
                        : SLIDE_HIGH_RIGHT
                    : slideLeft
                        ? SLIDE_LOW_LEFT
                        : SLIDE_LOW_RIGHT;

                StartAnimOnPlayer(coverDiveAnims, slideName, 3.5f, AnimationFlags.Unknown11 | AnimationFlags.Unknown01);

                // Waits while the slide plays below 0.75 of its length, or while no move key is
                // held. If the player lets go, the wait lasts until a move key is pressed again.
                while (
                    (Game.LocalPlayer.Character.Animation.isPlaying(coverDiveAnims, slideName)
                    && Game.LocalPlayer.Character.Animation.GetCurrentAnimationTime(coverDiveAnims, slideName) < 0.75f)
                    || !PlayerMoving())
                {
                    Wait(0);
                }
                    
                // Jumping to time 1 finishes the slide clip at once.
                SetAnimationTime(coverDiveAnims, slideName, 1f);                
            }
        }

        private void DiveRoll()
        {
            if (Game.LocalPlayer.Character.Velocity.Length() > 3.0f)
            {
                // The low roll is used while crouched, and the high roll otherwise.
                string diveName = PlayerIsCrouched() ? DIVE_ROLL_LOW : DIVE_ROLL_HIGH;

                float timeToWait = 0.75f;
                StartAnimOnPlayer(coverDiveAnims, diveName, 3.5f, AnimationFlags.Unknown11 | AnimationFlags.Unknown01);

                // Same wait rule as Slide: the roll must pass 0.75 of its length or stop playing,
                // and a move key must be held.
                while ((Game.LocalPlayer.Character.Animation.isPlaying(coverDiveAnims, diveName)
                        && Game.LocalPlayer.Character.Animation.GetCurrentAnimationTime(coverDiveAnims, diveName) < timeToWait)
                        || !PlayerMoving())
                {
                    Wait(0);
                }

                SetAnimationTime(coverDiveAnims, diveName, 1f);
            }
        }

        private void StartAnimOnPlayer(AnimationSet anims, string animName, float speed = 1f, AnimationFlags flags = AnimationFlags.None)
        {
            // Re-sends the clip every frame and does not return until the player reports it
            // playing. Every caller waits here first.
            while (!Game.LocalPlayer.Character.Animation.isPlaying(anims, animName))
            {
                Game.LocalPlayer.Character.Task.PlayAnimation(anims, animName, speed, flags);
                Wait(0);
            }
        }

        private void SetAnimationTime(AnimationSet anims, string name, float time)
        {
            // Sets the player's clip to the given normalised time. The set's ToString() text is
            // passed as the set name.
            Function.Call("SET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, anims.ToString(), name, time);
        }

        private void Text(string text, int duration = 2000)
        {
            // Prints the literal text for the given duration. EndDance uses it for the closing
            // line.
            Function.Call("PRINT_STRING_WITH_LITERAL_STRING_NOW", "STRING", text, duration, 1);
        }
    }
}
