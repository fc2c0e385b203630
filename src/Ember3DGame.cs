/*
 * Builds an entire woodland level from primitives and one generated cone mesh at startup, then
 * runs a third-person courier whose light drains in gusts and vents and refills in shelters and
 * from beacons. Start builds the world, courier, camera and particles in that order. Each Update
 * then reads the keyboard and mouse, moves the character controller, advances journey timers and
 * hazards, and animates props. LateUpdate moves the camera after the courier has moved. OnGUI
 * draws the menus and HUD from the same shared state: energy, heat, checkpoint, carried sparks and
 * beacon flags. Restart reloads the scene rather than resetting fields one by one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;

public class Ember3DGame : MonoBehaviour
{
    /// <summary>
    /// Interface colours shared by every IMGUI helper; Panel is the only translucent one, so text
    /// stays readable over the 3D view.
    /// </summary>
    static readonly Color Gold = new Color(1, .72f, .32f), Paper = new Color(.9f, .95f, .91f), Muted = new Color(.57f, .74f, .74f), Panel = new Color(.025f, .06f, .08f, .94f);
    float mouseSensitivity = .24f;
    /// <summary>
    /// Roof renderers are collected in BuildShelter3D and have their shadow mode set every frame in
    /// AnimateWorld; motes are the firefly transforms whose height AnimateWorld rewrites each
    /// frame.
    /// </summary>
    readonly List<Renderer> shelterRoofs = new(); readonly List<Transform> motes = new();
    /// <summary>
    /// desiredYaw is changed by right-drag mouse input, and yaw eases toward it in TickPolish;
    /// yawVelocity is the SmoothDampAngle state. The palette array is indexed by fixed material
    /// numbers throughout the build code, so it must hold at least 13 entries (index 12 is the
    /// highest used).
    /// </summary>
    float desiredYaw, yawVelocity; ParticleSystem windParticles; Transform cape; Mesh cone; public Material[] palette;
    /// <summary>
    /// World z of the village lantern plinth; the win check in TickJourney uses its own threshold
    /// of 137 rather than this constant.
    /// </summary>
    const float GoalZ = 139f;
    public bool hardMode = true;
    /// <summary>
    /// Trail positions along z. shelterZ doubles as the checkpoint list indexed by checkpointIndex.
    /// beaconZ places each gate exactly on that z and its pedestal 2 units before it. sparkZ holds
    /// nine sparks, which cover the six needed for three beacons with three to spare.
    /// </summary>
    readonly float[] shelterZ = { 0, 17, 34, 55, 77, 99, 120 }, beaconZ = { 41, 84, 127 }, sparkZ = { 8, 23, 30, 48, 64, 73, 92, 106, 116 };
    /// <summary>
    /// sparks and sparkHomes are parallel lists filled together, as are gates and beaconGlass,
    /// whose indices match beaconZ.
    /// </summary>
    readonly List<Transform> sparks = new(); readonly List<Vector3> sparkHomes = new(); readonly List<GameObject> gates = new(); readonly List<Renderer> beaconGlass = new();
    /// <summary>
    /// hazardBeams and hazardHomes are parallel lists indexed by vent number, and that index also
    /// offsets the vent's timing in HazardPhase.
    /// </summary>
    readonly List<Transform> hazardBeams = new(); readonly List<Vector3> hazardHomes = new(); readonly bool[] beacons = new bool[3];
    CharacterController motor; Transform courier, model, leftLeg, rightLeg, scarf, world; Camera followCamera; Light emberLight; Renderer shieldShell;
    Vector3 planarVelocity, cameraVelocity;
    /// <summary>
    /// Most of these are countdown timers in seconds that are clamped at zero each tick. energy and
    /// heat run from 0 to 1. motionTime grows with distance walked rather than elapsed time, so the
    /// leg swing keeps pace with speed.
    /// </summary>
    float verticalSpeed, jumpBuffer, coyote, yaw, heat, shieldLock, journeyTime, energy = 1, noticeTime, invulnerableTime, hurtFlash, motionTime;
    /// <summary>
    /// carried is spent two at a time at beacons, while collected only ever rises, for the win
    /// screen. falls counts respawns.
    /// </summary>
    int checkpointIndex, carried, collected, falls;
    bool playing, paused, won, shielding, jumpCut, autoChecking;
    string notice = "";

    /// <summary>
    /// Each helper tints GUI.color for one draw and then resets it, so a later label or button is
    /// never left tinted by an earlier call.
    /// </summary>
    void Rectangle(Rect r, Color color) { GUI.color = color; GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = Color.white; }
    void Text(Rect r, string text, GUIStyle style, Color color) { GUI.color = color; GUI.Label(r, text, style); GUI.color = Color.white; }
    bool Button(Rect r, string text) { GUI.backgroundColor = new Color(.19f, .4f, .39f); GUI.contentColor = Paper; bool pressed = GUI.Button(r, text, buttonStyle); GUI.contentColor = GUI.backgroundColor = Color.white; return pressed; }

    GUIStyle titleStyle, bodyStyle, smallStyle, numberStyle, buttonStyle;
    /// <summary>
    /// Draws either the title panel or the in-game HUD with its pause/win overlay, laid out on a
    /// fixed 1280×720 reference canvas.
    /// </summary>
    void OnGUI()
    {
        // Returns early until BuildCourier has run, because the HUD reads courier.position.
        if (courier == null) return;
        // Styles are created lazily here because GUI.skin may only be read inside OnGUI; the ??=
        // operator builds each one on the first GUI pass and reuses it afterwards.
        titleStyle ??= new GUIStyle(GUI.skin.label) { fontSize = 38, fontStyle = FontStyle.Bold };
        bodyStyle ??= new GUIStyle(GUI.skin.label) { fontSize = 18, wordWrap = true };
        smallStyle ??= new GUIStyle(GUI.skin.label) { fontSize = 14, wordWrap = true };
        numberStyle ??= new GUIStyle(GUI.skin.label) { fontSize = 23, fontStyle = FontStyle.Bold };
        buttonStyle ??= new GUIStyle(GUI.skin.button) { fontSize = 18, fontStyle = FontStyle.Bold };
        // The smaller axis ratio keeps the whole layout on screen. For example, 1920×1200 gives
        // min(1.5, 1.667) = 1.5, so the virtual canvas becomes W = 1280 and H = 800, with the
        // extra space going to height.
        float scale = Mathf.Min(Screen.width / 1280f, Screen.height / 720f);
        // The previous GUI matrix is saved so it can be restored at the end of OnGUI.
        Matrix4x4 previous = GUI.matrix; GUI.matrix = Matrix4x4.Scale(Vector3.one * scale);
        float W = Screen.width / scale, H = Screen.height / scale;
        if (!playing)
        {
            float x = 36, y = H * .5f - 300; Rectangle(new Rect(x, y, 510, 600), Panel); Rectangle(new Rect(x, y, 3, 600), Gold);
            Text(new Rect(x + 30, y + 25, 450, 25), "VALNOTRO GAMES  /  PROJECT PHOENIX", smallStyle, Muted);
            Text(new Rect(x + 28, y + 64, 470, 55), "EMBER COURIER", titleStyle, Paper); Text(new Rect(x + 30, y + 122, 450, 30), "A small light. A dangerous journey.", bodyStyle, Gold);
            Text(new Rect(x + 30, y + 171, 448, 96), "Explore the open woodland. Find sparks and light all three beacons in any order. Then carry your ember to the village lantern.", bodyStyle, Paper);
            Text(new Rect(x + 30, y + 272, 448, 80), "WASD / arrows  Move     SPACE  Jump\nSHIFT  Shield     E  Light a nearby beacon\nRight mouse + drag  Look     ESC  Pause", smallStyle, Muted);
            Text(new Rect(x + 30, y + 365, 448, 66), "Rest under roofs to refill your light. Gold vent warnings turn blue before they hurt. Shielding helps, but it can overheat.", smallStyle, Paper);
            SensitivityControl(new Rect(x + 30, y + 432, 448, 45));
            // Begin only sets flags and a notice; the world already exists from Start, so the
            // courier simply gains control.
            if (Button(new Rect(x + 30, y + 493, 448, 44), "BEGIN JOURNEY  •  " + (hardMode ? "HARD" : "PRACTICE"))) Begin();
            // The mode can only be toggled from this pre-game panel, since hardMode is read live
            // by the drain rates in TickJourney.
            if (Button(new Rect(x + 30, y + 548, 215, 32), hardMode ? "Switch to Practice" : "Switch to Hard")) hardMode = !hardMode;
            if (Button(new Rect(x + 263, y + 548, 215, 32), "Quit")) Quit();
        }
        else
        {
            Rectangle(new Rect(24, 24, 294, 132), Panel); Rectangle(new Rect(24, 24, 3, 132), Gold);
            Text(new Rect(42, 35, 260, 34), "EMBER COURIER", numberStyle, Paper); Text(new Rect(43, 74, 180, 24), hardMode ? "HARD JOURNEY" : "PRACTICE JOURNEY", smallStyle, Muted);
            // The percentage is energy rounded, so 0.346 shows as 35%. The bar below uses the same
            // value clamped to 0..1 across 252 units.
            Text(new Rect(250, 70, 70, 30), Mathf.RoundToInt(energy * 100) + "%", numberStyle, Gold);
            Rectangle(new Rect(44, 110, 252, 8), new Color(.14f, .24f, .25f)); Rectangle(new Rect(44, 110, 252 * Mathf.Clamp01(energy), 8), Gold);
            // Status priority is shelter first, then an active gust, then the one-second warning
            // before it, then calm. A sheltered player therefore sees "SHELTERED" even during a
            // gust, which matches TickJourney skipping gust drain inside shelters.
            string wind = ShelterAt(courier.position) >= 0 ? "SHELTERED  /  Light recovering" : Gust ? "STRONG WIND  /  Protect your ember" : GustWarning ? "GUST APPROACHING" : "CALM WIND  /  Move forward";
            Text(new Rect(43, 127, 266, 27), wind, smallStyle, Paper);
            Rectangle(new Rect(W - 326, 24, 302, 132), Panel); Text(new Rect(W - 306, 36, 280, 34), "THE LANTERN TRAIL", numberStyle, Paper);
            // Progress is z divided by GoalZ and clamped. For example, z = 69.5 shows 50%, and
            // standing before the start (negative z) shows 0%.
            Text(new Rect(W - 306, 78, 280, 26), "Shelter " + (checkpointIndex + 1) + " / 7    •    " + Mathf.RoundToInt(Mathf.Clamp01(courier.position.z / GoalZ) * 100) + "% travelled", smallStyle, Muted);
            // NextBeacon returns the lowest unlit index, even though Interact can light beacons in
            // any order. With beacon 1 lit and beacon 2 unlit, this line reads "Beacon 1 / 3".
            int next = NextBeacon(); Text(new Rect(W - 306, 111, 280, 42), next < 0 ? "All gates open. Reach the village." : "Sparks " + carried + " / 2    •    Beacon " + (next + 1) + " / 3", bodyStyle, Gold);
            Rectangle(new Rect(24, H - 82, W - 48, 58), Panel);
            Text(new Rect(43, H - 68, W - 340, 42), "WASD Move   •   SPACE Jump   •   SHIFT Shield   •   E Beacon   •   ESC Pause", smallStyle, Muted);
            Text(new Rect(W - 260, H - 70, 220, 25), shieldLock > 0 ? "SHIELD COOLING" : "SHIELD HEAT  " + Mathf.RoundToInt(heat * 100) + "%", smallStyle, Paper);
            // The heat bar width is 215 × heat; it turns red for the whole shieldLock cooldown,
            // even after heat has drained.
            Rectangle(new Rect(W - 260, H - 40, 215, 5), new Color(.13f, .24f, .26f)); Rectangle(new Rect(W - 260, H - 40, 215 * heat, 5), shieldLock > 0 ? new Color(1, .3f, .15f) : new Color(.35f, .8f, 1));
            // Notices are hidden once won, so the win panel is not covered by the final "village
            // has its light" message.
            if (noticeTime > 0 && !won) { Rectangle(new Rect(W * .5f - 285, H - 150, 570, 46), Panel); Text(new Rect(W * .5f - 268, H - 141, 536, 40), notice, bodyStyle, Paper); }
            if (hurtFlash > 0) Rectangle(new Rect(0, 0, W, 7), new Color(.95f, .3f, .2f, .85f));
            if (paused || won)
            {
                Rectangle(new Rect(0, 0, W, H), new Color(.01f, .03f, .04f, .64f));
                float x = W * .5f - 260, y = H * .5f - 184; Rectangle(new Rect(x, y, 520, 368), Panel); Rectangle(new Rect(x, y, 520, 3), Gold);
                Text(new Rect(x + 30, y + 30, 470, 60), won ? "DELIVERY COMPLETE" : "JOURNEY PAUSED", titleStyle, won ? Gold : Paper);
                // Time is split into whole minutes and seconds; journeyTime = 125.7 shows "2m 5s".
                // journeyTime only advances while unpaused and playing, so paused time is
                // excluded.
                Text(new Rect(x + 30, y + 104, 460, 140), won ? "The village has its light. You earned the Keeper's Badge.\n\nSparks: " + collected + " / 9     Beacons: 3 / 3\nTime: " + Mathf.FloorToInt(journeyTime / 60) + "m " + Mathf.FloorToInt(journeyTime % 60) + "s     Retries: " + falls : "Your journey is safe while paused.\n\nHold Space for a higher jump.", bodyStyle, Paper);
                if (!won) SensitivityControl(new Rect(x + 30, y + 195, 460, 45));
                if (!won && Button(new Rect(x + 30, y + 250, 460, 40), "Resume")) paused = false;
                // On the win screen, Resume is absent, so Restart and Quit move up into its row.
                if (Button(new Rect(x + 30, won ? y + 250 : y + 307, 222, 40), "Restart journey")) Restart();
                if (Button(new Rect(x + 268, won ? y + 250 : y + 307, 222, 40), "Quit")) Quit();
            }
        }
        // The saved matrix is restored so any other OnGUI code is drawn unscaled.
        GUI.matrix = previous;
    }

    /// <summary>
    /// Adds decorative scenery mirrored on both sides of the trail, plus one world-space wind
    /// particle system that TickPolish later steers toward the courier.
    /// </summary>
    void BuildPolish()
    {
        for (int side = -1; side <= 1; side += 2)
        {
            // Twenty stones per side step 6 units along z from 12, with x pushed out by 17 ± 10
            // following a sine, so they wander between roughly 7 and 27 units from the centre.
            for (int i = 0; i < 20; i++)
                Form("Exploration stepping stone", PrimitiveType.Cylinder, new Vector3(side * (7 + Mathf.Sin(i * .24f) * 10 + 10), .045f, 12 + i * 6), new Vector3(.9f, .045f, 1.3f), 8);
            for (int i = 0; i < 3; i++)
            {
                float z = 28 + i * 43, x = side * (18 + i * 3);
                // Only the tower drums pass solid = true; their battlements and lanterns lose
                // their colliders in Form.
                Form("Ruined woodland tower", PrimitiveType.Cylinder, new Vector3(x, 2.2f, z), new Vector3(3.6f, 2.2f, 3.6f), 8, true);
                for (int j = 0; j < 6; j++)
                {
                    // Six battlements are spaced π/3 apart on a 1.55-unit ring around the tower
                    // top.
                    float a = j * Mathf.PI / 3; Box("Tower battlement", new Vector3(x + Mathf.Sin(a) * 1.55f, 4.65f, z + Mathf.Cos(a) * 1.55f), new Vector3(.6f, .55f, .6f), 8);
                }
                Form("Tower guiding lantern", PrimitiveType.Sphere, new Vector3(x, 5.1f, z), Vector3.one * .4f, 6);
            }
            for (int i = 0; i < 12; i++)
            {
                float z = -14 + i * 16;
                // i % 3 cycles the mountains through three offsets and heights, so neighbouring
                // peaks differ.
                Form("Distant mountain", PrimitiveType.Sphere, new Vector3(side * (44 + i % 3 * 5), 3, z), new Vector3(14, 10 + i % 3 * 5, 18), 3);
            }
        }
        var particleObject = new GameObject("Visible wind particles");
        windParticles = particleObject.AddComponent<ParticleSystem>();
        // The new system is stopped and cleared before its modules are configured, then started
        // with Play at the end of this method.
        windParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = windParticles.main;
        main.loop = true; main.playOnAwake = false; main.startLifetime = 2.2f; main.startSpeed = 1.5f;
        // World simulation space leaves emitted streaks behind as the emitter follows the courier,
        // instead of dragging them along.
        main.startSize = .015f; main.maxParticles = 220; main.simulationSpace = ParticleSystemSimulationSpace.World; main.startColor = new Color(.75f, .77f, .73f, .2f);
        var emission = windParticles.emission; emission.rateOverTime = 30;
        var shape = windParticles.shape; shape.shapeType = ParticleSystemShapeType.Box; shape.scale = new Vector3(22, 7, 22);
        var force = windParticles.velocityOverLifetime; force.enabled = true; force.space = ParticleSystemSimulationSpace.World;
        // These base velocities are replaced every frame in TickPolish, which sets force.x to -12
        // in a gust and -4 otherwise.
        force.x = -7; force.y = -.4f; force.z = 2;
        var particleRenderer = particleObject.GetComponent<ParticleSystemRenderer>(); particleRenderer.sharedMaterial = palette[12];
        particleRenderer.renderMode = ParticleSystemRenderMode.Stretch; particleRenderer.lengthScale = 2.5f; particleRenderer.velocityScale = .16f; particleRenderer.shadowCastingMode = ShadowCastingMode.Off;
        windParticles.Play();
    }

    /// <summary>
    /// Per-frame cosmetic updates: it smooths the camera yaw, sways the cape, and drives the wind
    /// particles from the gust timers.
    /// </summary>
    void TickPolish(float dt)
    {
        // dt is floored at 0.001 because SmoothDampAngle divides by deltaTime; a zero-length frame
        // would otherwise produce NaN.
        yaw = Mathf.SmoothDampAngle(yaw, desiredYaw, ref yawVelocity, .085f, float.PositiveInfinity, Mathf.Max(.001f, dt));
        // cape is only used through this null check; the shown build code never assigns it.
        if (cape != null) cape.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * 5) * 5 + planarVelocity.magnitude * 2, 0, Mathf.Sin(Time.time * 3) * 3);
        if (windParticles != null)
        {
            windParticles.transform.position = courier.position + new Vector3(6, 3, 0);
            // Emission is 75 per second in a gust, 40 during the warning second and 12 when calm,
            // so the air visibly thickens before the energy drain starts.
            var emission = windParticles.emission; emission.rateOverTime = Gust ? 75 : GustWarning ? 40 : 12;
            var force = windParticles.velocityOverLifetime; force.x = Gust ? -12 : -4;
        }
    }

    void SensitivityControl(Rect r)
    {
        // The label shows sensitivity × 1000, so the default 0.24 reads as 240 and the slider
        // range 0.035–0.6 reads as 35–600.
        Text(new Rect(r.x, r.y, r.width, 22), "CAMERA SENSITIVITY  " + Mathf.RoundToInt(mouseSensitivity * 1000), smallStyle, Muted);
        mouseSensitivity = GUI.HorizontalSlider(new Rect(r.x, r.y + 27, r.width, 18), mouseSensitivity, .035f, .6f);
    }

    /// <summary>
    /// Central factory for every primitive in the level. It names the object, parents it under
    /// world unless a parent is given, sets its local transform, and assigns a palette material by
    /// index.
    /// </summary>
    GameObject Form(string name, PrimitiveType type, Vector3 pos, Vector3 scale, int material, bool solid = false, Transform parent = null)
    {
        var o = GameObject.CreatePrimitive(type); o.name = name;
        // The final false argument keeps the local values as given relative to the parent; callers
        // pass world-space positions only because world sits at the origin.
        o.transform.SetParent(parent == null ? world : parent, false); o.transform.localPosition = pos; o.transform.localScale = scale;
        o.GetComponent<Renderer>().sharedMaterial = palette[material];
        // Non-solid props lose their collider. It is disabled first because Destroy takes effect
        // only at the end of the frame, and disabling removes it from physics at once.
        var c = o.GetComponent<Collider>(); if (!solid) { c.enabled = false; Destroy(c); }
        return o;
    }
    GameObject Box(string n, Vector3 p, Vector3 s, int m, bool solid = false, Transform parent = null) => Form(n, PrimitiveType.Cube, p, s, m, solid, parent);

    /// <summary>
    /// Builds a 32-sided cone whose base ring alternates between radius 1 at height 0 and radius
    /// 0.7 at height 0.12, which gives a jagged, spiky rim. Each side is its own triangle up to the
    /// apex at (0,1,0), with no cap underneath.
    /// </summary>
    Mesh ConeMesh()
    {
        var mesh = new Mesh { name = "Handmade low-poly pine" };
        var vertices = new List<Vector3>(); var indices = new List<int>(); int sides = 32;
        for (int i = 0; i < sides; i++)
        {
            float a0 = i * Mathf.PI * 2 / sides, a1 = (i + 1) * Mathf.PI * 2 / sides;
            int start = vertices.Count; float width = i % 2 == 0 ? 1 : .7f;
            // Even steps start on the wide, low ring point and end on the narrow, raised one, and
            // odd steps do the reverse, so adjacent triangles meet at the same rim points.
            vertices.Add(new Vector3(Mathf.Cos(a0) * width, i % 2 * .12f, Mathf.Sin(a0) * width));
            vertices.Add(Vector3.up);
            vertices.Add(new Vector3(Mathf.Cos(a1) * (i % 2 == 0 ? .7f : 1), (1 - i % 2) * .12f, Mathf.Sin(a1) * (i % 2 == 0 ? .7f : 1)));
            indices.AddRange(new[] { start, start + 1, start + 2 });
        }
        // No vertex is shared between triangles, so RecalculateNormals gives each facet a flat
        // normal and a hard-edged low-poly look.
        mesh.SetVertices(vertices); mesh.SetTriangles(indices, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh;
    }
    /// <summary>
    /// Places a solid trunk and seven stacked canopy tiers that share the single cone mesh and
    /// differ only in transform and material.
    /// </summary>
    void Pine(Vector3 p, float size, int shade)
    {
        // A Unity cylinder is 2 units tall, so a height scale of 1.1 × size, centred at 1.1 ×
        // size, puts the trunk base exactly on p.y.
        Form("Pine trunk", PrimitiveType.Cylinder, p + Vector3.up * size * 1.1f, new Vector3(.35f, size * 1.1f, .35f), 2, true);
        for (int i = 0; i < 7; i++)
        {
            var tier = new GameObject("Faceted pine canopy"); tier.transform.SetParent(world, false);
            tier.transform.position = p + Vector3.up * (.7f + i * .47f) * size;
            // Tiers narrow by 0.21 × size per level, from 1.8 down to 0.54. The yaw depends on
            // both tier index and z so the facets of neighbouring trees don't line up.
            tier.transform.localScale = new Vector3((1.8f - i * .21f) * size, 1.35f * size, (1.8f - i * .21f) * size); tier.transform.Rotate(0, i * 137 + p.z * 19, 0);
            tier.AddComponent<MeshFilter>().sharedMesh = cone; tier.AddComponent<MeshRenderer>().sharedMaterial = palette[shade];
        }
    }

    /// <summary>
    /// Creates the world root and the shared cone mesh that every Form and Pine call depends on, so
    /// it must run first in Start. It then sets lighting and lays out ground, forest, fences,
    /// shelters, sparks, beacons with gates, vents, the village and fireflies.
    /// </summary>
    void BuildWorld()
    {
        world = new GameObject("Ember Courier - 3D woodland").transform; cone = ConeMesh();
        RenderSettings.skybox = null; RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(.30f, .37f, .47f); RenderSettings.ambientEquatorColor = new Color(.20f, .24f, .28f); RenderSettings.ambientGroundColor = new Color(.10f, .12f, .15f);
        RenderSettings.fog = false;
        RenderSettings.fogMode = FogMode.ExponentialSquared; RenderSettings.fogColor = new Color(.018f, .03f, .06f); RenderSettings.fogDensity = .012f;
        var moon = new GameObject("Moonlight"); moon.transform.SetParent(world); moon.transform.rotation = Quaternion.Euler(42, -30, 0);
        var moonLight = moon.AddComponent<Light>(); moonLight.type = LightType.Directional; moonLight.color = new Color(.82f, .87f, .94f); moonLight.intensity = 1.35f; moonLight.shadows = LightShadows.Soft;

        Box("Forest floor", new Vector3(0, -.3f, 70), new Vector3(100, .6f, 190), 0, true);
        Box("Old lantern trail", new Vector3(0, .012f, 70), new Vector3(7, .02f, 158), 1);
        // The fixed seed gives the same forest every run. The fence loop below draws from the same
        // generator, so changing the pine count also moves the trail stones.
        var rng = new System.Random(64);
        for (int i = 0; i < 160; i++)
        {
            // Even i go right and odd i go left, at 8 to 31 units out, which keeps trees clear of
            // the 7-wide trail and the 6.9 fence line.
            float z = -18 + (float)rng.NextDouble() * 180, side = (8 + (float)rng.NextDouble() * 23) * (i % 2 == 0 ? 1 : -1);
            Pine(new Vector3(side, 0, z), .8f + (float)rng.NextDouble() * .7f, i % 3 == 0 ? 4 : 3);
        }
        for (int i = 0; i < 74; i++)
        {
            float z = -5 + i * 2.1f;
            for (int side = -1; side <= 1; side += 2)
            {
                // Only segments where i % 8 is 0, 1 or 2 get posts, rails and stones, leaving gaps
                // that open the trail to the woodland.
                if (i % 8 <= 2)
                {
                    Box("Valley fence post", new Vector3(side * 6.9f, .65f, z), new Vector3(.16f, 1.3f, .16f), 2);
                    Box("Valley fence rail", new Vector3(side * 6.9f, .8f, z + 1), new Vector3(.1f, .12f, 2.1f), 2);
                    float sideways = side * (7.8f + (float)rng.NextDouble() * 2f);
                    Form("Mossy trail stone", PrimitiveType.Sphere, new Vector3(sideways, .15f, z), new Vector3(1.1f, .6f, .9f), 8).transform.Rotate(0, rng.Next(180), 15);
                }
            }
            if (i % 4 == 0) Box("Trail marker", new Vector3(i % 8 == 0 ? -4.8f : 4.8f, .08f, z), new Vector3(.22f, .12f, .6f), 6);
        }
        for (int i = 0; i < shelterZ.Length; i++) BuildShelter3D(shelterZ[i], i);
        for (int i = 0; i < sparkZ.Length; i++)
        {
            // The spark layout cycles every three entries: centre at ground level, left at x -3.7
            // on a 1.05 platform, then right at x 3.7 on a 1.6 platform.
            float x = i % 3 == 0 ? 0 : i % 3 == 1 ? -3.7f : 3.7f;
            float platform = i % 3 == 0 ? 0 : i % 3 == 1 ? 1.05f : 1.6f;
            if (platform > 0)
            {
                Box("Spark stone platform", new Vector3(x, platform * .5f, sparkZ[i]), new Vector3(2.3f, platform, 2.3f), 8, true);
                Box("Platform moss", new Vector3(x, platform + .025f, sparkZ[i]), new Vector3(2.35f, .05f, 2.35f), 4);
                // The step sits 2 units before each raised platform and is solid, so the courier
                // can climb in stages despite the controller's 0.3 step offset.
                Box("Jumping step", new Vector3(x, .2f, sparkZ[i] - 2), new Vector3(1.4f, .4f, 1.2f), 8, true);
            }
            // The spark floats 1 unit above its platform top. This home point is also where
            // TickJourney measures pickup distance, regardless of the visible bobbing.
            var home = new Vector3(x, platform + 1, sparkZ[i]);
            var spark = Form("Lantern spark " + (i + 1), PrimitiveType.Cube, home, Vector3.one * .32f, 6);
            spark.transform.rotation = Quaternion.Euler(45, 45, 45); sparks.Add(spark.transform); sparkHomes.Add(home);
        }
        for (int b = 0; b < beaconZ.Length; b++)
        {
            float z = beaconZ[b];
            Box("Beacon pedestal", new Vector3(-2, .7f, z - 2), new Vector3(.5f, 1.4f, .5f), 8, true);
            // The pedestal sits 2 units before the gate's z, on the approach side, so it stays
            // reachable while the gate is still closed.
            beaconGlass.Add(Form("Unlit beacon", PrimitiveType.Sphere, new Vector3(-2, 1.65f, z - 2), Vector3.one * .55f, 7).GetComponent<Renderer>());
            var gate = new GameObject("Sealed beacon gate " + (b + 1)); gate.transform.SetParent(world); gate.transform.position = new Vector3(0, 0, z);
            // Twelve bars span x from -6.2 to about 6.12 in 1.12 steps. The invisible 14-wide
            // collider behind them seals the gaps, and Interact disables the whole gate object at
            // once.
            for (int j = 0; j < 12; j++) Box("Wooden gate bar", new Vector3(-6.2f + j * 1.12f, 2, 0), new Vector3(.32f, 4, .32f), 2, true, gate.transform);
            Box("Gate cross beam", new Vector3(0, 3.3f, 0), new Vector3(14, .3f, .4f), 2, true, gate.transform);
            Box("Gate collider", new Vector3(0, 2, 0), new Vector3(14, 4, .35f), 3, true, gate.transform).GetComponent<Renderer>().enabled = false;
            // Gate seals are decorative only; with solid = false they lose their colliders.
            for (int k = 0; k < 3; k++) Form("Gate seal", PrimitiveType.Sphere, new Vector3(-2 + k * 2, 2.9f, -.25f), Vector3.one * .22f, 7, false, gate.transform);
            gates.Add(gate);
        }
        float[] ventZ = { 12, 27, 46, 68, 90, 110, 132 };
        for (int i = 0; i < ventZ.Length; i++)
        {
            // Vents alternate between x = 2.8 and x = -2.8 along the trail. Their list index
            // becomes the timing offset in HazardPhase.
            Vector3 home = new(i % 2 == 0 ? 2.8f : -2.8f, 0, ventZ[i]); hazardHomes.Add(home);
            Form("Wind vent warning circle", PrimitiveType.Cylinder, home + Vector3.up * .035f, new Vector3(3.9f, .035f, 3.9f), 8);
            // The column is reshaped every frame by AnimateWorld, which overrides this initial
            // scale and height.
            var beam = Form("Timed wind column", PrimitiveType.Cylinder, home + Vector3.up * 1.5f, new Vector3(.3f, 1.5f, .3f), 7);
            hazardBeams.Add(beam.transform);
            for (int r = 0; r < 4; r++) Form("Vent rune", PrimitiveType.Cube, home + new Vector3(Mathf.Sin(r * Mathf.PI * .5f) * 1.75f, .1f, Mathf.Cos(r * Mathf.PI * .5f) * 1.75f), new Vector3(.16f, .08f, .16f), 7);
        }
        for (int i = 0; i < 5; i++)
        {
            float side = (i % 2 == 0 ? -1 : 1) * (4.7f + i * .6f), z = 142 + i * 1.7f;
            Box("Village cottage", new Vector3(side, 1.2f, z), new Vector3(3, 2.4f, 3), 2);
            Box("Cottage roof", new Vector3(side, 2.6f, z), new Vector3(3.7f, .3f, 3.7f), 3).transform.Rotate(0, 0, 12);
            Box("Warm village window", new Vector3(side, 1.4f, z - 1.51f), new Vector3(.65f, .8f, .06f), 6);
        }
        Form("Village lantern plinth", PrimitiveType.Cylinder, new Vector3(0, .45f, GoalZ), new Vector3(1.2f, .45f, 1.2f), 8, true);
        Form("Village lantern", PrimitiveType.Sphere, new Vector3(0, 1.8f, GoalZ), Vector3.one * .8f, 6);
        // Fireflies start 5 units apart along z. Only their y is rewritten each frame, so x and z
        // stay as placed here.
        for (int i = 0; i < 26; i++) motes.Add(Form("Firefly", PrimitiveType.Sphere, new Vector3((i % 5 - 2) * 2.3f, 1 + i % 3, i * 5), Vector3.one * .055f, 6).transform);
    }

    /// <summary>
    /// Adds one open-sided shelter at trail position z. Only the bench is solid. The lantern, light
    /// and roofs are decorative, and the roof renderers are recorded for AnimateWorld.
    /// </summary>
    void BuildShelter3D(float z, int index)
    {
        // Ground assembly
        Box("Shelter " + (index + 1) + " stone floor", new Vector3(0, .035f, z), new Vector3(5.4f, .07f, 4.3f), 8);
        // Posts
        for (int px = -1; px <= 1; px += 2)
            for (int pz = -1; pz <= 1; pz += 2)
                Box("Oak shelter post", new Vector3(px * 2.5f, 1.65f, z + pz * 1.9f), new Vector3(.2f, 3.3f, .2f), 2);
        // Roof slopes
        for (int side = -1; side <= 1; side += 2) { var r = Box("Moss covered shelter roof", new Vector3(side * 1.3f, 3.55f, z), new Vector3(2.9f, .2f, 4.7f), 4); r.transform.rotation = Quaternion.Euler(0, 0, -side * 18); shelterRoofs.Add(r.GetComponent<Renderer>()); }
        // Hanging lantern
        Box("Lantern cord", new Vector3(0, 3.05f, z), new Vector3(.035f, .7f, .035f), 2);
        // The glass sphere has no collider; shelter detection is the box test in ShelterAt, not
        // physics.
        Form("Shelter lantern glass", PrimitiveType.Sphere, new Vector3(0, 2.65f, z), Vector3.one * .38f, 6);
        var warm = new GameObject("Warm shelter light"); warm.transform.SetParent(world); warm.transform.position = new Vector3(0, 2.4f, z);
        var light = warm.AddComponent<Light>(); light.type = LightType.Point; light.color = new Color(1, .59f, .2f); light.intensity = 3.2f; light.range = 7; light.shadows = LightShadows.None;
        // Bench
        Box("Shelter bench", new Vector3(-1.6f, .6f, z), new Vector3(.65f, .15f, 2), 2, true);
    }

    /// <summary>
    /// Builds the player as a CharacterController root with a separate visual model child.
    /// TickMotor rotates the model toward the movement direction while the controller stays
    /// unrotated. Leg, scarf, light and shield references are kept for AnimateWorld.
    /// </summary>
    void BuildCourier()
    {
        // Layer 2 is Unity's built-in Ignore Raycast layer, which also keeps the courier out of
        // the camera's sphere cast against layer mask 1.
        courier = new GameObject("Player - 3D Ember Courier").transform; courier.gameObject.layer = 2;
        motor = courier.gameObject.AddComponent<CharacterController>(); motor.height = 1.7f; motor.radius = .32f; motor.center = Vector3.up * .86f;
        // minMoveDistance is 0 so the small per-frame moves at low speed, and the downward
        // grounding push, are never skipped.
        motor.stepOffset = .3f; motor.slopeLimit = 45; motor.skinWidth = .035f; motor.minMoveDistance = 0;
        model = new GameObject("Hooded woodland traveller").transform; model.SetParent(courier, false);
        Form("Weatherproof coat", PrimitiveType.Capsule, new Vector3(0, .99f, 0), new Vector3(.47f, .35f, .32f), 10, false, model);
        Form("Cloth hood", PrimitiveType.Sphere, new Vector3(0, 1.52f, -.025f), new Vector3(.38f, .43f, .37f), 10, false, model);
        Form("Shadow inside hood", PrimitiveType.Sphere, new Vector3(0, 1.51f, .135f), new Vector3(.27f, .30f, .10f), 9, false, model);
        for (int side = -1; side <= 1; side += 2)
        {
            Form("Coat sleeve", PrimitiveType.Capsule, new Vector3(side * .29f, 1.00f, 0), new Vector3(.14f, .29f, .16f), 10, false, model).transform.localRotation = Quaternion.Euler(0, 0, side * 7);
            Form("Leather glove", PrimitiveType.Sphere, new Vector3(side * .32f, .73f, .015f), new Vector3(.13f, .17f, .14f), 2, false, model);
            Box("Leather shoulder strap", new Vector3(side * .15f, 1.03f, .158f), new Vector3(.045f, .48f, .025f), 2, false, model);
        }
        leftLeg = Form("Left trouser leg", PrimitiveType.Capsule, new Vector3(-.13f, .36f, 0), new Vector3(.19f, .31f, .21f), 9, false, model).transform;
        rightLeg = Form("Right trouser leg", PrimitiveType.Capsule, new Vector3(.13f, .36f, 0), new Vector3(.19f, .31f, .21f), 9, false, model).transform;
        // Boots are parented to the leg capsules, so they swing with the stride rotation applied
        // in AnimateWorld.
        Form("Left leather boot", PrimitiveType.Capsule, new Vector3(0, -.72f, .14f), new Vector3(1.05f, .35f, 1.5f), 2, false, leftLeg);
        Form("Right leather boot", PrimitiveType.Capsule, new Vector3(0, -.72f, .14f), new Vector3(1.05f, .35f, 1.5f), 2, false, rightLeg);
        scarf = Form("Wool neck wrap", PrimitiveType.Capsule, new Vector3(0, 1.31f, 0), new Vector3(.37f, .08f, .30f), 10, false, model).transform;
        Form("Worn leather pack", PrimitiveType.Capsule, new Vector3(0, 1.06f, -.24f), new Vector3(.37f, .27f, .24f), 2, false, model);
        Box("Satchel flap", new Vector3(0, 1.20f, -.37f), new Vector3(.34f, .17f, .035f), 2, false, model);
        Box("Pack brass buckle", new Vector3(0, 1.11f, -.394f), new Vector3(.055f, .07f, .025f), 5, false, model);
        Form("Ember lantern glass", PrimitiveType.Cylinder, new Vector3(.25f, .73f, -.13f), new Vector3(.13f, .10f, .13f), 6, false, model);
        for (int i = 0; i < 2; i++) Form("Lantern iron rim", PrimitiveType.Cylinder, new Vector3(.25f, .63f + i * .2f, -.13f), new Vector3(.17f, .018f, .17f), 9, false, model);
        var light = new GameObject("Ember light"); light.transform.SetParent(model, false); light.transform.localPosition = new Vector3(0, 1, .55f);
        emberLight = light.AddComponent<Light>(); emberLight.color = new Color(1f, .47f, .12f); emberLight.range = 4; emberLight.intensity = 2;
        // The shield aura is parented to the courier root, not the model, so it stays upright and
        // unrotated. It starts hidden until AnimateWorld shows it while shielding.
        shieldShell = Form("Shield aura", PrimitiveType.Sphere, Vector3.up * .9f, new Vector3(1.2f, 2, 1.2f), 11, false, courier).GetComponent<Renderer>(); shieldShell.enabled = false;
    }

    /// <summary>
    /// Creates the only camera and tags it MainCamera. It has a solid background and a 95-unit far
    /// plane, with URP post-processing enabled through the additional camera data.
    /// </summary>
    void BuildCamera()
    {
        var camObj = new GameObject("Main Camera"); camObj.tag = "MainCamera";
        followCamera = camObj.AddComponent<Camera>(); followCamera.fieldOfView = 55; followCamera.nearClipPlane = .1f; followCamera.farClipPlane = 95;
        followCamera.clearFlags = CameraClearFlags.SolidColor; followCamera.backgroundColor = new Color(.018f, .03f, .06f);
        camObj.AddComponent<AudioListener>(); camObj.AddComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
    }

    void AnimateWorld(float dt)
    {
        // Roof shadow casting is set to On every frame, so any other change to it lasts only until
        // the next frame.
        foreach (var roof in shelterRoofs) roof.shadowCastingMode = ShadowCastingMode.On;
        float t = Time.time;
        // Sparks bob 0.12 units around their fixed home, with each one offset by its index, and
        // spin 60° per second about world up.
        for (int i = 0; i < sparks.Count; i++) { sparks[i].position = sparkHomes[i] + Vector3.up * Mathf.Sin(t * 2 + i) * .12f; sparks[i].Rotate(0, 60 * dt, 0, Space.World); }
        for (int i = 0; i < hazardBeams.Count; i++)
        {
            // Each vent runs a 7-second cycle: a 2.5–3.5 s warning, then 3.5–6.2 s active, then
            // hidden. For vent 2 at journeyTime 10, the phase is (10 + 2.4) % 7 = 5.4, so it is
            // active.
            float phase = HazardPhase(i);
            bool active = phase >= 3.5f && phase < 6.2f, warning = phase >= 2.5f && phase < 3.5f;
            hazardBeams[i].gameObject.SetActive(active || warning);
            // During the warning the column is thin and low with material 6. When active it grows
            // to a half-height scale of 1.6 with material 7, and its centre moves up with it so
            // the base stays on the ground.
            if (active || warning) { hazardBeams[i].localScale = new Vector3(active ? .3f : .15f, active ? 1.6f : .35f, active ? .3f : .15f); hazardBeams[i].position = hazardHomes[i] + Vector3.up * (active ? 1.6f : .35f); hazardBeams[i].GetComponent<Renderer>().sharedMaterial = palette[active ? 7 : 6]; }
        }
        if (leftLeg != null)
        {
            // Stride angle = sin(motionTime × 3) × min(speed, 1) × 24. It reaches 24° at walking
            // speed and is 0 when standing, so the legs rest straight.
            float stride = Mathf.Sin(motionTime * 3) * Mathf.Clamp01(planarVelocity.magnitude) * 24;
            leftLeg.localRotation = Quaternion.Euler(stride, 0, 0); rightLeg.localRotation = Quaternion.Euler(-stride, 0, 0);
            // Ember light intensity tracks energy linearly, from 0.4 at empty to 2.4 at full.
            scarf.localRotation = Quaternion.Euler(-8 + Mathf.Sin(t * 6) * 8, 0, 0); emberLight.intensity = .4f + energy * 2;
            shieldShell.enabled = shielding && !paused && !won;
        }
        for (int i = 0; i < motes.Count; i++) { var p = motes[i].position; p.y = .8f + (i % 3) * .6f + Mathf.Sin(t * .7f + i) * .15f; motes[i].position = p; }
    }
    /// <summary>
    /// The generated cone mesh isn't a scene object, so it is destroyed here explicitly when the
    /// game object goes away.
    /// </summary>
    void OnDestroy() { if (cone != null) Destroy(cone); }

    /// <summary>
    /// The build order matters: BuildWorld creates the root and the cone used by everything else,
    /// BuildCourier creates the motor that Teleport needs, and BuildCamera must come before
    /// SnapCamera.
    /// </summary>
    void Start() { Application.targetFrameRate = 60; BuildWorld(); BuildCourier(); BuildCamera(); BuildPolish(); Teleport(new Vector3(0, .15f, 0)); SnapCamera(); }

    /// <summary>
    /// Handles global keys first, then runs gameplay only while playing, unpaused, not won and not
    /// auto-checking. Cosmetic ticks run every frame, so vents and sparks keep animating on menus
    /// and while paused.
    /// </summary>
    void Update()
    {
        var keyboard = Keyboard.current;
        if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame && playing && !won) paused = !paused;
        if (keyboard != null && keyboard.rKey.wasPressedThisFrame && (paused || won)) Restart();
        if (keyboard != null && keyboard.enterKey.wasPressedThisFrame && !playing) Begin();
        // dt is capped at 0.05 s, so after a hitch the game advances at most 50 ms of movement and
        // energy drain in a single frame.
        float dt = Mathf.Min(Time.deltaTime, .05f);
        if (playing && !paused && !won && !autoChecking)
        {
            Vector2 input = Vector2.zero;
            // Opposite keys cancel to 0 on each axis. A diagonal such as (1, 1) is normalised
            // later in TickMotor, so it is not faster.
            if (keyboard != null) { input.x = (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed ? 1 : 0) - (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed ? 1 : 0); input.y = (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed ? 1 : 0) - (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed ? 1 : 0); }
            // TickMotor must run before TickJourney, because TickJourney reads the shielding flag
            // and the courier position that TickMotor just set.
            TickMotor(input, keyboard != null && keyboard.spaceKey.wasPressedThisFrame, keyboard != null && keyboard.spaceKey.isPressed, keyboard != null && (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed), dt);
            TickJourney(dt);
            if (keyboard != null && keyboard.eKey.wasPressedThisFrame) Interact();
        }
        // Yaw only changes while the right mouse button is held, which leaves the cursor free for
        // the IMGUI buttons.
        if (playing && !paused && !won && !autoChecking && Mouse.current != null && Mouse.current.rightButton.isPressed)
            desiredYaw += Mouse.current.delta.ReadValue().x * mouseSensitivity;
        TickPolish(dt);
        AnimateWorld(dt);
    }

    void Begin()
    {
        // Begin sets paused to false as well, so starting always runs unpaused.
        playing = true; paused = false; Tell("Follow the lantern trail. Find two sparks for each beacon.", 6);
    }

    /// <summary>
    /// Moves the courier for one frame with a forgiving jump. It applies a 0.11 s coyote window, a
    /// 0.13 s jump buffer, a shortened jump when Space is released early, stronger gravity while
    /// falling, eased horizontal speed and world-bound clamping.
    /// </summary>
    void TickMotor(Vector2 input, bool pressed, bool held, bool brace, float dt)
    {
        // Shielding needs the button held, no cooldown and heat below 1. Overheating itself is
        // detected later in TickJourney.
        shieldLock = Mathf.Max(0, shieldLock - dt); shielding = brace && shieldLock <= 0 && heat < 1;
        bool grounded = motor.isGrounded;
        coyote = grounded ? .11f : Mathf.Max(0, coyote - dt); jumpBuffer = pressed ? .13f : Mathf.Max(0, jumpBuffer - dt);
        // A small constant downward speed keeps the controller pressed to the floor, so isGrounded
        // stays true on the next Move instead of flickering.
        if (grounded && verticalSpeed < 0) verticalSpeed = -2;
        // A jump is accepted if Space was pressed up to 0.13 s before landing, or up to 0.11 s
        // after leaving an edge. Both timers are zeroed so one press gives one jump.
        if (jumpBuffer > 0 && coyote > 0) { verticalSpeed = 9.2f; jumpBuffer = coyote = 0; jumpCut = false; }
        // Releasing Space while rising cuts upward speed once, to 55%. jumpCut stops the cut from
        // repeating until the next jump.
        if (!held && !jumpCut && verticalSpeed > 0) { verticalSpeed *= .55f; jumpCut = true; }
        // Gravity is 22 while rising and 29 while falling, capped at -25. A 9.2 launch without a
        // cut reaches about 9.2² / 44 ≈ 1.9 units high.
        verticalSpeed = Mathf.Max(-25, verticalSpeed - (verticalSpeed < 0 ? 29 : 22) * dt);
        Vector3 wish = Quaternion.Euler(0, yaw, 0) * new Vector3(input.x, 0, input.y).normalized;
        Vector3 target = wish * (shielding ? 3.1f : 5.4f);
        // Speed changes by 30 units/s² while steering and 42 units/s² when the keys are released,
        // so stopping is quicker than starting.
        planarVelocity = Vector3.MoveTowards(planarVelocity, target, (input.sqrMagnitude < .01f ? 42 : 30) * dt);
        var hit = motor.Move((planarVelocity + Vector3.up * verticalSpeed) * dt);
        // Hitting a ceiling cancels upward speed, so the courier doesn't stick under an overhang
        // until gravity wins.
        if ((hit & CollisionFlags.Above) != 0 && verticalSpeed > 0) verticalSpeed = 0;
        if (wish.sqrMagnitude > .01f) model.rotation = Quaternion.Slerp(model.rotation, Quaternion.LookRotation(wish), 1 - Mathf.Exp(-15 * dt));
        motionTime += planarVelocity.magnitude * dt;
        // Position is held within x ±43 and z from -12 to 151 by a second Move. Using Move rather
        // than setting the position keeps the controller's collision state consistent.
        Vector3 p = courier.position, clamped = new Vector3(Mathf.Clamp(p.x, -43f, 43f), p.y, Mathf.Clamp(p.z, -12f, 151f));
        if ((clamped - p).sqrMagnitude > .001f) motor.Move(clamped - p);
    }

    /// <summary>
    /// Returns the index of the first shelter whose floor box contains p, or -1. A height band from
    /// -0.5 to 2.1 excludes standing on the roof, and the box is ±2.6 in x and ±2.1 in z around
    /// each shelter.
    /// </summary>
    int ShelterAt(Vector3 p)
    {
        if (p.y > 2.1f || p.y < -.5f) return -1;
        for (int i = 0; i < shelterZ.Length; i++) if (Mathf.Abs(p.z - shelterZ[i]) < 2.1f && Mathf.Abs(p.x) < 2.6f) return i;
        return -1;
    }

    /// <summary>
    /// Returns the lowest unlit beacon index, or -1 once all three are lit; TickJourney's win check
    /// relies on that -1.
    /// </summary>
    int NextBeacon()
    {
        for (int i = 0; i < beacons.Length; i++) { if (!beacons[i]) return i; }
        return -1;
    }

    /// <summary>
    /// Gusts follow a global 7-second cycle: warning from 2 to 3 s, gust from 3 to 6 s. At
    /// journeyTime 9.5, 9.5 % 7 = 2.5, so the warning is showing.
    /// </summary>
    bool Gust => journeyTime % 7 >= 3 && journeyTime % 7 < 6; bool GustWarning => journeyTime % 7 >= 2 && journeyTime % 7 < 3;

    /// <summary>
    /// Advances journey time and timers, then handles shield heat, shelter recovery, hazard drain,
    /// spark pickup, respawn and the win check, in that order.
    /// </summary>
    void TickJourney(float dt)
    {
        journeyTime += dt; noticeTime = Mathf.Max(0, noticeTime - dt); invulnerableTime = Mathf.Max(0, invulnerableTime - dt); hurtFlash = Mathf.Max(0, hurtFlash - dt);
        int shelter = ShelterAt(courier.position);
        if (shielding)
        {
            // Heat rises by 0.38 per second, so a shield held from cold overheats after about 2.6
            // s and is then locked for 2.2 s.
            heat = Mathf.Min(1, heat + dt * .38f);
            if (heat >= 1) { shielding = false; shieldLock = 2.2f; Tell("Shield overheated! Let it cool in shelter.", 3.5f); }
        }
        else heat = Mathf.Max(0, heat - dt * (shelter >= 0 ? .9f : .4f));
        if (shelter >= 0)
        {
            energy = Mathf.Min(1, energy + dt * .6f);
            // Checkpoints only move forward: walking back into an earlier shelter refills energy
            // but keeps the furthest index.
            if (shelter > checkpointIndex) { checkpointIndex = shelter; Tell("Shelter " + (shelter + 1) + " saved. Your light is recovering.", 3.5f); }
        }
        else if (invulnerableTime <= 0)
        {
            // Gust drain is 0.17 per second on Hard or 0.095 on Practice, and shielding quarters
            // it. A full 3-second unshielded gust on Hard costs 0.51 energy.
            if (Gust) energy -= dt * (hardMode ? .17f : .095f) * (shielding ? .25f : 1);
            for (int i = 0; i < hazardHomes.Count; i++)
            {
                Vector3 delta = courier.position - hazardHomes[i]; delta.y = 0;
                // A vent hurts inside a horizontal radius of about 1.95 (squared distance 3.8) and
                // below height 2.4. Standing on a high platform over it avoids damage. On Hard the
                // drain is 0.65 per second, or 0.195 shielded.
                if (HazardPhase(i) >= 3.5f && HazardPhase(i) < 6.2f && delta.sqrMagnitude < 3.8f && courier.position.y < 2.4f) { energy -= dt * (hardMode ? .65f : .32f) * (shielding ? .3f : 1); hurtFlash = .15f; }
            }
        }
        // Pickup is measured from about chest height to the spark's fixed home, within 1.05 units.
        // Inactive sparks are skipped, so each counts only once.
        for (int i = 0; i < sparks.Count; i++) if (sparks[i].gameObject.activeSelf && Vector3.Distance(courier.position + Vector3.up * .9f, sparkHomes[i]) < 1.05f)
        {
            sparks[i].gameObject.SetActive(false); carried++; collected++; energy = Mathf.Min(1, energy + .1f); Tell("Spark collected. " + carried + " carried / 2 needed at the beacon.", 3.5f);
        }
        // Running out of energy or falling below y = -5 both return the courier to the current
        // checkpoint shelter.
        if (energy <= 0 || courier.position.y < -5) Respawn();
        // Winning needs all beacons lit, z beyond 137 and |x| under 3, which puts the courier
        // right in front of the lantern plinth at z 139.
        if (NextBeacon() < 0 && courier.position.z > 137 && Mathf.Abs(courier.position.x) < 3)
        { won = true; shielding = false; planarVelocity = Vector3.zero; energy = 1; Tell("The village has its light!", 3.5f); }
    }

    /// <summary>
    /// The vent index adds 1.2 s of offset, so neighbouring vents fire in sequence rather than
    /// together.
    /// </summary>
    float HazardPhase(int i) => (journeyTime + i * 1.2f) % 7;

    /// <summary>
    /// Lights the nearest unlit beacon within 3.1 units of its pedestal base, if two sparks are
    /// carried. Lighting costs two sparks, opens that gate, changes the glass to material 6 and
    /// refills energy.
    /// </summary>
    void Interact()
    {
        // best starts at 3.1, so only beacons closer than that can become the target. Lit beacons
        // are skipped, so pressing E near a lit one does nothing.
        int target = -1; float best = 3.1f;
        for (int i = 0; i < beaconZ.Length; i++) { float d = Vector3.Distance(courier.position, new Vector3(-2, 0, beaconZ[i] - 2)); if (!beacons[i] && d < best) { best = d; target = i; } }
        if (target < 0) return;
        if (Vector3.Distance(courier.position, new Vector3(-2, 0, beaconZ[target] - 2)) > 3.1f) return;
        // Running out of sparks only shows a notice; carried is unchanged.
        if (carried < 2) { Tell("Two sparks are needed. Search the platforms behind you.", 3.5f); return; }
        carried -= 2; beacons[target] = true; gates[target].SetActive(false); beaconGlass[target].sharedMaterial = palette[6]; energy = 1;
        Tell("Beacon restored. The gate is open!", 3.5f);
    }

    void Respawn()
    {
        // Respawning clears heat and cooldown and grants 2 s of invulnerability. Carried sparks,
        // lit beacons and open gates are left untouched.
        falls++; Teleport(new Vector3(0, .15f, shelterZ[checkpointIndex])); energy = 1; heat = 0; shieldLock = 0; shielding = false; invulnerableTime = 2;
        Tell("Your ember relit at shelter. Sparks and open gates are kept.", 5); SnapCamera();
    }

    /// <summary>
    /// The controller is switched off around the direct position write because an enabled
    /// CharacterController can overwrite a transform change. All motion state is then cleared so no
    /// fall speed carries over.
    /// </summary>
    void Teleport(Vector3 p) { motor.enabled = false; courier.position = p; motor.enabled = true; planarVelocity = Vector3.zero; verticalSpeed = 0; jumpBuffer = coyote = 0; }
    /// <summary>
    /// A new notice replaces the current one and restarts its timer.
    /// </summary>
    void Tell(string text, float seconds = 3.5f) { notice = text; noticeTime = seconds; }
    /// <summary>
    /// Reloading the scene rebuilds everything from Start, so all fields, including hardMode,
    /// return to their scene values.
    /// </summary>
    void Restart() => SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    void Quit() => Application.Quit();
    /// <summary>
    /// Losing focus mid-journey pauses the game, so energy doesn't drain unseen.
    /// </summary>
    void OnApplicationFocus(bool focused) { if (!focused && playing && !won && !autoChecking) paused = true; }

    /// <summary>
    /// Runs after Update, so the camera uses the courier's final position for the frame.
    /// </summary>
    void LateUpdate()
    {
        if (followCamera == null || courier == null) return;
        // The camera sits 3.3 up and 6.2 behind the focus point, rotated by the smoothed yaw.
        Vector3 focus = courier.position + Vector3.up * 1.25f; Vector3 offset = Quaternion.Euler(0, yaw, 0) * new Vector3(0, 3.3f, -6.2f);
        Vector3 desired = focus + offset;
        // The sphere cast hits only layer-mask-1 colliders and ignores triggers. When something
        // blocks the view, the camera is pulled in to 0.15 short of the hit, but never closer than
        // 1 unit.
        if (Physics.SphereCast(focus, .22f, offset.normalized, out RaycastHit hit, offset.magnitude, 1, QueryTriggerInteraction.Ignore))
            desired = focus + offset.normalized * Mathf.Max(1, hit.distance - .15f);
        // SmoothDamp over 0.12 s removes jitter. It also means a teleport would visibly sweep the
        // camera across the map unless SnapCamera is used.
        followCamera.transform.position = Vector3.SmoothDamp(followCamera.transform.position, desired, ref cameraVelocity, .12f);
        followCamera.transform.LookAt(focus);
    }
    /// <summary>
    /// Places the camera at the same unobstructed offset LateUpdate uses and zeroes cameraVelocity,
    /// so there is no leftover smoothing drift after a teleport.
    /// </summary>
    void SnapCamera() { if (followCamera == null) return; cameraVelocity = Vector3.zero; followCamera.transform.position = courier.position + Vector3.up * 1.25f + Quaternion.Euler(0, yaw, 0) * new Vector3(0, 3.3f, -6.2f); followCamera.transform.LookAt(courier.position + Vector3.up * 1.25f); }
}
