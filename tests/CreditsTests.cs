using UnityEngine;
using Xunit;

public class CreditsTests : World
{
    [Fact]
    public void RollMovesTheCreditsUpAndWrapsThenStopResets()
    {
        var credits = new GameObject("creditsScript");
        var script = credits.AddComponent<CreditsScroll>();
        script.parent = new GameObject("creditsPanel");
        Engine.Frame();
        Assert.False(script.parent.activeSelf);

        script.Roll();
        Engine.RunFor(2f);
        float climbed = credits.transform.position.y;
        Assert.True(climbed > 0.5f);
        Assert.True(Engine.RunUntil(() => credits.transform.position.y < climbed, 60f));

        script.Stop();
        Engine.RunFor(1f);
        Assert.Equal(0f, credits.transform.position.y);
    }
}
