/*
 * Holds the game's tunable numbers in nested static classes, each tied to one named directory of
 * the Game.Vada variable store. Globals.Register calls every nested Register. Each one looks up
 * its directory index with GetDirIndex and fetches the directory. It then pulls entries by string
 * key into a private 20-slot VarDir array and calls Set on each with a built-in value. The static
 * properties read a fixed slot back as Int or Float, so they depend on Register having run and on
 * the slot numbers in Register matching those in the accessors. P and G also expose their whole
 * directory, and P writes some settings back through its setters.
 */
namespace ProcGenGame
{
    internal class Globals
    {
        /// <summary>
        /// Must run before any accessor below is read, because until then the VarDir slots have not
        /// been assigned. Each nested Register writes only its own static fields and reads
        /// Game.Vada, so no group's setup uses another group's values.
        /// </summary>
        public static void Register()
        {
            Agents.Register();
            Asteroids.Register();
            AI.Register();
            Structures.Register();
            Missiles.Register();
            Camera.Register();
            G.Register();
            Menu.Register();
            P.Register();
        }

        public class Camera
        {
            /// <summary>
            /// Index of this group's directory in Game.Vada; it stays -1 until Register stores what
            /// GetDirIndex returns.
            /// </summary>
            private static int mDirIndex = -1;
            /// <summary>
            /// Slots are filled by Register at fixed positions; only slot 0 is used in this group,
            /// and the array has the same size of 20 as in every other group.
            /// </summary>
            private static VarDir[] mDirs = new VarDir[20];

            /// <summary>
            /// Returns the entry stored under the key EXTRAVIEW, which Register sets to 1000.
            /// </summary>
            public static float ViewSupplement { get { return mDirs[0].Float; } }

            public static void Register()
            {
                // The index is kept in mDirIndex; d is only a local handle used while the keys are
                // bound.
                mDirIndex = Game.Vada.GetDirIndex("camera");
                var d = Game.Vada[mDirIndex];
                mDirs[0] = d["EXTRAVIEW"]; mDirs[0].Set(1000);
            }
        }

        public class Missiles
        {
            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            /// <summary>
            /// The four ammo counts are Set to 1, 2, 4 and 8, doubling from one to the next.
            /// </summary>
            public static int AmmoAvailable1 { get { return mDirs[0].Int; } }
            public static int AmmoAvailable2 { get { return mDirs[1].Int; } }
            public static int AmmoAvailable3 { get { return mDirs[2].Int; } }
            public static int AmmoAvailable4 { get { return mDirs[3].Int; } }
            /// <summary>
            /// Damage, radius, speed and reload each come as a Min, Max and PowerRule triple in
            /// consecutive slots, 4 to 16.
            /// </summary>
            public static float DamageMin { get { return mDirs[4].Float; } }
            public static float DamageMax { get { return mDirs[5].Float; } }
            public static float DamagePowerRule { get { return mDirs[6].Float; } }
            public static float RadiusMin { get { return mDirs[7].Float; } }
            public static float RadiusMax { get { return mDirs[8].Float; } }
            public static float RadiusPowerRule { get { return mDirs[9].Float; } }
            public static float SpeedMin { get { return mDirs[10].Float; } }
            public static float SpeedMax { get { return mDirs[11].Float; } }
            public static float SpeedPowerRule { get { return mDirs[12].Float; } }
            public static float TriggerDistance { get { return mDirs[13].Float; } }
            public static float ReloadMin { get { return mDirs[14].Float; } }
            public static float ReloadMax { get { return mDirs[15].Float; } }
            public static float ReloadPowerRule { get { return mDirs[16].Float; } }
            public static float TurnRate { get { return mDirs[17].Float; } }

