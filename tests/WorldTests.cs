/*
 * Gameplay tests in the level Hub, run on the live program. Each test gets a running Hub through
 * InHub, moves the ship with GameHost.FlyTo, places mobs with script lines through the global
 * parser, and then follows the game frame by frame with GameHost.Until and GameHost.Frames. Game
 * state is read and changed inside GameHost.Do. The tests share one running game, so InHub keeps
 * the game in progress when it passes the test's check. Several tests end by passing 100000 damage
 * to AttackedBy on what they spawned, because a later test may reuse the same game.
 */
using System;
using Sce.PlayStation.Core.Input;
using Xunit;
using ZalsaLix;

/// <summary>
/// The world in play in the entry level Hub: the hidden player colony Hideout Hub.cfg
/// places at 464,464, the enemy colony Thicket at 448,176 with one tree at 448,184, and mobs a
/// test places as a level script would, through the script parser (SpawnFlora, SpawnSeedlings,
/// SpawnEntities, SpawnDataCan lines) in the free south-east, clear of Hub's own things.
/// </summary>
public class WorldTests
{
    /// <summary>
    /// This is read again on every use, so a ship replaced by a restart in InHub is the one seen
    /// afterwards.
    /// </summary>
    static PlayerShip Ship { get { return App.sGame.mPlayerShip; } }

    /// <summary>
    /// The game in progress is kept only when it is in Hub, the ship is alive and ready() holds.
    /// Otherwise a new game is started, and ready is not checked again.
    /// </summary>
    static void InHub(Func<bool> ready)
    {
        GameHost.ToGame();
        // Because of short-circuiting, ready() runs only when the level is Hub and the ship is
        // alive, and it runs inside Do like every other game read.
        if (!GameHost.Do(() => Level.sFilename == "Hub" && Ship.IsAlive && ready()))
        {
            // ToGame has already been called above, so it is the trip through the main menu that
            // replaces the game that failed the check.
            GameHost.ToMainMenu();
            GameHost.ToGame();
        }
    }

    /// <summary>
    /// A line of level script, run the way a level script or the developer prompt runs it.
    /// </summary>
    static void Script(string line)
    {
        // Parse runs inside Do, so the spawned mob is already in place when Script returns, and
        // callers look it up on the next line.
        GameHost.Do(() => App.sGlobalParser.Parse(line, false, false));
    }

    /// <summary>
    /// Closes the popups Hub's OnPickup script raises, until the game runs again.
    /// </summary>
    static void ClosePopups()
    {
        // This prefers an enabled formatted popup over an enabled plain one. It returns null when
        // neither is open or both are disabled.
        Func<GuiPanel> open = () =>
        {
            GuiPanel fmt = GameHost.Top<PopupTextFmtPanel>(), text = GameHost.Top<PopupTextPanel>();
            return fmt != null && !fmt.Disabled ? fmt : text != null && !text.Disabled ? text : null;
        };
        // Each pass waits up to 60 for an enabled popup and presses its first button. The loop
        // ends only when no popup appears within that wait, which closes a chain of popups one at
        // a time.
        while (GameHost.Until(() => open() != null, 60))
        {
            // The panel is picked once on the game side, and Press then gets a function that
            // returns that same panel.
            GuiPanel panel = GameHost.Do(open);
            GameHost.Press(() => panel, GuiIds.PopupText_Button1);
        }
        // Closing the popups must leave the game unpaused. Tests that check a pickup's effect
        // before calling this do so while the popup still holds the game.
        Assert.True(GameHost.Until(() => !App.sGame.IsPaused));
    }

    static T Find<T>(Vector2 at) where T : Mob
    {
        // This returns the first active mob of type T within 1 unit of the point, or null when
        // there is none. The Entity cast means T must be a kind of Entity, or the search throws.
        return GameHost.Do(() => (T)App.sMobManager.ActiveMobs.Find(m => m is T && (((Entity)m).mPosition - at).magnitude < 1));
    }

    /// <summary>
    /// The particles the particle manager holds: live, queued and pooled.
    /// </summary>
    static int ParticlesHeld()
    {
        // The three private collections are counted in a single Do, so the live, queued and pooled
        // particles come from the same moment.
        return GameHost.Do(() =>
        {
            int count = 0;
            foreach (string field in new[] { "m_Particles", "m_ParticlesToAdd", "m_ParticlesInactive" })
                count += ((System.Collections.ICollection)typeof(ParticleManager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App.sParticleManager)).Count;
            return count;
        });
    }

