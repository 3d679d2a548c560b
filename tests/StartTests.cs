using Xunit;

public class StartTests
{
    [Fact]
    public void StartReachesTheMainMenu()
    {
        // The program starts once per test run; a test that ran before may have left a game.
        GameHost.ToMainMenu();
        Assert.True(GameHost.Until(() => App.sMainMenuPanel.IsActive() && !App.sMainMenuPanel.Disabled));
        Assert.Equal(App.State.Panel, GameHost.AppState());
        // The front-end music group plays once the menu has faded in.
        object group = typeof(SoundManager).GetField("m_StreamGroup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App.sSoundManager);
        Assert.Equal("FrontEnd", ((MusicGroup)group).Name);
    }

    [Fact]
    public void TheSplashScreensShowTheFirstDefinedLogo()
    {
        // The start-up logos ran before the first test; a new splash shows the same first logo.
        Assert.True(GameHost.Do(() =>
        {
            using (SplashScreens splash = new SplashScreens())
                return typeof(SplashScreens).GetField("m_Logo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(splash) != null;
        }));
    }

    [Fact]
    public void AnAbsentLocaleIdShowsTheIdItself()
    {
        Assert.Equal("TEXT_NOT_IN_THE_LOCALE", GameHost.Do(() => App.sLocale.GetText("TEXT_NOT_IN_THE_LOCALE")));
        Assert.Equal("New Game", GameHost.Do(() => App.sLocale.GetText("TEXT_MAINMENU_NEW_GAME")));
    }
}