            /// <summary>
            /// Slot numbers here must match the accessor slots above, since both sides use bare
            /// indices; moving a line to another slot silently changes what a property returns.
            /// </summary>
            public static void Register()
            {
                mDirIndex = Game.Vada.GetDirIndex("missiles");
                var d = Game.Vada[mDirIndex];

                mDirs[0] = d["AmmoAvailable1"]; mDirs[0].Set(1);
                mDirs[1] = d["AmmoAvailable2"]; mDirs[1].Set(2);
                mDirs[2] = d["AmmoAvailable3"]; mDirs[2].Set(4);
                mDirs[3] = d["AmmoAvailable4"]; mDirs[3].Set(8);
                mDirs[4] = d["DamageMin"]; mDirs[4].Set(1);
                mDirs[5] = d["DamageMax"]; mDirs[5].Set(3);
                mDirs[6] = d["DamagePowerRule"]; mDirs[6].Set(2);
                mDirs[7] = d["RadiusMin"]; mDirs[7].Set(50);
                mDirs[8] = d["RadiusMax"]; mDirs[8].Set(400);
                mDirs[9] = d["RadiusPowerRule"]; mDirs[9].Set(4);
                // The stored keys are MinSpeed and MaxSpeed, while the accessors reading these
                // slots are named SpeedMin and SpeedMax.
                mDirs[10] = d["MinSpeed"]; mDirs[10].Set(50);
                mDirs[11] = d["MaxSpeed"]; mDirs[11].Set(500);
                mDirs[12] = d["SpeedPowerRule"]; mDirs[12].Set(3);
                mDirs[13] = d["TriggerDistance"]; mDirs[13].Set(30);
                mDirs[14] = d["ReloadMin"]; mDirs[14].Set(5);
                mDirs[15] = d["ReloadMax"]; mDirs[15].Set(1);
                // ReloadPowerRule reads this entry, whose key is ReloadRule rather than the
                // property's name.
                mDirs[16] = d["ReloadRule"]; mDirs[16].Set(1);
                mDirs[17] = d["TurnRate"]; mDirs[17].Set(3);
            }
        }

        public class Agents
        {
            private static int mDirIndex = -1;
            /// <summary>
            /// Slots 0 to 18 are used, and slot 14 holds the damage power rule, so the order of the
            /// accessors does not follow slot order.
            /// </summary>
            private static VarDir[] mDirs = new VarDir[20];

            public static float MaxSpeed { get { return mDirs[0].Float; } }
            public static float MinSpeed { get { return mDirs[1].Float; } }
            public static float SpeedPower { get { return mDirs[2].Float; } }
            /// <summary>
            /// WanderAttackTime reads the entry keyed CheckForEnemiesTimer, which is Set to 1.
            /// </summary>
            public static float WanderAttackTime { get { return mDirs[3].Float; } }
            public static float AttackRepeatTime { get { return mDirs[4].Float; } }
            public static float MinDamage { get { return mDirs[5].Float; } }
            public static float MaxDamage { get { return mDirs[6].Float; } }
            public static float DamagePower { get { return mDirs[14].Float; } }
            public static float MinAltitude { get { return mDirs[7].Float; } }
            public static float MaxAltitude { get { return mDirs[8].Float; } }
            public static float AttackDist { get { return mDirs[9].Float; } }
            /// <summary>
            /// BomVolume reads the AttackSoundVolume entry as an Int.
            /// </summary>
            public static int BomVolume { get { return mDirs[10].Int; } }
            public static int MinHealth { get { return mDirs[11].Int; } }
            public static int MaxHealth { get { return mDirs[12].Int; } }
            /// <summary>
            /// HealthPower reads the key EnergyHealthPowerRule, and the health bounds 5 and 100 are
            /// read as Int.
            /// </summary>
            public static float HealthPower { get { return mDirs[13].Float; } }
            public static float RegenRate { get { return mDirs[15].Float; } }
            public static float NoseLengthMin { get { return mDirs[16].Float; } }
            public static float NoseLengthMax { get { return mDirs[17].Float; } }
            public static float TurnRate { get { return mDirs[18].Float; } }

            public static void Register()
            {
                mDirIndex = Game.Vada.GetDirIndex("agents");
                var d = Game.Vada[mDirIndex];

                mDirs[0] = d["MaximumSpeed"]; mDirs[0].Set(400);
                mDirs[1] = d["MinimumSpeed"]; mDirs[1].Set(50);
                mDirs[2] = d["SpeedPowerRule"]; mDirs[2].Set(4);
                mDirs[3] = d["CheckForEnemiesTimer"]; mDirs[3].Set(1);
                mDirs[4] = d["AttackRepeatTime"]; mDirs[4].Set(0.5f);
                mDirs[5] = d["MinimumAgentDamage"]; mDirs[5].Set(1);
                mDirs[6] = d["MaximumAgentDamage"]; mDirs[6].Set(5);
                // Bound here between slots 6 and 7; its place in the list has no effect, because
                // each line names its slot explicitly.
                mDirs[14] = d["AgentDamagePowerRule"]; mDirs[14].Set(4);
                mDirs[7] = d["MinimumDesiredAltitude"]; mDirs[7].Set(50);
                mDirs[8] = d["MaximumDesiredAltitude"]; mDirs[8].Set(100);
                mDirs[9] = d["AttackAgentDistance"]; mDirs[9].Set(50);
                mDirs[10] = d["AttackSoundVolume"]; mDirs[10].Set((int)24);
                mDirs[11] = d["MinimumHealth"]; mDirs[11].Set(5);
                mDirs[12] = d["MaximumHealth"]; mDirs[12].Set(100);
                mDirs[13] = d["EnergyHealthPowerRule"]; mDirs[13].Set(4);
                mDirs[15] = d["RegenRate"]; mDirs[15].Set(0.1f);
                mDirs[16] = d["NoseLengthMin"]; mDirs[16].Set(1);
                mDirs[17] = d["NoseLengthMax"]; mDirs[17].Set(8);
                mDirs[18] = d["TurnRate"]; mDirs[18].Set(2);
            }
        }