    [Fact]
    public void FlyingIntoAHiddenPlayerColonyDiscoversIt()
    {
        // No player colony may be discovered yet, so the later count of 1 can only come from
        // Hideout.
        InHub(() => Colony.sDiscoveredPlayerColonyCount == 0);
        Colony hideout = GameHost.Do(() => Colony.GetColony("Hideout"));
        Assert.True(GameHost.Do(() => hideout.mHidden == true && hideout.IsPlayer));

        // Hideout's position in Hub.cfg.
        GameHost.FlyTo(new Vector2(464, 464));
        Assert.True(GameHost.Until(() => Colony.sDiscoveredPlayerColonyCount == 1, 60));
        // The script parameter must match the static count.
        Assert.Equal(1, GameHost.Do(() => TTScript.Get("Param.DiscoveredPlayerColonyCount").Integer));
        Assert.True(GameHost.Do(() => hideout.mHidden == false));
    }

    [Fact]
    public void DestroyingTheLastTreeOfAnEnemyColonyConquersIt()
    {
        // Thicket must still be an enemy colony and the attack mode must be All, otherwise the
        // game is restarted.
        InHub(() => !Colony.GetColony("Thicket").IsPlayer && App.sPlayerState.AttackMode == PlayerState.AttackModes.All);
        Colony thicket = GameHost.Do(() => Colony.GetColony("Thicket"));
        // The tree is taken before the fight so its IsAlive can be checked after the conquest.
        Flora tree = GameHost.Do(() => App.sFloraManager.mFloraList.Find(f => (f.mPosition - new Vector2(448, 184)).magnitude < 1));
        int conquered = GameHost.Do(() => Colony.sConqueredColonyCount);

        // This point is 30 units south of the tree at 448,184; the ship stays there for up to 900
        // until Thicket turns player.
        GameHost.FlyTo(new Vector2(448, 214));
        Assert.True(GameHost.Until(() => thicket.IsPlayer, 900));
        Assert.False(GameHost.Do(() => tree.IsAlive));
        // The check is relative to the count read before, so colonies conquered by earlier tests
        // in the same game do not matter.
        Assert.Equal(conquered + 1, GameHost.Do(() => TTScript.Get("Param.ConqueredColonyCount").Integer));
        // A player Terraformer must now stand within 24 units of the colony centre at 448,176.
        Assert.True(GameHost.Do(() => App.sFloraManager.mFloraList.Exists(f => f.IsAlive && f.Team.IsPlayer && f.IsSpecies("Terraformer") && (f.mPosition - new Vector2(448, 176)).magnitude < 24)));
    }

    [Fact]
    public void FloraPlantedNearTheShipWakesAndGrowsALevel()
    {
        InHub(() => true);
        // At 360,420 the ship is 56 units from the plant at 416,420, and the plant must stay
        // dormant there for 30 frames.
        GameHost.FlyTo(new Vector2(360, 420));
        // NoSnap keeps the exact position, so the 1-unit search on the next line finds the plant.
        Script("SpawnFlora Type Default Team Player Position 416 420 NoSnap Angle 0 Level 0 Dormant -1");
        Flora flora = GameHost.Do(() => App.sFloraManager.mFloraList.Find(f => f.IsAlive && (f.mPosition - new Vector2(416, 420)).magnitude < 1));
        Assert.True(GameHost.Do(() => flora.IsDormant && flora.CurrentLevel == 0));
        GameHost.Frames(30);
        Assert.True(GameHost.Do(() => flora.IsDormant));

        // At 400,420 the ship is 16 units away, and this must wake the flora and bring it to level
        // 1.
        GameHost.FlyTo(new Vector2(400, 420));
        Assert.True(GameHost.Until(() => flora.CurrentLevel == 1, 900));
        Assert.False(GameHost.Do(() => flora.IsDormant));
    }

    [Fact]
    public void GrassIsScatteredOverOpenGroundAndRefusedWhereTheAreaIsAllScenery()
    {
        InHub(() => true);
        // Counts are taken relative to the number before the spawn, so grass already in the level
        // does not matter.
        int grass = GameHost.Do(() => App.sGrassManager.mGrassInstanceList.Count);
        Script("SpawnGrassArea Type Default Position 360 420 Size 32 32 Amount 3");
        Assert.Equal(grass + 3, GameHost.Do(() => App.sGrassManager.mGrassInstanceList.Count));

        // Beyond the level's edge every spot reads as scenery: the spawn gives up, not hangs.
        System.Threading.Thread spawn = new System.Threading.Thread(() => Script("SpawnGrassArea Type Default Position -64 -64 Size 16 16 Amount 1")) { IsBackground = true };
        spawn.Start();
        Assert.True(spawn.Join(30000), "the spawn returned");
        Assert.Equal(grass + 3, GameHost.Do(() => App.sGrassManager.mGrassInstanceList.Count));
    }

