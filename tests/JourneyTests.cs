/*
 * Drives the courier game through whole player tasks: building the level, the title panel,
 * movement, camera, shield, wind, shelters, sparks, beacons, respawn, pause, restart and quit.
 * Tests feed typed lines to the shared session through the Play helpers, where each line is a
 * frame count followed by inputs. They then check the returned screen text and the game's fields,
 * which are read by name. Place and Collect move the courier directly between runs, so a test can
 * start anywhere in the level without walking there.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>One short test a job of ../shared/jobs.md, played from typed lines.</summary>
public class JourneyTests : Play
{
    [Fact]
    public void Start_builds_the_level()
    {
        // One frame is enough to build the level; the tuple compares six name counts in a single
        // assertion.
        Run("1");
        Assert.Equal((7, 9, 3, 7, 160, 26), (Count("stone floor"), Count("Lantern spark"), Count("Sealed beacon gate"), Count("Timed wind column"), Count("Pine trunk"), Count("Firefly")));
        // Layer 2 is Unity's built-in Ignore Raycast layer.
        Assert.Equal(2, Courier.gameObject.layer);
        // Exactly one object must carry both a Camera and the MainCamera tag.
        Assert.Single(Engine.objects, o => o.GetComponent<Camera>() != null && o.tag == "MainCamera");
        Assert.True(Get<ParticleSystem>("windParticles").isPlaying);
        Assert.True(Shows("EMBER COURIER") && Shows("[BEGIN JOURNEY  •  HARD]"));
    }

    [Fact]
    public void Title_panel_switches_mode_and_sets_the_camera_sensitivity()
    {
        Run("2 click:Switch to Practice");
        Assert.True(Shows("[BEGIN JOURNEY  •  PRACTICE]") && Shows("[Switch to Hard]"));
        Run("2 click:Switch to Hard");
        Assert.True(Shows("[BEGIN JOURNEY  •  HARD]"));
        // The readout is bounded: 0.5 reads 500, while 0.01 reads 35 rather than anything lower,
        // and 3 reads 600 rather than anything higher.
        Run("2 slide:0.5");
        Assert.True(Shows("CAMERA SENSITIVITY  500"));
        Run("2 slide:0.01");
        Assert.True(Shows("CAMERA SENSITIVITY  35"));
        Run("2 slide:3");
        Assert.True(Shows("CAMERA SENSITIVITY  600"));
    }

    [Fact]
    public void Begin_replaces_the_title_panel_with_the_hud()
    {
        Run("1", "1 enter");
        Assert.True(Shows("HARD JOURNEY") && Shows("Follow the lantern trail."));
        Assert.False(Shows("[BEGIN JOURNEY  •  HARD]"));
        // Escape pauses and R then returns to the title panel, where switching to Practice and
        // clicking BEGIN starts a journey instead of pressing Enter.
        Run("1 escape", "1 r", "1", "2 click:Switch to Practice", "1 click:BEGIN", "1");
        Assert.True(Shows("PRACTICE JOURNEY"));
    }

    [Fact]
    public void Move_and_jump_follow_the_camera_and_stay_on_the_floor_and_in_bounds()
    {
        // The first 60 frames let the courier settle onto the floor before any input.
        Begin(); Run("60");
        Assert.InRange(Courier.position.y, 0, .05f);
        // Sixty frames of W from the start carry the courier about five units along z, which the
        // HUD reports as 4% travelled.
        Run("60 w");
        Assert.InRange(Courier.position.z, 4.5f, 5.5f);
        Assert.True(Shows("4% travelled"));
        Run("25 space");
        Assert.InRange(Courier.position.y, 1.8f, 1.95f);
        Run("60");
        Assert.InRange(Courier.position.y, 0, .05f);
        // Thirty frames of dragging turn the camera so that W then moves along +x with almost no z
        // drift, so movement follows the camera.
        Run("30 look:12.5", "30");
        var start = Courier.position; Run("40 w");
        Assert.True(Courier.position.x - start.x > 2 && Mathf.Abs(Courier.position.z - start.z) < .3f);
        // Started at x 42 and walking along +x, the courier is stopped at the x 43 edge.
        Place(42, .03f, 150); Run("60 w");
        Assert.True(Courier.position.x <= 43.001f);
        // After more turning, holding S must still not carry the courier past z 151.
        Run("60 look:12.5", "30", "120 s");
        Assert.True(Courier.position.z <= 151.001f);
    }

    [Fact]
    public void Camera_follows_behind_turns_with_the_drag_and_is_pulled_in_by_a_tower()
    {
        Begin(); Run("30");
        var camera = Get<Camera>("followCamera").transform;
        // Distance is taken to a point 1.25 above the courier's feet, which the camera holds at
        // about 7 while trailing on the -z side.
        float Distance() => Vector3.Distance(camera.position, Courier.position + Vector3.up * 1.25f);
        Assert.InRange(Distance(), 6.9f, 7.1f);
        Assert.True(camera.position.z < Courier.position.z - 5);
        // Sixty more frames of dragging swing the camera to the other side of the courier, a half
        // turn.
        Run("60 look:12.5", "40");
        Assert.True(camera.position.z > Courier.position.z + 5);
        Run("60 look:12.5", "40");
        // At (18, 33) the camera is pulled in closer than 4.
        Place(18, .03f, 33); Run("40");
        Assert.True(Distance() < 4);
    }

    [Fact]
    public void Shield_slows_the_walk_heats_up_and_locks_on_overheat()
    {
        // With the shield held, 60 frames of W cover only 1.5 to 3.1 units, against about 5
        // without it.
        Begin(); Place(0, .03f, 6); Run("60 w leftShift");
        Assert.InRange(Courier.position.z - 6, 1.5f, 3.1f);
        Assert.True(Get<Renderer>("shieldShell").enabled);
        Run("100 leftShift");
        Assert.True(Shows("SHIELD COOLING") && Shows("Shield overheated!"));
        // Once overheated, the shield stays off for 120 frames even with Shift held, and it is
        // back on within 15 more.
        Run("120 leftShift");
        Assert.False(Get<bool>("shielding"));
        Run("15 leftShift");
        Assert.True(Get<bool>("shielding") && Shows("SHIELD HEAT"));
    }

    [Fact]
    public void Gusts_warn_then_drain_every_seven_seconds_and_an_active_vent_drains_with_a_flash()
    {
        Begin(); Place(0, .03f, 6);
        var emission = Get<ParticleSystem>("windParticles").emission;
        // Frame marks from here: at 100, calm wind at 12 particles per second. At 140, a warning
        // at rate 40 with energy still full. At 200, strong wind at 75. At 380, calm again with
        // energy near half. At 560, the next warning.
        Run("100");
        Assert.True(Shows("CALM WIND") && emission.rateOverTime == 12);
        Run("40");
        Assert.True(Shows("GUST APPROACHING") && emission.rateOverTime == 40 && Energy == 1);
        Run("60");
        Assert.True(Shows("STRONG WIND") && emission.rateOverTime == 75);
        Run("180");
        Assert.True(Shows("CALM WIND"));
        Assert.InRange(Energy, .47f, .51f);
        Run("180");
        Assert.True(Shows("GUST APPROACHING"));
        // Dropping the courier at (-2.8, 27) during the next warning drains energy within one
        // frame and sets the hurt flash.
        float before = Energy; Place(-2.8f, .03f, 27); Run("1");
        Assert.True(Energy < before && Get<float>("hurtFlash") > 0);
    }

    [Fact]
    public void Shelters_refill_and_move_the_checkpoint_only_forward()
    {
        // After 330 frames in the open at z 6, energy has dropped; one frame at z 17 saves shelter
        // 2 as the checkpoint.
        Begin(); Place(0, .03f, 6); Run("330");
        float drained = Energy; Place(0, .03f, 17); Run("1");
        Assert.True(Shows("SHELTERED") && Shows("Shelter 2 saved") && Shows("Shelter 2 / 7"));
        Run("30");
        Assert.True(Energy > drained + .25f);
        // Back at z 0 the courier is still sheltered, but the count stays at 2 of 7 because the
        // checkpoint does not move back.
        Place(0, .03f, 0); Run("1");
        Assert.True(Shows("SHELTERED") && Shows("Shelter 2 / 7"));
    }

    [Fact]
    public void A_jump_from_the_step_lands_on_the_platform_and_takes_its_spark()
    {
        // From the step at (-3.7, 0.5, 21), a forward jump lands on the platform near height 1.1,
        // deactivates the second spark and adds about 0.1 energy.
        Begin(); Place(-3.7f, .5f, 21); Run("390");
        float before = Energy; Run("15 w space", "30");
        Assert.InRange(Courier.position.y, 1.05f, 1.12f);
        Assert.False(Get<List<Transform>>("sparks")[1].gameObject.activeSelf);
        Assert.True(Shows("Sparks 1 / 2") && Shows("Spark collected."));
        Assert.InRange(Energy - before, .09f, .11f);
    }

    [Fact]
    public void A_beacon_needs_two_sparks_then_opens_its_gate()
    {
        // Carrying one spark, a walk from z 38 stops between 40.4 and 40.5 against the closed
        // first gate.
        Begin(); Collect(0); Place(0, .03f, 38); Run("60 w");
        Assert.InRange(Courier.position.z, 40.4f, 40.5f);
        Run("1 e");
        Assert.True(Shows("Two sparks are needed") && Get<List<GameObject>>("gates")[0].activeSelf);
        // With the second spark, E restores the beacon, empties the carried count, refills energy
        // to 1 and sets the glass to palette entry 6.
        Collect(1); Place(0, .03f, 40); Run("1 e");
        Assert.True(Shows("Beacon restored") && Shows("Sparks 0 / 2    •    Beacon 2 / 3") && Energy == 1);
        Assert.False(Get<List<GameObject>>("gates")[0].activeSelf);
        Assert.Same(Game.palette[6], Get<List<Renderer>>("beaconGlass")[0].sharedMaterial);
        Run("60 w");
        Assert.True(Courier.position.z > 43);
    }

    [Fact]
    public void Respawn_returns_to_the_checkpoint_and_keeps_sparks_and_open_gates()
    {
        // Collecting sparks 0 and 1, lighting beacon 0 and collecting spark 3 leaves one carried
        // spark; the frame at z 55 makes shelter 4 the checkpoint.
        Begin(); Collect(0); Collect(1); Light(0); Collect(3);
        Place(0, .03f, 55); Run("1");
        // Dropping to y -6 relights the courier at exactly (0, 55) with one fall and an
        // invulnerable time of 2, and the carried spark and open gate are kept.
        Place(0, -6, 60); Run("1");
        Assert.True(Shows("Your ember relit") && Shows("Shelter 4 / 7") && Shows("Sparks 1 / 2"));
        Assert.Equal((0f, 55f, 1, 2f), (Courier.position.x, Courier.position.z, Get<int>("falls"), Get<float>("invulnerableTime")));
        Assert.False(Get<List<GameObject>>("gates")[0].activeSelf);
        // Waiting 900 frames at (2.8, 68) ends in a second relight: falls reaches 2, and the
        // courier is back at z 55 with energy above 0.9.
        Place(2.8f, .03f, 68); Run("900");
        Assert.Equal(2, Get<int>("falls"));
        Assert.True(Energy > .9f && Courier.position.z == 55);
    }

    [Fact]
    public void A_whole_journey_on_typed_input_ends_in_delivery_complete()
    {
        // When session.Run gives null for a line, the previous screen is kept, so the final checks
        // still have text to search.
        foreach (var line in File.ReadLines("journey.txt")) screen = session.Run(line) ?? screen;
        Assert.True(Shows("DELIVERY COMPLETE") && Shows("Time: 0m 30s     Retries: 0"));
        // The totals are searched in all screen lines joined by newlines, not line by line.
        Assert.Contains("Sparks: 6 / 9     Beacons: 3 / 3", string.Join("\n", screen));
    }

    [Fact]
    public void Pause_stops_the_journey_until_escape_or_resume()
    {
        Begin(); Place(0, .03f, 6); Run("1 escape");
        // Clock and energy are captured right after pausing; 300 frames of W must leave both of
        // them and the z position unchanged.
        float clock = Get<float>("journeyTime"), energy = Energy;
        Run("300 w");
        Assert.True(Shows("JOURNEY PAUSED") && Shows("[Resume]") && Shows("CAMERA SENSITIVITY"));
        Assert.Equal((clock, energy, 6f), (Get<float>("journeyTime"), Energy, Courier.position.z));
        Run("2 click:Resume", "1 w");
        Assert.False(Shows("JOURNEY PAUSED"));
        Assert.True(Get<float>("journeyTime") > clock && Courier.position.z > 6);
        // The blur input pauses the journey just as Escape does, and Escape then resumes it.
        Run("1 blur");
        Assert.True(Shows("JOURNEY PAUSED"));
        Run("1 escape");
        Assert.False(Shows("JOURNEY PAUSED"));
    }

    [Fact]
    public void Restart_builds_the_scene_again_from_the_title_panel()
    {
        Run("2 click:Switch to Practice", "1 enter"); Collect(0);
        // R during a practice journey leaves its HUD in place.
        Run("1 r");
        Assert.True(Shows("PRACTICE JOURNEY"));
        // After Escape, R brings back the title panel reset to Hard, with the collected count at
        // 0, energy at 1 and the first spark shown again.
        Run("1 escape", "1 r", "1");
        Assert.True(Shows("[BEGIN JOURNEY  •  HARD]"));
        Assert.Equal((0, 1f, true), (Get<int>("collected"), Energy, Get<List<Transform>>("sparks")[0].gameObject.activeSelf));
        // The Restart journey button on the pause panel also leads back to the title panel.
        Run("1 enter", "1 escape", "2 click:Restart journey");
        Assert.True(Shows("[BEGIN JOURNEY  •  HARD]"));
    }

    [Fact]
    public void Quit_ends_the_program()
    {
        Run("1", "1 click:Quit");
        Assert.True(session.Quit);
    }

    [Fact]
    public void The_world_lives_every_frame_menus_included()
    {
        // Only one frame runs, so the title panel is still up while the world is sampled.
        Run("1");
        var spark = Get<List<Transform>>("sparks")[0]; var beams = Get<List<Transform>>("hazardBeams");
        Vector3 sparkAt = spark.position, sparkFacing = spark.rotation * new Vector3(0, 0, 1), fly = Get<List<Transform>>("motes")[0].position;
        // Twenty frames later the spark has bobbed and turned and the firefly has moved; vent beam
        // 3 is on at height 1.6 while beam 0 is off.
        Run("20");
        Assert.NotEqual(sparkAt.y, spark.position.y);
        Assert.NotEqual(sparkFacing, spark.rotation * new Vector3(0, 0, 1));
        Assert.NotEqual(fly.y, Get<List<Transform>>("motes")[0].position.y);
        Assert.True(beams[3].gameObject.activeSelf && beams[3].localScale.y == 1.6f && !beams[0].gameObject.activeSelf);
        // While walking, the left leg swings off vertical, the wind particles sit at an offset of
        // (6, 3, 0) from the courier, the ember light holds 2.4 and the shield shell stays hidden.
        Run("1 enter", "30 w");
        Assert.True((Get<Transform>("leftLeg").localRotation * Vector3.up).y < .99f);
        Assert.Equal(Courier.position + new Vector3(6, 3, 0), Get<ParticleSystem>("windParticles").transform.position);
        Assert.Equal(2.4f, Get<Light>("emberLight").intensity, 3);
        Assert.False(Get<Renderer>("shieldShell").enabled);
    }
}