        public class Asteroids
        {
            /// <summary>
            /// Declared ahead of the fields it writes; static field initialisers run before any
            /// static member can use them, so declaration order does not matter.
            /// </summary>
            public static void Register()
            {
                // The group name is held in a local only to pass to GetDirIndex; the index it
                // returns is what later lookups rely on.
                string group = "asteroids"; mDirIndex = Game.Vada.GetDirIndex(group); var d = Game.Vada[mDirIndex];
                // MaxVolume, TakeoverVolume and MaxNumStructures read the lower-case keys volume,
                // conquervolume and maxtrees.
                mDirs[0] = d["volume"]; mDirs[0].Set(30);
                mDirs[1] = d["conquervolume"]; mDirs[1].Set(64);
                mDirs[2] = d["maxtrees"]; mDirs[2].Set(5);
                // The radius range runs from 100 to 500, and the three SizeFrom entries are each
                // Set to 150.
                mDirs[3] = d["MinRadius"]; mDirs[3].Set(100);
                mDirs[4] = d["MaxRadius"]; mDirs[4].Set(500);
                mDirs[5] = d["SizeFromEnergy"]; mDirs[5].Set(150);
                mDirs[6] = d["SizeFromStrength"]; mDirs[6].Set(150);
                mDirs[7] = d["SizeFromSpeed"]; mDirs[7].Set(150);
                // AttributeMinimum is Set to 0.1 and is read as Float, while AttributeDivisions
                // (100) is read as Int.
                mDirs[8] = d["AttributeMinimum"]; mDirs[8].Set(0.1f);
                mDirs[9] = d["AttributeDivisions"]; mDirs[9].Set(100);
            }

            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            public static int MaxVolume { get { return mDirs[0].Int; } }
            public static int TakeoverVolume { get { return mDirs[1].Int; } }
            public static int MaxNumStructures { get { return mDirs[2].Int; } }
            public static float MinRadius { get { return mDirs[3].Float; } }
            public static float MaxRadius { get { return mDirs[4].Float; } }
            public static float SizeFromEnergy { get { return mDirs[5].Float; } }
            public static float SizeFromStrength { get { return mDirs[6].Float; } }
            public static float SizeFromSpeed { get { return mDirs[7].Float; } }
            public static float AttributeMinimum { get { return mDirs[8].Float; } }
            public static int AttributeDivisions { get { return mDirs[9].Int; } }
        }

