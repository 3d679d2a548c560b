using Xunit;

public class StartTests
{
    [Fact]
    public void StartReachesTheMainMenuWithContinueDisabled()
    {
        Assert.True(GameHost.Until(() => App.sMainMenuPanel != null && App.sMainMenuPanel.IsActive() && !App.sMainMenuPanel.Disabled));
        Assert.Equal(App.State.Panel, GameHost.AppState());
        Assert.True(GameHost.Do(() => App.sMainMenuPanel.Find(GuiIds.MainMenu_ContinueGame).Disabled));
    }
}
