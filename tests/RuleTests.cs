/*
 * Checks the game's rules at their edges with the same Play helpers: the shelter box limits, the
 * jump timing windows, the vent firing pattern and reach, the drain factors for practice and
 * shielding, the cases where E does nothing, and the all-beacons condition for winning. Each test
 * places the courier at chosen points and compares energy, flags or screen text before and after a
 * few frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: their edges, branches and error paths.</summary>
public class RuleTests : Play
{
    [Fact]
    public void Shelter_box_holds_within_its_edges_and_height_band()
    {
        Begin(); Run("10");
        // Each case pairs a point with whether one frame there shows SHELTERED: x 2.5 is inside
        // and 2.7 outside, z 19.05 inside and 19.15 outside, height 2 inside, and 2.3 and -0.7
        // outside.
        foreach (var (x, y, z, sheltered) in new[] { (2.5f, .03f, 17f, true), (2.7f, .03f, 17f, false), (0f, .03f, 19.05f, true), (0f, .03f, 19.15f, false), (0f, 2f, 17f, true), (0f, 2.3f, 17f, false), (0f, -.7f, 17f, false) })
        {
            Place(x, y, z); Run("1");
            Assert.True(sheltered == Shows("SHELTERED"), $"({x}, {y}, {z})");
        }
    }

    [Fact]
    public void Coyote_time_jump_buffer_and_short_hop()
    {
        Begin(); Place(0, .03f, 6); Run("30");
        // Dropped from height 2, a jump pressed 3 frames into the fall lifts the courier above
        // 2.5. Pressed 8 frames in, it jumps neither in the air nor on landing. Pressed 14 frames
        // in, it is buffered and fires on landing.
        Place(0, 2, 6); Run("3", "10 space");
        Assert.True(Courier.position.y > 2.5f, "a jump just after leaving the ground");
        Run("120"); Place(0, 2, 6); Run("8", "20 space");
        Assert.True(Courier.position.y < .1f, "no jump once coyote time is over, nor on landing after so early a press");
        Run("120"); Place(0, 2, 6); Run("14", "12 space");
        Assert.True(Courier.position.y > .5f, "a press just before landing jumps on landing");
        // A single-frame press must peak between 0.4 and 1, well below the 1.8 reached by holding
        // space in JourneyTests.
        Run("120", "1 space"); float peak = 0;
        for (int i = 0; i < 40; i++) { Run("1"); peak = Mathf.Max(peak, Courier.position.y); }
        Assert.InRange(peak, .4f, 1);
    }

    [Fact]
    public void Vents_fire_in_turn_and_drain_only_within_their_radius_and_height()
    {
        // 161 frames after Begin, beams 0 and 6 are short at 0.35, beams 1 and 2 are full at 1.6,
        // and beams 3 to 5 are off.
        Begin(); Run("161");
        var beams = Get<List<Transform>>("hazardBeams");
        float?[] expected = { .35f, 1.6f, 1.6f, null, null, null, .35f };
        for (int i = 0; i < 7; i++)
        {
            Assert.Equal(expected[i] != null, beams[i].gameObject.activeSelf);
            if (expected[i] != null) Assert.Equal(expected[i].Value, beams[i].localScale.y);
        }
        // The vent at x -2.8 reaches 1.9 across (x -0.9 drains) but not 2.1 (x -0.7), nor a
        // courier 2.6 up; the point (2.8, 12) is not drained.
        foreach (var (x, y, z, drains) in new[] { (-.9f, .03f, 27f, true), (-.7f, .03f, 27f, false), (-2.8f, 2.6f, 27f, false), (2.8f, .03f, 12f, false) })
        {
            float before = Energy; Place(x, y, z); Run("1");
            Assert.True(drains == Energy < before, $"({x}, {y}, {z})");
        }
    }

    [Fact]
    public void Drain_is_lighter_on_practice_and_when_shielding()
    {
        float Drop(string line) { float before = Energy; Run(line); return before - Energy; }
        // On Hard, six frames at the vent drain 0.065, and shielded 0.0195, which is 30 percent.
        // Thirty frames of gust drain 0.085, and shielded 0.02125, which is 25 percent.
        Begin(); Run("161"); Place(-2.8f, .03f, 27);
        Assert.Equal(.065f, Drop("6"), .002f);
        Assert.Equal(.0195f, Drop("6 leftShift"), .002f);
        Place(0, .03f, 6); Run("36");
        Assert.Equal(.085f, Drop("30"), .002f);
        Assert.Equal(.02125f, Drop("30 leftShift"), .002f);
        // On Practice the vent drains 0.032 in six frames and the gust 0.0475 in thirty.
        Run("1 escape", "1 r", "1", "2 click:Switch to Practice", "1 enter", "160"); Place(-2.8f, .03f, 27);
        Assert.Equal(.032f, Drop("6"), .002f);
        Place(0, .03f, 6); Run("42");
        Assert.Equal(.0475f, Drop("30"), .002f);
    }

    [Fact]
    public void E_does_nothing_far_from_a_pedestal_or_at_a_lit_beacon()
    {
        Begin(); Collect(0); Collect(1);
        // Pressing E at z 30, away from any pedestal, keeps both carried sparks.
        Place(0, .03f, 30); Run("1 e");
        Assert.Equal(2, Get<int>("carried"));
        // With beacon 0 already lit, E there with two new sparks keeps them, shows no beacon
        // message and leaves only the first beacon lit.
        Light(0); Collect(2); Collect(3); Run("240"); Light(0);
        Assert.Equal(2, Get<int>("carried"));
        Assert.False(Shows("Beacon restored") || Shows("Two sparks"));
        Assert.Equal(new[] { true, false, false }, Get<bool[]>("beacons"));
    }

    [Fact]
    public void The_win_needs_all_three_beacons()
    {
        Begin();
        for (int i = 0; i < 6; i++) Collect(i);
        // With two beacons lit, a frame at z 138 does not win; after the third, two frames there
        // show the end screen with no retries.
        Light(0); Light(1); Place(0, .03f, 138); Run("1");
        Assert.False(Get<bool>("won"));
        Light(2); Place(0, .03f, 138); Run("2");
        Assert.True(Shows("DELIVERY COMPLETE") && Shows("Retries: 0"));
    }
}
