using System;
using System.Reflection;
using Sce.PlayStation.Core.Input;
using Xunit;
using ZalsaLix;

/// <summary>
/// Artifacts in the entry level Hub: a free Health artifact at 176,400 and a mature
/// friendly artifact tree at 96,448, driven by touches on the running program.
/// </summary>
public class ArtifactTests
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    static PlayerShip Ship { get { return App.sGame.mPlayerShip; } }
    static ArtifactPanel Panel { get { return App.sGame.mArtifactPanel; } }

    static Artifact Get(string name)
    {
        Artifact artifact;
        App.sArtifactManager.GetArtifact(name, out artifact);
        return artifact;
    }

    /// <summary>
    /// A freshly started game in Hub, so the level and the collection are as Hub.cfg makes them.
    /// </summary>
    static void Fresh()
    {
        Leave();
        GameHost.ToMainMenu();
        GameHost.ToGame();
        Assert.Equal("Hub", GameHost.Do(() => Level.sFilename));
    }

    /// <summary>
    /// Closes an artifact panel a test left open: OK, once an artifact is equipped if OK waits
    /// for one.
    /// </summary>
    static void Leave()
    {
        if (!GameHost.Do(() => App.sGame != null && App.sGame.mActive && Panel.IsActive()))
            return;
        Assert.True(GameHost.Until(() => !Panel.Disabled), "panel ready");
        if (GameHost.Do(() => Panel.Find(19).Disabled))
        {
            Select((Artifact.ArtifactTypes)Enum.Parse(typeof(Artifact.ArtifactTypes), GameHost.Do(() => App.sPlayerState.mCollectedArtifactNames[0])));
            PressPanel(86);
        }
        PressPanel(19);
        Assert.True(GameHost.Until(() => !Panel.IsActive() && !App.sGame.IsPaused), "panel closed");
    }

    /// <summary>
    /// A fresh game whose player holds the named artifacts (as a level's GiveArtifacts does), with
    /// the artifact panel opened by the docking state the docking marker sets.
    /// </summary>
    static void PanelWith(params string[] names)
    {
        Fresh();
        GameHost.Do(() => { foreach (string n in names) App.sPlayerState.GiveArtifact(n); });
        GameHost.Do(() => App.sStateManager.Set(StateManager.StateID.PlayerDocking, true));
        Assert.True(GameHost.Until(() => Panel.IsActive() && !Panel.Disabled && App.sGame.IsPaused));
    }

    /// <summary>
    /// Touches the panel's ring selection of an artifact type (selection k is type k+1), then lets
    /// the buttons settle.
    /// </summary>
    static void Select(Artifact.ArtifactTypes type)
    {
        Vector2 p = GameHost.Do(() =>
        {
            object sel = ((Array)typeof(ArtifactPanel).GetField("m_HudSelections", Any).GetValue(Panel)).GetValue((int)type - 1);
            return (Vector2)sel.GetType().GetField("m_Position").GetValue(sel);
        });
        GameHost.Tap(p.x, p.y);
        // The panel's buttons slide in on a change; a tap lands once they have settled.
        GameHost.Frames(30);
    }

    /// <summary>
    /// Presses a panel button, then lets the buttons the press brings in settle.
    /// </summary>
    static void PressPanel(int id)
    {
        GameHost.Press(() => Panel, id);
        GameHost.Frames(30);
    }

    static bool Shown(int id)
    {
        return GameHost.Do(() => !Panel.Find(id).Disabled);
    }

    [Fact]
    public void FlyingIntoAFreeArtifactCapturesItAndTheTreeCollectsIt()
    {
        Fresh();
        Artifact health = GameHost.Do(() => Get("Health"));
        GameHost.FlyTo(new Vector2(176, 400), 1, () => health.mState == Artifact.ArtifactStates.Captured);
        Assert.Equal(Artifact.ArtifactStates.Captured, GameHost.Do(() => health.mState));

        GameHost.FlyTo(new Vector2(110, 430), 6, () => health.mState == Artifact.ArtifactStates.Collected);
        Assert.True(GameHost.Until(() => App.sPlayerState.mCollectedArtifactNames.Contains("Health")), "collected");
        Assert.True(GameHost.Until(() => GameHost.Top<HistoryLog>() != null && App.sGame.IsPaused), "collected log");

        GameHost.Press(GameHost.Top<HistoryLog>, 97);
        Assert.True(GameHost.Until(() => Panel.IsActive() && !Panel.Disabled && App.sGame.IsPaused), "artifact panel");
    }

    [Fact]
    public void ThePanelEquipsAndUnequipsAndOkCommitsTheLoadout()
    {
        PanelWith("Health");
        Select(Artifact.ArtifactTypes.Health);
        PressPanel(86);
        Assert.Equal("Health", GameHost.Do(() => App.sPlayerState.GetArtifactSlot(0)));
        PressPanel(87);
        Assert.Equal("", GameHost.Do(() => App.sPlayerState.GetArtifactSlot(0)));
        PressPanel(86);

        PressPanel(19);
        Assert.True(GameHost.Until(() => !Panel.IsActive() && !App.sGame.IsPaused), "panel closed");
        Assert.Contains("Health", GameHost.Do(() => App.sPlayerState.mEquippedArtifactNames));
        Assert.True(GameHost.Do(() => App.sStateManager.GetBool(StateManager.StateID.PlayerArtifact1Available)));
        Assert.Equal(Artifact.ArtifactStates.Equipped, GameHost.Do(() => Get("Health").mState));
    }

    [Fact]
    public void EquipIsRefusedWhenTheSlotsAreFull()
    {
        PanelWith("Health", "Shield");
        Select(Artifact.ArtifactTypes.Health);
        PressPanel(86);
        Select(Artifact.ArtifactTypes.Shield);
        Assert.Equal(1, GameHost.Do(() => App.sPlayerState.MaxArtifactSlots));
        Assert.False(Shown(86));
        Assert.Equal("", GameHost.Do(() => App.sPlayerState.GetArtifactSlot(1)));
    }

    /// <summary>
    /// Equips the one artifact of a fresh game in the panel, then selects the ship and taps the
    /// artifact's slot on its ring.
    /// </summary>
    static void EquipAndUseFromTheRing(string name, Action beforeUse = null)
    {
        PanelWith(name);
        Select((Artifact.ArtifactTypes)Enum.Parse(typeof(Artifact.ArtifactTypes), name));
        PressPanel(86);
        PressPanel(19);
        Assert.True(GameHost.Until(() => !Panel.IsActive() && !App.sGame.IsPaused), "panel closed");
        Assert.False(GameHost.Do(() => Get(name).mUsed));
        if (beforeUse != null)
            GameHost.Do(beforeUse);

        GameHost.Frames(20);
        Vector2 s = GameHost.Do(() => App.sGame.mCamera.WorldToScreen(Ship.mPosition));
        GameHost.Tap(s.x + 0.5f, s.y + 0.5f);
        Assert.True(GameHost.Until(() => IsShown(HudManager.HudID.Artifact1)));
        GameHost.Frames(30);
        Vector2 button = GameHost.Do(() => App.sGame.mCamera.WorldToScreen(((Selection)((Array)Hud("m_HudSelections")).GetValue((int)HudManager.HudID.Artifact1)).Position));
        GameHost.Tap(button.x + 0.5f, button.y + 0.5f);
        Assert.True(GameHost.Until(() => Get(name).mUsed, 30), "activated");
    }

    [Fact]
    public void TappingAnEquippedArtifactsSlotOnTheRingActivatesIt()
    {
        float before = 0;
        EquipAndUseFromTheRing("Health", () => { Ship.HealthModify(-40, false); before = Ship.Health; });
        Assert.True(GameHost.Do(() => Ship.Health) > before + 20);
    }

    [Fact]
    public void AShieldUsedFromTheRingStaysOnTheShip()
    {
        EquipAndUseFromTheRing("Shield");
        Artifact shield = GameHost.Do(() => Get("Shield"));
        GameHost.FlyTo(GameHost.Do(() => Ship.mPosition) + new Vector2(20, 0), 2);
        Assert.True(GameHost.Do(() => shield.mActivated && shield.mMob != null && App.sMobManager.ActiveMobs.Contains(shield.mMob)));
        Assert.True(GameHost.Do(() => (shield.mMob.mPosition - Ship.mPosition).magnitude) < 1);
        // A hit past the shield's health: the hull takes only what the shield could not absorb.
        float lost = GameHost.Do(() =>
        {
            shield.mMob.HealthModify(5 - shield.mMob.Health);
            float before = Ship.Health;
            Ship.AttackedBy(null, 30 / App.sPlayerState.ReceiveDamageMultiplier);
            return before - Ship.Health;
        });
        Assert.Equal(25, lost, 3);
        // A later test that plays on in this game must not have its ship shielded.
        GameHost.ToMainMenu();
    }

    /// <summary>
    /// Every artifact of Artifacts.cfg, given, equipped and used the way the developer panel's
    /// Give, Equip and Use buttons do, runs its effect in the level without an error.
    /// </summary>
    [Fact]
    public void EveryArtifactTypeCanBeUsed()
    {
        Fresh();
        foreach (Artifact.ArtifactTypes type in Enum.GetValues(typeof(Artifact.ArtifactTypes)))
        {
            string name = type.ToString();
            if (type == Artifact.ArtifactTypes.Unknown || type == Artifact.ArtifactTypes.MaxArtifacts)
                continue;
            GameHost.Do(() =>
            {
                App.sPlayerState.GiveArtifact(name);
                App.sPlayerState.EquipArtifact(name);
                App.sStateManager.Set(StateManager.StateID.PlayerArtifactLoadout, true);
            });
            GameHost.Frames(2);
            GameHost.Do(() => Get(name).Activate());
            Assert.True(GameHost.Do(() => Get(name).mUsed), name + " used");
            GameHost.Frames(20);
            if (GameHost.Do(() => Get(name).ActivationType == Artifact.ActivationTypes.Mob))
                Assert.True(GameHost.Do(() => Get(name).mMob != null && Get(name).mMob.IsActive), name + " mob");
            GameHost.Frames(40);
        }
        // A later test that plays on in this game must not meet the effects still running.
        GameHost.ToMainMenu();
    }

    [Fact]
    public void AUsedArtifactCannotBeEquippedAgain()
    {
        PanelWith("Health");
        GameHost.Do(() => Get("Health").Activate());
        Select(Artifact.ArtifactTypes.Health);
        PressPanel(86);
        PressPanel(19);
        Assert.True(GameHost.Until(() => !Panel.IsActive()), "panel closed");
        Assert.DoesNotContain("Health", GameHost.Do(() => App.sPlayerState.mEquippedArtifactNames));
    }

    static object Hud(string field)
    {
        return typeof(HudManager).GetField(field, Any).GetValue(App.sHudManager);
    }

    static bool IsShown(HudManager.HudID id)
    {
        object selection = ((Array)Hud("m_HudSelections")).GetValue((int)id);
        Type t = selection.GetType();
        while (t.GetField("m_Active", Any) == null) t = t.BaseType;
        return (bool)t.GetField("m_Active", Any).GetValue(selection);
    }
}
