/*
 * Checks the vector helpers that player movement uses: capped pushes, speed in kilometres per
 * hour, and a signed alignment between two directions.
 */
using UnityEngine;
using Xunit;

public class PlayerMovementRulesTests
{
    [Fact]
    public void Push_AddsUnderTheCap_ButNeverGrowsPastItNorBrakesSpeedAlreadyAbove()
    {
        Assert.Equal(new Vector3(3f, 0f, 0f), new Vector3(2f, 0f, 0f).Push(Vector3.right, 5f));
        // 4 plus 3 would reach 7, so the sum stops at the cap of 5.
        Assert.Equal(5f, new Vector3(4f, 0f, 0f).Push(new Vector3(3f, 0f, 0f), 5f).magnitude, 4);
        // Air control on a faster swing turns the speed without taking any of it away.
        Vector3 turned = new Vector3(20f, 0f, 0f).Push(new Vector3(0f, 0f, 5f), 10f);
        Assert.Equal(20f, turned.magnitude, 4);
        Assert.True(turned.z > 0f);
        // A cap of -1 adds the push whole: 20 plus 20 gives 40.
        Assert.Equal(new Vector3(40f, 0f, 0f), new Vector3(20f, 0f, 0f).Push(new Vector3(20f, 0f, 0f), -1f));
    }

    [Fact]
    public void MagnitudeToKPH_ShowsMetresPerSecondAsKilometresPerHour()
    {
        // A magnitude of 10 m/s times 3.6 gives 36.
        Assert.Equal(36f, new Vector3(6f, 0f, 8f).MagnitudeToKPH(), 4);
    }

    [Theory]
    [InlineData(1f, 0f, 1f)]
    [InlineData(0f, 1f, 0f)]
    [InlineData(-1f, 0f, -1f)]
    [InlineData(1f, 1f, 0.5f)]
    [InlineData(-1f, 1f, -0.5f)]
    public void AnglePercent_IsSignedByAlignment_AsTheGroundBoostRulesCompareIt(float x, float z, float expected)
    {
        // The value is linear in the angle, not its cosine: 0° gives 1, 45° gives 0.5, 90° gives 0
        // and 180° gives -1.
        Assert.Equal(expected, Vector3Extensions.AnglePercent(Vector3.right, new Vector3(x, 0f, z)), 3);
    }
}
