using UnityEngine;
using Xunit;

public class LoginTests : World
{
    [Fact]
    public void GuestLogsInAndIsKnownAgainOnTheNextStart()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo")));
        string first = UserManager.instance.userName;

        Restart();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo") && UserManager.instance.userName != first));
        Assert.Contains("Cameo", UserManager.instance.userName);
    }
}
