using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 1-3 and 5-7: new game, save, load, dynamic difficulty, pause menu, settings.
public class MenuTests : GameTest
{
    [Fact]
    public void NewGameLoadsTheTutorialWithFreshPlayerData()
    {
        Data.keys = 5;
        NewGame();
        Assert.Equal("LEVEL TUTORIAL", SceneManager.GetActiveScene().name);
        Assert.Equal(0, Data.keys);
        Assert.Equal(100, Data.health);
        Assert.NotNull(Host.Find("Player"));
    }
}