        public class Structures
        {
            public static void Register()
            {
                string group = "structures"; mDirIndex = Game.Vada.GetDirIndex(group); var d = Game.Vada[mDirIndex];
                // TreeCost reads the entry keyed cost as an Int.
                mDirs[0] = d["cost"]; mDirs[0].Set(15);
                mDirs[1] = d["MinHealth"]; mDirs[1].Set(100);
                mDirs[2] = d["MaxHealth"]; mDirs[2].Set(300);
                mDirs[3] = d["HealthPowerRule"]; mDirs[3].Set(3);
                // Slots 15 to 18 are bound before slots 4 to 14; the order of the lines does not
                // matter, because each one names its slot.
                mDirs[15] = d["FullAgeDamageMultiplier"]; mDirs[15].Set(0.3f);
                mDirs[16] = d["ZeroAgeDamageMultiplier"]; mDirs[16].Set(1.0f);
                mDirs[17] = d["DamageReductionPower"]; mDirs[17].Set(3);
                mDirs[18] = d["RegenRate"]; mDirs[18].Set(0.1f);
                // The four level durations rise 30, 60, 90, 120, and the four spawn times below
                // fall 30, 22, 12, 9, one value for each numbered level.
                mDirs[4] = d["LevelDuration1"]; mDirs[4].Set(30);
                mDirs[5] = d["LevelDuration2"]; mDirs[5].Set(60);
                mDirs[6] = d["LevelDuration3"]; mDirs[6].Set(90);
                mDirs[7] = d["LevelDuration4"]; mDirs[7].Set(120);
                mDirs[8] = d["spawntime1"]; mDirs[8].Set(30);
                mDirs[9] = d["spawntime2"]; mDirs[9].Set(22);
                mDirs[10] = d["spawntime3"]; mDirs[10].Set(12);
                mDirs[11] = d["spawntime4"]; mDirs[11].Set(9);
                // SoundVolume is read as Float, while the volume entries of the other groups are
                // read as Int.
                mDirs[12] = d["SoundVolume"]; mDirs[12].Set(30);
                mDirs[13] = d["MinSoundTime"]; mDirs[13].Set(15);
                mDirs[14] = d["MaxSoundTime"]; mDirs[14].Set(100);
            }

            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            public static int TreeCost { get { return mDirs[0].Int; } }
            public static float MinHealth { get { return mDirs[1].Float; } }
            public static float MaxHealth { get { return mDirs[2].Float; } }
            public static float HealthPower { get { return mDirs[3].Float; } }
            public static float RegenRate { get { return mDirs[18].Float; } }
            public static float LevelTime1 { get { return mDirs[4].Float; } }
            public static float LevelTime2 { get { return mDirs[5].Float; } }
            public static float LevelTime3 { get { return mDirs[6].Float; } }
            public static float LevelTime4 { get { return mDirs[7].Float; } }
            public static float SpawnTime1 { get { return mDirs[8].Float; } }
            public static float SpawnTime2 { get { return mDirs[9].Float; } }
            public static float SpawnTime3 { get { return mDirs[10].Float; } }
            public static float SpawnTime4 { get { return mDirs[11].Float; } }
            public static float SoundVolume { get { return mDirs[12].Float; } }
            public static float MinSoundTime { get { return mDirs[13].Float; } }
            public static float MaxSoundTime { get { return mDirs[14].Float; } }
            /// <summary>
            /// MaxDamage reads the FullAgeDamageMultiplier slot and MinDamage the
            /// ZeroAgeDamageMultiplier slot; DamagePower reads DamageReductionPower.
            /// </summary>
            public static float MaxDamage { get { return mDirs[15].Float; } }
            public static float MinDamage { get { return mDirs[16].Float; } }
            public static float DamagePower { get { return mDirs[17].Float; } }
        }

        public class AI
        {
            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            /// <summary>
            /// The decision-time pair reads the keys MinTick and MaxTick, Set to 5 and 12.
            /// </summary>
            public static float MinDecisionTime { get { return mDirs[0].Float; } }
            public static float MaxDecisionTime { get { return mDirs[1].Float; } }
            /// <summary>
            /// GraceTimer reads the Grace entry, Set to 750, as an Int.
            /// </summary>
            public static int GraceTimer { get { return mDirs[2].Int; } }
            public static void Register()
            {
                string group = "AI"; mDirIndex = Game.Vada.GetDirIndex(group); var d = Game.Vada[mDirIndex];
                mDirs[0] = d["MinTick"]; mDirs[0].Set(5);
                mDirs[1] = d["MaxTick"]; mDirs[1].Set(12);
                mDirs[2] = d["Grace"]; mDirs[2].Set(750);
            }
        }

        public class Menu
        {
            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            /// <summary>
            /// SendVolume and AsteroidSelectRadius are read as Int, and MaxSendDist is read as
            /// Float from the key MaxSendDistance.
            /// </summary>
            public static int SendVolume { get { return mDirs[0].Int; } }
            public static int AsteroidSelectRadius { get { return mDirs[1].Int; } }
            public static float MaxSendDist { get { return mDirs[2].Float; } }
            public static void Register()
            {
                string group = "menu"; mDirIndex = Game.Vada.GetDirIndex(group); var d = Game.Vada[mDirIndex];
                mDirs[0] = d["sendvolume"]; mDirs[0].Set(20);
                mDirs[1] = d["asteroidSelectRadius"]; mDirs[1].Set(600);
                mDirs[2] = d["MaxSendDistance"]; mDirs[2].Set(2000);
            }
        }

        public class P
        {
            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            /// <summary>
            /// Returns the whole program directory through the index that Register stored, so
            /// callers can reach entries that have no accessor here.
            /// </summary>
            public static VarDir Dir => Game.Vada[mDirIndex];
            /// <summary>
            /// Hands out the VarDir itself rather than a value, so callers can read or change the
            /// music setting through it.
            /// </summary>
            public static VarDir MusicOn => mDirs[0];
            public static float ToolTipWait
            {
                // These setters write straight into the stored entry, so any later read of the
                // same entry sees the change.
                get => mDirs[1].Float;
                set => mDirs[1].Set(value);
            }
            public static float ToolTipWaitUI
            {
                get => mDirs[2].Float;
                set => mDirs[2].Set(value);
            }
            public static int AutoHide
            {
                get => mDirs[3].Int;
                set => mDirs[3].Set(value);
            }
            public static int FullScreen
            {
                get => mDirs[4].Int;
                set
                {
                    // The value is stored first and then applied to the window through
                    // Game.Instance; any non-zero value means full screen.
                    mDirs[4].Set(value);
                    Game.Instance.SetFullScreen(value != 0);
                }
            }
            public static int SeenHelp
            {
                get => mDirs[5].Int;
                set => mDirs[5].Set(value);
            }

