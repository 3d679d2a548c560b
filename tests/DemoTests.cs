using Xunit;

/// <summary>
/// The demo build, run on a copy of Application/ with App.Demo on. A new game starts in
/// Demo_1 beside its vortex Onward, whose exit leads back to Demo_1.
/// </summary>
[Trait("Category", "Demo")]
public class DemoTests
{
    [Fact]
    public void NewGameStartsAtDemo_1AndItsVortexMapLaunchesTheLevel()
    {
        GameHost.ToMainMenu();
        Assert.NotNull(GameHost.Do(() => App.sMainMenuPanel.Find(GuiIds.MainMenu_DemoTitle)));
        GameHost.ToGame();
        Assert.Equal("Demo_1", GameHost.Do(() => Level.sFilename));
        Assert.Equal(2, GameHost.Do(() => App.sLevelUpManager.LevelUpCount));

        Assert.True(GameHost.Until(() => App.sStateManager.GetBool(StateManager.StateID.PlayerPortalAvailable) && !App.sGame.mLoadingLevelPanel.IsActive(), 300));
        ZalsaLix.Vector2 s = GameHost.Do(() => App.sGame.mCamera.WorldToScreen(((Vortex)App.sMobManager.FindMob("Onward")).mPosition));
        GameHost.Tap(s.x + 0.5f, s.y + 0.5f);
        Assert.True(GameHost.Until(() => App.sGame.mLoadingLevelPanel.IsActive(), 300), "map launched the level");
        Assert.True(GameHost.Until(() => App.sGame.mState == Game.States.Playing && !App.sGame.mLoadingLevelPanel.IsActive() && Level.sFilename == "Demo_1", 1500), "playing");
    }
}