    [Fact]
    public void ASentrySeedlingAttacksTheShipOnceItComesInRange()
    {
        InHub(() => true);
        GameHost.FlyTo(new Vector2(400, 380));
        // With the ship at 400,380 the sentry at 400,440 is 60 units away and must stay Idle. At
        // 400,420 it is 20 away and must switch to Attack.
        Script("SpawnSeedlings Type SentrySeedling Count 1 Position 400 440 Team Enemy Attributes 1 1 1");
        Seedling seedling = Find<Seedling>(new Vector2(400, 440));
        GameHost.Frames(20);
        Assert.Equal("Idle", GameHost.Do(() => seedling.mStateMachineData.mState.Name));

        float health = GameHost.Do(() => Ship.Health);
        GameHost.FlyTo(new Vector2(400, 420));
        Assert.True(GameHost.Until(() => seedling.mStateMachineData.mState.Name == "Attack", 120));
        Assert.True(GameHost.Until(() => Ship.Health < health, 180));
        GameHost.Do(() => seedling.AttackedBy(null, 100000));
    }

    [Fact]
    public void AMineExplodesAsTheShipComesNearAndDamagesIt()
    {
        InHub(() => true);
        // The 60 frames let the ship settle, and the mine is placed 8 units east of where the ship
        // actually stands, so it is in range at once.
        GameHost.FlyTo(new Vector2(330, 420));
        GameHost.Frames(60);
        float health = GameHost.Do(() => Ship.Health);
        Vector2 at = GameHost.Do(() => Ship.mPosition) + new Vector2(8, 0);
        Script("SpawnEntities Type ProximityMine Position " + at.x + " " + at.y + " Team Enemy");
        Explosive mine = Find<Explosive>(at);

        // The particle count is read after the spawn and before the blast.
        int particles = ParticlesHeld();
        Assert.True(GameHost.Until(() => !mine.IsAlive, 120));
        // The blast must take away more than 9 health.
        Assert.True(GameHost.Do(() => Ship.Health) < health - 9);

        // The blast's particles are taken from the particle pool, so the count held stays the same.
        Assert.Equal(particles, ParticlesHeld());
    }

    [Fact]
    public void AnInvisibilityPickupHidesTheShipUntilItsTimerRunsOut()
    {
        InHub(() => true);
        GameHost.FlyTo(new Vector2(330, 440));
        Script("SpawnEntities Type InvisibilityPickup Position 345 440");
        // Flying stops as soon as the ship holds the pickup, and the ship is checked before
        // ClosePopups lets the game run on.
        GameHost.FlyTo(new Vector2(345, 440), 0, () => Ship.mPickupType == Pickup.PickupTypes.Invisibility);
        Assert.False(GameHost.Do(() => Ship.IsTargetable));
        ClosePopups();

        // The timer must run out within 300, after which the ship is targetable again.
        Assert.True(GameHost.Until(() => Ship.mPickupType == Pickup.PickupTypes.Unknown, 300));
        Assert.True(GameHost.Do(() => Ship.IsTargetable));

        // A second one, which the mob pool hands back used, is collected the same way.
        Script("SpawnEntities Type InvisibilityPickup Position 345 440");
        GameHost.FlyTo(new Vector2(345, 440), 0, () => Ship.mPickupType == Pickup.PickupTypes.Invisibility);
        Assert.False(GameHost.Do(() => Ship.IsTargetable));
        ClosePopups();
    }

    /// <summary>
    /// The ship waits 15 units west of the spot. It then flies onto the can until PlayerState
    /// records the ID.
    /// </summary>
    static void CollectCan(string id)
    {
        GameHost.FlyTo(new Vector2(330, 460));
        Script("SpawnDataCan ID " + id + " Position 345 460");
        GameHost.FlyTo(new Vector2(345, 460), 0, () => App.sPlayerState.CollectedDataCan(id));
        ClosePopups();
    }