            public static void Register()
            {
                // mDirIndex is assigned inside the indexer expression, so Dir later uses the same
                // directory as the bindings below.
                var d = Game.Vada[mDirIndex = Game.Vada.GetDirIndex("program")];
                mDirs[0] = d["music"]; mDirs[0].Set((int)(1));
                mDirs[1] = d["tooltiptime"]; mDirs[1].Set((float)0.25f);
                mDirs[2] = d["tooltiptimeui"]; mDirs[2].Set((float)0.25f);
                mDirs[3] = d["autohide"]; mDirs[3].Set((int)(0));
                // Register calls Set on the slot directly rather than going through the FullScreen
                // property, so registering never calls SetFullScreen.
                mDirs[4] = d["fullscreen"]; mDirs[4].Set((int)(0));
                mDirs[5] = d["seenhelp"]; mDirs[5].Set((int)(0));
            }
        }

        public class G
        {
            private static int mDirIndex = -1;
            private static VarDir[] mDirs = new VarDir[20];

            /// <summary>
            /// Returns the game directory by its stored index, in the same way as P.Dir.
            /// </summary>
            public static VarDir Dir => Game.Vada[mDirIndex];
            /// <summary>
            /// Each upper-case accessor reads the entry with the same key; all of them except
            /// GreysProbability are read as Int.
            /// </summary>
            public static int ENEMYFACTIONSMIN { get { return mDirs[0].Int; } }
            public static int ENEMYFACTIONSMAX { get { return mDirs[1].Int; } }
            public static int BELTRADIUS { get { return mDirs[2].Int; } }
            public static int BELTWIDTH { get { return mDirs[3].Int; } }
            public static int ASTEROIDS { get { return mDirs[4].Int; } }
            public static int MINASTEROIDSEPARATION { get { return mDirs[5].Int; } }
            public static int STARTINGSEEDLINGS { get { return mDirs[6].Int; } }
            public static int STARTINGSEEDLINGSPLAYER { get { return mDirs[7].Int; } }
            public static int MAXASTEROIDNEIGHBOURDIST { get { return mDirs[8].Int; } }

            public static float GreysProbability { get { return mDirs[9].Float; } }
            public static int GreysMin { get { return mDirs[10].Int; } }
            public static int GreysMax { get { return mDirs[11].Int; } }

            public static void Register()
            {
                string group = "game"; mDirIndex = Game.Vada.GetDirIndex(group); VarDir d = Game.Vada[mDirIndex];
                // d is fetched a second time, by name through GetDir, and that second handle is
                // the one used below; mDirIndex still keeps the index for Dir.
                d = Game.Vada.GetDir(group);
                // The enemy faction count bounds are Set to 3 and 6.
                mDirs[0] = d["ENEMYFACTIONSMIN"]; mDirs[0].Set(3);
                mDirs[1] = d["ENEMYFACTIONSMAX"]; mDirs[1].Set(6);
                // Belt radius 7000 and width 600 are Set alongside 52 asteroids with a minimum
                // separation of 2000.
                mDirs[2] = d["BELTRADIUS"]; mDirs[2].Set(7000);
                mDirs[3] = d["BELTWIDTH"]; mDirs[3].Set(600);
                mDirs[4] = d["ASTEROIDS"]; mDirs[4].Set(52);
                mDirs[5] = d["MINASTEROIDSEPARATION"]; mDirs[5].Set(2000);
                mDirs[6] = d["STARTINGSEEDLINGS"]; mDirs[6].Set(10);
                mDirs[7] = d["STARTINGSEEDLINGSPLAYER"]; mDirs[7].Set(20);
                mDirs[8] = d["MAXASTEROIDNEIGHBOURDIST"]; mDirs[8].Set(6000);
                // GreysProbability is Set with the whole number 20 but is read back as Float.
                mDirs[9] = d["GreysProbability"]; mDirs[9].Set(20);
                mDirs[10] = d["GreysMin"]; mDirs[10].Set(5);
                mDirs[11] = d["GreysMax"]; mDirs[11].Set(30);
            }
        }
    }
}
