using UnityEngine;
using Xunit;

public class EffectsTests : World
{
    [Fact]
    public void AutoRotationTurnsAboutItsAxisBySpeedPerSecond()
    {
        var rot = Make<AutoRotation>();
        rot.speed = 90;
        rot.axis = Vector3.up;
        Run(1f);
        Assert.Equal(90, rot.transform.eulerAngles.y, 1);
    }
}