    [Fact]
    public void ADataCanisterIsCollectedCountedAndListed()
    {
        // Hub1 must not be collected yet, so the collection counted here is the first.
        InHub(() => !App.sPlayerState.CollectedDataCan("Hub1"));
        int collected = GameHost.Do(() => Pickup.sCollectedDataCannisterCount);
        CollectCan("Hub1");
        Assert.Equal(collected + 1, GameHost.Do(() => TTScript.Get("Param.CollectedDataCannisterCount").Integer));
        Assert.Contains("Hub1", GameHost.Do(() => App.sPlayerState.DataCannisters));
        // The collected can must no longer be at its spot.
        Assert.Null(Find<Pickup>(new Vector2(345, 460)));
    }

    [Fact]
    public void AnAlreadyCollectedCanisterIsCountedButNotSpawnedAgain()
    {
        InHub(() => true);
        // This makes sure Hub1 is already collected before it is spawned again.
        if (!GameHost.Do(() => App.sPlayerState.CollectedDataCan("Hub1")))
            CollectCan("Hub1");
        int initial = GameHost.Do(() => Pickup.sInitialDataCannisterCount);
        int collected = GameHost.Do(() => Pickup.sCollectedDataCannisterCount);

        // Spawning a collected ID places no pickup, but it still adds one to both the initial and
        // the collected counts.
        Script("SpawnDataCan ID Hub1 Position 345 460");
        Assert.Null(Find<Pickup>(new Vector2(345, 460)));
        Assert.Equal(initial + 1, GameHost.Do(() => Pickup.sInitialDataCannisterCount));
        Assert.Equal(collected + 1, GameHost.Do(() => Pickup.sCollectedDataCannisterCount));
    }
    /// <summary>
    /// An enemy SoloShip spawned at an offset from the ship, once the ship is flown to 330,400.
    /// </summary>
    static SoloShip SpawnSoloShip(Vector2 offset)
    {
        // The ship is moved to 330,400 and given 30 frames to settle. The solo ship is placed
        // relative to where the ship actually stands, and the second 30 frames let it start
        // running before a caller reads its state.
        InHub(() => true);
        GameHost.FlyTo(new Vector2(330, 400));
        GameHost.Frames(30);
        Vector2 at = GameHost.Do(() => Ship.mPosition) + offset;
        Script("SpawnSoloShip Type SoloShip Position " + at.x + " " + at.y + " Team Enemy Level 0 Path None");
        SoloShip solo = Find<SoloShip>(at);
        GameHost.Frames(30);
        return solo;
    }

    [Fact]
    public void ASoloShipWaitsUntilAttackedThenHuntsAndFiresAtTheShip()
    {
        // The solo ship starts 44 units east of the ship.
        SoloShip solo = SpawnSoloShip(new Vector2(44, 0));
        Assert.Equal("Wait", GameHost.Do(() => solo.mStateMachineData.mState.Name));

        float health = GameHost.Do(() => Ship.Health);
        // The state is checked in the next Do, so AttackedBy must switch the solo ship to Hunt
        // straight away.
        GameHost.Do(() => solo.AttackedBy(Ship, 1));
        Assert.Equal("Hunt", GameHost.Do(() => solo.mStateMachineData.mState.Name));
        Assert.True(GameHost.Until(() => Ship.Health < health, 300));
        GameHost.Do(() => solo.AttackedBy(null, 100000));
    }

    /// <summary>
    /// A pacifier blast (speed 0.5, as Artifacts.cfg sets) slows a hunting ship but does not stop
    /// it.
    /// </summary>
    [Fact]
    public void APacifiedSoloShipStillClosesInOnTheShip()
    {
        // The solo ship starts 100 units from the ship along y. After 60 frames it must have moved
        // more than 20 units while still pacified.
        SoloShip solo = SpawnSoloShip(new Vector2(0, 100));
        Vector2 at = GameHost.Do(() => solo.mPosition);
        GameHost.Do(() => { solo.AttackedBy(Ship, 1); solo.EnterPacified(20, 0.25f, 0.5f); });
        GameHost.Frames(60);
        Assert.True(GameHost.Do(() => solo.IsPacified && (solo.mPosition - at).magnitude > 20), "closing in");
        GameHost.Do(() => solo.AttackedBy(null, 100000));
    }

