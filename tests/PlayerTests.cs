using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests : World
{
    /// <summary>
    /// Static checkpoint state outlives each test instance, so it is cleared here to keep a
    /// checkpoint touched in one test from moving the spawn in the next.
    /// </summary>
    public PlayerTests() { CheckPoint.lastCheckPoint = null; CheckPoint.registeredPoints.Clear(); }

    [Fact]
    public void WalksRelativeToTheCameraRunsOnStaminaAndRests()
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        // With a camera yaw of 90, forward stick input must walk along +x, not +z.
        var player = BuildPlayer(Vector3.zero, cameraYaw: 90);
        Engine.Frame(0.02f);
        Move.SetValue(new Vector2(0, 1));
        Run(1);
        // Walking for one second covers about 1.5 units, so walk speed is about 1.5 per second.
        Assert.Equal(1.5f, player.transform.position.x, 0.1f);
        Assert.Equal(0, player.transform.position.z, 0.05f);
        Assert.True(player.Grounded);

        Sprint.SetPressed(true);
        Run(1);
        // Sprinting adds about 4 units in a second on top of the 1.5 already walked.
        Assert.Equal(1.5f + 4f, player.transform.position.x, 0.1f);
        // Sprinting drains 1/20 of full stamina per second, so a full bar lasts 20 seconds.
        Assert.Equal(1 - 1 / 20f, player.Stamina, 0.01f);

        Set(player, "stamina", 0f);
        // With stamina at zero the held sprint must fall back to walking pace: 5.5 + 1.5.
        Run(1);
        Assert.Equal(5.5f + 1.5f, player.transform.position.x, 0.1f);
        // After one second at zero stamina, about 4.5 of the cooldown is left.
        Assert.Equal(4.5f, Get<float>(player, "sprintCooldown"), 0.1f);

        Sprint.SetPressed(false);
        Move.SetValue(Vector2.zero);
        Run(0.5f);
        // Half a second standing still must restore more than 0.45 stamina.
        Assert.True(player.Stamina > 0.45f);
    }

    [Fact]
    public void JumpsAfterAMomentCarriesAlongItsFacingAndLandsWithAStep()
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        var audio = Audio(AudioType.World, "step-1");
        var player = BuildPlayer(Vector3.zero);
        Engine.Frame(0.02f);
        Move.SetValue(new Vector2(0, 1));
        Jump.SetPressed(true);
        Engine.Frame(0.02f);
        // A jump takes 0.05 stamina on the very frame it is pressed.
        Assert.Equal(0.95f, player.Stamina, 0.001f);
        Run(0.14f);
        // After 0.16 s the player is still on the ground, so lift-off is delayed.
        Assert.Equal(0, player.transform.position.y, 0.01f);
        Run(0.3f);
        Assert.True(player.transform.position.y > 0.5f);
        Assert.False(player.Grounded);
        // jumpVector keeps the facing from take-off, and the player carries it through the air.
        Assert.Equal(Vector3.forward, player.jumpVector);
        Run(1.5f);
        Assert.True(player.Grounded);
        Assert.True(player.transform.position.z > 1.5f);
        // Landing plays the "step-1" clip from the World pool.
        Assert.Equal("step-1", audio.audioSet[0].pool[0].original.ID);
    }

    [Fact]
    public void FallsFreelyOffAnEdgeAfterHalfASecondAndLands()
    {
        // The ledge top is at y 0 and its edges at ±1. The floor below has its top at y -10.
        Box("Ledge", new Vector3(0, -0.5f, 0), new Vector3(2, 1, 2));
        Box("Below", new Vector3(0, -10.5f, 0), new Vector3(100, 1, 100));
        var player = BuildPlayer(Vector3.zero);
        var animator = player.GetComponent<Animator>();
        Engine.Frame(0.02f);
        Move.SetValue(new Vector2(0, 1));
        Run(1.2f);
        Move.SetValue(Vector2.zero);
        Assert.True(player.Grounded);
        Run(0.5f);
        // The fall flag is only set within half a second after the input stops, not as soon as the
        // player is past the edge.
        Assert.False(player.Grounded);
        Assert.True(animator.GetBool("free_fall"));
        Run(2);
        Assert.Equal(-10, player.transform.position.y, 0.01f);
        Assert.True(player.Grounded);
        Assert.False(animator.GetBool("free_fall"));
    }

    [Fact]
    public void SlidesWhereNoWalkableGroundIsUnderItsFeet()
    {
        Box("Ledge", new Vector3(0, -0.5f, 0), new Vector3(2, 1, 2));
        // z 1.17 is just past the ledge's edge at z 1.
        var player = BuildPlayer(new Vector3(0, 0, 1.17f));
        Move.SetValue(new Vector2(0, 1));
        Engine.Frame(0.02f);
        Engine.Frame(0.02f);
        Assert.True(player.slide);
        // Forward input must not move a sliding player on these frames.
        Assert.Equal(1.17f, player.transform.position.z, 0.001f);
    }

    [Fact]
    public void GrabsAClimbableWallClimbsItTiresAndLetsGoOnJump()
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        // The wall's near face is at z 0.8.
        Box("Wall", new Vector3(0, 5, 1.3f), new Vector3(10, 10, 1), Climbable);
        var player = BuildPlayer(Vector3.zero, cameraYaw: 30);
        var animator = player.GetComponent<Animator>();
        Engine.Frame(0.02f);
        // The input points off to the side under a yawed camera. Grabbing must still turn the
        // player square to the wall's face.
        Move.SetValue(new Vector2(-0.5f, 1));
        Engine.Frame(0.02f);
        Assert.True(animator.GetBool("climb"));
        Assert.Equal(Vector3.forward, player.transform.forward);

        Move.SetValue(new Vector2(0, 1));
        Run(1);
        Assert.Equal(1, animator.GetFloat("climb_speed"));
        Assert.Equal(2, animator.GetFloat("climb_idle_blend"));
        // Climbing drains stamina at the same 1/20 per second as sprinting.
        Assert.Equal(1 - 1 / 20f, player.Stamina, 0.01f);
        // Climbing moves nothing by itself, so height only changes through the clip's root motion.
        Assert.Equal(0, player.transform.position.y, 0.01f);

        Jump.SetPressed(true);
        Engine.Frame(0.02f);
        Assert.False(animator.GetBool("climb"));
        Assert.True(animator.GetBool("free_fall"));

        Jump.SetPressed(false);
        Move.SetValue(Vector2.zero);
        Run(1);
        Move.SetValue(new Vector2(0, 1));
        Engine.Frame(0.02f);
        Assert.True(animator.GetBool("climb"));
        // This much stamina runs out inside the next half second. The player must then drop off
        // the wall and start a cooldown of about 3.
        Set(player, "stamina", 0.01f);
        Run(0.5f);
        Assert.False(animator.GetBool("climb"));
        Assert.Equal(3, Get<float>(player, "sprintCooldown"), 0.5f);
    }

    [Fact]
    public void ClimbsOntoAWallsSlopedTop()
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        Box("Wall", new Vector3(0, 0.8f, 0.67f), new Vector3(4, 1.6f, 1), Climbable);
        Box("Top", new Vector3(0, 1.619f, 0.679f), new Vector3(4, 0.2f, 1), Climbable).transform.rotation = Quaternion.Euler(-14, 0, 0);
        var player = BuildPlayer(Vector3.zero);
        var animator = player.GetComponent<Animator>();
        Engine.Frame(0.02f);
        Move.SetValue(new Vector2(0, 1));
        // The loop is capped at 100 frames, 2 simulated seconds, so a missed transition fails
        // instead of looping forever.
        for (int i = 0; i < 100 && !animator.GetBool("climb_on_top"); i++)
        {
            Engine.Frame(0.02f);
            if (animator.GetFloat("climb_speed") == 1) player.transform.position += Vector3.up * 0.002f; // the climb clip's root motion
        }
        Assert.True(animator.GetBool("climb_on_top"));
        Assert.False(animator.GetBool("climb"));
        Assert.True(animator.applyRootMotion);
    }

    [Fact]
    public void ClimbsDownAnEdgeThroughTheRootAnimation()
    {
        Box("Ledge", new Vector3(0, -2.5f, 0), new Vector3(4, 5, 0.4f));
        var player = BuildPlayer(new Vector3(0, 0, 0.05f));
        Box("Face", new Vector3(0, -2.5f, 0.15f), new Vector3(4, 5, 0.1f), Climbable);
        var animator = player.GetComponent<Animator>();
        Engine.Frame(0.02f);
        Move.SetValue(new Vector2(0, 1));
        Engine.Frame(0.02f);
        Assert.True(animator.GetBool("climb_down"));
        Assert.True(animator.applyRootMotion);
        Run(1.5f);
        // The Rigidbody is removed while the climb-down animation drives the player. It is added
        // back when the animation finishes.
        Assert.Null(player.GetComponent<Rigidbody>());
        // The player ends up turned to face back toward the ledge.
        Assert.Equal(180, player.transform.eulerAngles.y, 1);

        player.gameObject.SendMessage("FinishSpecialAnimation");
        Engine.Frame(0.02f);
        Assert.False(animator.GetBool("climb_down"));
        Assert.True(animator.GetBool("climb"));
        Assert.NotNull(player.GetComponent<Rigidbody>());
    }

    [Fact]
    public void SwimsUnderTheSwimLevelDrownsOutOfStaminaAndTheSceneReloads()
    {
        int loads = 0;
        SceneManager.AddScene("Lake", () =>
        {
            loads++;
            var player = BuildPlayer(new Vector3(0, -11.5f, 0));
            // The player spawns below the swim level. maxTimeInWaterSec is cut to 2 so drowning
            // happens within the test.
            Set(player, "maxTimeInWaterSec", 2f);
        });
        SceneManager.LoadScene("Lake");
        Engine.Frame(0.02f);
        Engine.Frame(0.02f);
        var swimmer = Player.Instance;
        Assert.True(swimmer.swimming);
        // Freezing Y holds the swimmer at its level while x and z stay free.
        Assert.Equal(RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY, swimmer.GetComponent<Rigidbody>().constraints);

        Move.SetValue(new Vector2(1, 0));
        Run(1);
        Assert.Equal(1, swimmer.transform.position.x, 0.1f);
        Assert.Equal(-11.5f, swimmer.transform.position.y, 0.01f);
        Assert.Equal(5, swimmer.GetComponent<Animator>().GetFloat("idle_blend"));

        // About 2.14 s in the water in all, which is past the 2 s limit.
        Run(1.1f);
        Assert.False(swimmer.IsLife);
        Assert.False(swimmer.GetComponent<Animator>().enabled);
        Assert.True(swimmer.GetComponent<Rigidbody>().isKinematic);
        Run(2.9f);
        // The reload comes roughly three seconds after drowning: not yet after 2.9 s, but within
        // 0.2 s more.
        Assert.Equal(1, loads);
        Run(0.2f);
        Assert.Equal(2, loads);
        // This uses == rather than Assert.Null because a destroyed UnityEngine.Object only
        // compares equal to null through its overloaded operator.
        Assert.True(swimmer == null);
        Assert.True(Player.Instance.IsLife);
    }

    [Fact]
    public void ClimbsOutOfTheWaterOntoAWalkableShore()
    {
        // The shore top is at y -10.9, just above the swimmer, and its near face is at z 1.
        Box("Shore", new Vector3(0, -11.4f, 2), new Vector3(10, 1, 2));
        var player = BuildPlayer(new Vector3(0, -11.5f, 0));
        Engine.Frame(0.02f);
        Assert.True(player.swimming);
        Move.SetValue(new Vector2(0, 1));
        Run(1);
        Assert.False(player.swimming);
        Assert.True(player.GetComponent<Animator>().GetBool("climb_up"));
        Assert.True(player.GetComponent<Animator>().applyRootMotion);
    }

    [Fact]
    public void CameraSettingsSetTheOrbitGains()
    {
        var player = BuildPlayer(Vector3.zero);
        player.cameraInput = Make<CinemachineInputAxisController>();
        foreach (var name in new[] { "Look Orbit X", "Look Orbit Y", "Zoom" })
            player.cameraInput.Controllers.Add(new CinemachineInputAxisController.Controller { Name = name });
        player.cameraInputMultiplierMinMax = new Vector2(1, 3);
        player.SetupCameraSettings(0.5f);
        // At 0.5 the expected gains are 100 for X and -50 for Y, an inverted axis. Zoom stays at
        // 1.
        Assert.Equal(100, player.cameraInput.Controllers[0].Input.Gain);
        Assert.Equal(-50, player.cameraInput.Controllers[1].Input.Gain);
        Assert.Equal(1, player.cameraInput.Controllers[2].Input.Gain);
    }

    [Fact]
    public void IgnoresInputOutsideThePlayerMap()
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        var player = BuildPlayer(Vector3.zero);
        Engine.Frame(0.02f);
        // Changing the input type also switches PlayerInput's action map, and Move is then
        // ignored.
        Player.CurrentInputType = InputType.UI;
        Assert.Equal("UI", player.GetComponent<UnityEngine.InputSystem.PlayerInput>().currentActionMap.name);
        Move.SetValue(new Vector2(0, 1));
        Run(0.5f);
        Assert.Equal(Vector3.zero, player.transform.position);
        Player.CurrentInputType = InputType.Player;
        Run(0.5f);
        Assert.True(player.transform.position.z > 0.5f);
    }

    [Fact]
    public void ACheckpointHidesAndIsWhereThePlayerStartsAfterAReload()
    {
        SceneManager.AddScene("Level", () =>
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
            Box("Checkpoint", new Vector3(0, 1, 3), new Vector3(1, 2, 1), 0, true).gameObject.AddComponent<CheckPoint>();
            BuildPlayer(Vector3.zero);
        });
        SceneManager.LoadScene("Level");
        Engine.Frame(0.02f);
        Move.SetValue(new Vector2(0, 1));
        // Two seconds at 1.5 per second carries the player to the checkpoint at z 3.
        Run(2);
        Assert.Equal(new Vector3(0, 1, 3), CheckPoint.lastCheckPoint.position);
        // The checkpoint object disappears once it is touched.
        Assert.False(GameObject.FindObjectOfType<CheckPoint>() != null);

        Move.SetValue(Vector2.zero);
        SceneManager.LoadScene("Level");
        Run(0.1f);
        Assert.Equal(new Vector3(0, 1, 3), Player.Instance.transform.position.ToY(1));
        // After the reload the touched checkpoint stays gone.
        Assert.Null(GameObject.FindObjectOfType<CheckPoint>());
    }

    [Fact]
    public void FallingIntoADeadZoneReloadsTheScene()
    {
        int loads = 0;
        SceneManager.AddScene("Level", () =>
        {
            loads++;
            Box("Dead", new Vector3(0, -6, 0), new Vector3(100, 2, 100), 0, true).gameObject.AddComponent<DeadCollider>();
            BuildPlayer(Vector3.zero);
        });
        SceneManager.LoadScene("Level");
        // The dead zone spans y -7 to -5. The player has not reached it half a second after the
        // load.
        Run(0.5f);
        Assert.Equal(1, loads);
        Run(1.5f);
        Assert.Equal(2, loads);
    }
}
