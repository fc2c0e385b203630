using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One short test a job of ../shared/jobs.md, played from typed lines.</summary>
public class JourneyTests : Play
{
    [Fact]
    public void Start_builds_the_level_and_the_title_panel_switches_mode()
    {
        Run("1");
        Assert.Equal((7, 9, 3, 7, 160, 26), (Count("stone floor"), Count("Lantern spark"), Count("Sealed beacon gate"), Count("Timed wind column"), Count("Pine trunk"), Count("Firefly")));
        Assert.NotNull(Courier.GetComponent<CharacterController>());
        Assert.Single(Engine.objects, o => o.GetComponent<Camera>() != null && o.tag == "MainCamera");
        Assert.True(Get<ParticleSystem>("windParticles").isPlaying);
        Assert.True(Shows("[BEGIN JOURNEY  •  HARD]"));
        Run("2 click:Switch to Practice");
        Assert.True(Shows("[BEGIN JOURNEY  •  PRACTICE]") && Shows("[Switch to Hard]"));
    }
}