    [Fact]
    public void ABombPickupCountsDownInPlaceAndBlastsWhileInvulnerabilityGoesToTheShip()
    {
        InHub(() => true);
        GameHost.FlyTo(new Vector2(330, 440));
        // Invulnerability is gained first, and the health used later is read after that.
        Script("SpawnEntities Type InvulnerabilityPickup Position 345 440");
        GameHost.FlyTo(new Vector2(345, 440), 0, () => Ship.mPickupType == Pickup.PickupTypes.Invulnerability);
        ClosePopups();
        Assert.True(GameHost.Do(() => Ship.mPickupType == Pickup.PickupTypes.Invulnerability));

        // The seedling at 360,470 is 15 units from the bomb at 360,455.
        Script("SpawnSeedlings Type Seedling Count 1 Position 360 470 Team Enemy Attributes 1 1 1");
        Seedling seedling = Find<Seedling>(new Vector2(360, 470));
        Script("SpawnEntities Type BombPickup Position 360 455");
        Pickup bomb = Find<Pickup>(new Vector2(360, 455));
        float health = GameHost.Do(() => Ship.Health);
        // Touching the bomb turns on its behaviour, but right after that it is still an active mob
        // and the seedling is still alive, so it counts down rather than blowing up on contact.
        GameHost.FlyTo(new Vector2(360, 455), 0, () => bomb.mBehaviourEnabled);
        Func<bool> bombThere = () => App.sMobManager.ActiveMobs.Contains(bomb);
        Assert.True(GameHost.Do(bombThere));
        Assert.True(GameHost.Do(() => seedling.IsAlive));
        ClosePopups();
        Assert.True(GameHost.Until(() => !bombThere() && !seedling.IsAlive, 120));
        // The blast must kill the seedling without taking health from the invulnerable ship.
        Assert.True(GameHost.Do(() => Ship.Health) >= health);
    }
    [Fact]
    public void AMineShotDownBlowsUpTheMineNextToItInTheSameChain()
    {
        InHub(() => true);
        GameHost.FlyTo(new Vector2(290, 380));
        // The two mines are 20 units apart.
        Script("SpawnEntities Type ChainMine Position 345 380 Team Enemy");
        Script("SpawnEntities Type ChainMine Position 365 380 Team Enemy");
        Entity first = Find<Entity>(new Vector2(345, 380)), second = Find<Entity>(new Vector2(365, 380));
        GameHost.Frames(10);
        Assert.True(GameHost.Do(() => first.IsAlive && second.IsAlive));

        // Flying stops once the first mine is dead. Only the first is destroyed by the ship; the
        // second must still die within 300.
        GameHost.FlyTo(new Vector2(310, 380), 4, () => !first.IsAlive);
        Assert.True(GameHost.Until(() => !first.IsAlive && !second.IsAlive, 300));
    }

    [Fact]
    public void ALaserMineFiresItsPetalLasersAtTheShipInRange()
    {
        InHub(() => true);
        GameHost.FlyTo(new Vector2(330, 400));
        GameHost.Frames(30);
        // The laser mine is placed 20 units east of the ship.
        Vector2 at = GameHost.Do(() => Ship.mPosition) + new Vector2(20, 0);
        float health = GameHost.Do(() => Ship.Health);
        Script("SpawnEntities Type LaserMine Position " + at.x + " " + at.y + " Team Enemy");
        LaserMine mine = Find<LaserMine>(at);
        Assert.True(GameHost.Until(() => Ship.Health < health, 180));
        GameHost.Do(() => mine.AttackedBy(null, 100000));
    }
    [Fact]
    public void ASpawnerTreeLaunchesItsLeafMobsUpToItsSpawnTotal()
    {
        InHub(() => true);
        GameHost.FlyTo(new Vector2(330, 400));
        Script("SpawnFlora Type SeedlingSpawner Team Enemy Position 290 460 NoSnap Angle 0 Level 2");
        Flora flora = GameHost.Do(() => App.sFloraManager.mFloraList.Find(f => f.IsAlive && (f.mPosition - new Vector2(290, 460)).magnitude < 1));
        // Seedlings count as this tree's own only when their mParentFlora is this flora.
        Func<int> spawned = () => App.sMobManager.ActiveMobs.FindAll(m => m is Seedling && ((Entity)m).mParentFlora == flora).Count;
        // After the count reaches 2, it must still be 2 a further 120 frames later, so the tree
        // stops at that total.
        Assert.True(GameHost.Until(() => spawned() == 2, 300));
        GameHost.Frames(120);
        Assert.Equal(2, GameHost.Do(spawned));
        GameHost.Do(() =>
        {
            // The seedlings are removed first and then the tree.
            App.sMobManager.ActiveMobs.FindAll(m => m is Seedling && ((Entity)m).mParentFlora == flora).ForEach(m => ((Entity)m).AttackedBy(null, 100000));
            flora.AttackedBy(null, 100000);
        });
    }
}
