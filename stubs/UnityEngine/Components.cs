// Stands in for the Unity engine: components and settings that hold what the game sets. Nothing is
// rendered, lit, heard or simulated; a particle system keeps its values and whether it plays.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum AmbientMode { Trilight }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : Behaviour { public bool renderPostProcessing { get; set; } }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Material : Object { }
    public class Texture2D : Object { public static Texture2D whiteTexture { get; } = new() { name = "white" }; }

    public class Mesh : Object
    {
        /// <summary>Vertices, triangles, normals and bounds only serve rendering, which the stand-in does not do.</summary>
        public void SetVertices(List<Vector3> inVertices) { }
        public void SetTriangles(List<int> inTriangles, int submesh) { }
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }
    public class MeshRenderer : Renderer { }

    public enum LightType { Directional, Point }
    public enum LightShadows { None, Soft }
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public LightShadows shadows { get; set; }
    }

    public enum CameraClearFlags { SolidColor }
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000;
        /// <summary>
        /// Nothing sets this here, so it starts at SolidColor, the enum's only member. A Camera
        /// added in Unity starts at Skybox.
        /// </summary>
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
    }
    public class AudioListener : Behaviour { }

    public enum FogMode { ExponentialSquared }
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Color fogColor { get; set; }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemShapeType { Box }
    public enum ParticleSystemRenderMode { Stretch }

    /// <summary>Keeps its modules' values and whether it plays; no particle is simulated.</summary>
    public class ParticleSystem : Component
    {
        public sealed class MainModule
        {
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public float startLifetime { get; set; } = 5;
            public float startSpeed { get; set; } = 5;
            public float startSize { get; set; } = 1;
            public int maxParticles { get; set; } = 1000;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public Color startColor { get; set; } = Color.white;
        }
        public sealed class EmissionModule { public float rateOverTime { get; set; } = 10; }
        public sealed class ShapeModule { public ParticleSystemShapeType shapeType { get; set; } public Vector3 scale { get; set; } = Vector3.one; }
        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
            public float x { get; set; }
            public float y { get; set; }
            public float z { get; set; }
        }
        public MainModule main { get; } = new();
        public EmissionModule emission { get; } = new();
        public ShapeModule shape { get; } = new();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new();
        /// <summary>
        /// isPlaying starts false and only Play sets it. Unlike Unity, playOnAwake is never acted
        /// on, so a system does not start by itself.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// Both arguments are ignored and only the playing flag drops. There are no particles to
        /// clear, as Unity's StopEmittingAndClear would do.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        internal override void Added() => gameObject.AddComponent<ParticleSystemRenderer>();
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2;
        public float velocityScale { get; set; }
    }
}
