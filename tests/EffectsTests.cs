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

public class ToolsTests : World
{
    [Fact]
    public void PoolerHandsOutPooledEffectsSwitchesThemOffAfterTheirLifetimeAndCapsAPool()
    {
        var pooler = Make<Pooler>();
        pooler.DefaultMaxSize = 2;
        var prefab = new GameObject("Spark");
        prefab.AddComponent<ParticleSystem>();
        prefab.SetActive(false);
        var parent = new GameObject("Parent").transform;

        var first = pooler.CreateEffect(prefab, new Vector3(1, 2, 3), parent, 1f);
        Assert.True(first.activeSelf);
        Assert.Equal((new Vector3(1, 2, 3), parent), (first.transform.position, first.transform.parent));
        Run(1.3f);
        Assert.False(first.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(first.activeSelf);
        Run(0.7f);
        Assert.False(first.activeSelf);
        Assert.Same(first.GetComponent<PoolingObject>().poolParent, first.transform.parent);

        var again = pooler.CreateEffect(prefab, Quaternion.Euler(0, 90, 0) * Vector3.zero, Quaternion.Euler(0, 90, 0), 5f);
        Assert.Same(first, again);
        Assert.Equal(90, again.transform.eulerAngles.y, 1);
        var second = pooler.CreateEffectLocal(prefab, parent, 5f);
        Assert.Equal(Vector3.zero, second.transform.localPosition);
        var third = pooler.CreateEffect(prefab, Vector3.one, 5f);
        var firstPool = first.GetComponent<PoolingObject>().MyPool;
        Assert.Equal(2, firstPool.objects.Count);
        Assert.NotSame(firstPool, third.GetComponent<PoolingObject>().MyPool);
        Assert.Null(pooler.CreateEffect(null, 1f));

        var bolt = new GameObject("Bolt");
        bolt.SetActive(false);
        pooler.InitializePool(bolt);
        var effect = pooler.CreateEffect(bolt, 1f, parent);
        Assert.Equal(2, effect.GetComponent<PoolingObject>().MyPool.objects.Count);
        Assert.Equal(parent, effect.transform.parent);
    }

    static (Transform root, Transform tip) Chain(out Curl curl)
    {
        var root = new GameObject("Head").transform;
        curl = Make<Curl>("Curl", root);
        curl.chain = new System.Collections.Generic.List<Transform>();
        var parent = curl.transform;
        for (int i = 0; i < 3; i++)
        {
            var bone = new GameObject("Bone" + i).transform;
            bone.SetParent(parent, false);
            bone.localPosition = new Vector3(0, 0.1f, 0);
            curl.chain.Add(bone);
            parent = bone;
        }
        return (root, parent);
    }

    [Theory]
    [InlineData(typeof(HairPhysic))]
    [InlineData(typeof(HairPhysic2))]
    public void HairLagsBehindAMovingRootAndSettlesWhenItRests(System.Type physic)
    {
        var (root, tip) = Chain(out var curl);
        var hair = root.gameObject.AddComponent(physic);
        Get<System.Collections.Generic.List<Curl>>(hair, "curles").Add(curl);
        Set(hair, "elasticity2", 50f);
        Set(hair, "antidrag", 10f);
        Run(2);
        float rest = Vector3.Angle(tip.up, Vector3.up);
        for (int i = 0; i < 25; i++) { root.position += new Vector3(0.05f, 0, 0); Engine.Frame(0.02f); }
        float moving = Vector3.Angle(tip.up, Vector3.up);
        Assert.True(moving > rest + 2, $"{rest} -> {moving}");
        Run(6);
        Assert.True(Vector3.Angle(tip.up, Vector3.up) < moving / 2);
        Assert.Equal(3, curl.chain.Count);
    }

    [Fact]
    public void RagdollSetsUpSwitchesAndRemovesItsBones()
    {
        var body = new GameObject("Body");
        var mainRB = body.AddComponent<Rigidbody>();
        var mainCollider = body.AddComponent<BoxCollider>();
        var ragdoll = body.AddComponent<RagdollController>();
        ragdoll.animator = body.AddComponent<Animator>();
        ragdoll.ragdollLayer = 9;
        foreach (var name in new[] { "Spine", "Head" })
        {
            var bone = new GameObject(name);
            bone.transform.SetParent(body.transform);
            bone.transform.position = new Vector3(0, name.Length, 0);
            bone.AddComponent<Rigidbody>();
            bone.AddComponent<BoxCollider>();
            bone.AddComponent<Joint>();
        }
        ragdoll.AutoSetup();
        Assert.Equal((mainRB, (Collider)mainCollider, 2, 2), (ragdoll.mainRB, ragdoll.mainCollider, ragdoll.bonesRB.Length, ragdoll.bonesColliders.Length));
        Assert.All(ragdoll.bonesRB, rb => Assert.Equal((9, 0.02f), (rb.gameObject.layer, rb.linearDamping)));

        ragdoll.headRB = ragdoll.bonesRB[1];
        ragdoll.ActivateRagdoll(true);
        Assert.False(ragdoll.animator.enabled || mainCollider.enabled);
        Assert.True(mainRB.isKinematic);
        Assert.All(ragdoll.bonesRB, rb => Assert.False(rb.isKinematic));
        Assert.All(ragdoll.bonesColliders, c => Assert.True(c.enabled));
        Engine.Frame(0.02f);
        Assert.True(ragdoll.headRB.linearVelocity.y < -0.3f);

        ragdoll.DeactivateRagdoll();
        Assert.True(ragdoll.animator.enabled && mainCollider.enabled);
        Assert.All(ragdoll.bonesRB, rb => Assert.True(rb.isKinematic));
        Assert.All(ragdoll.bonesColliders, c => Assert.False(c.enabled));

        var spine = ragdoll.bonesRB[0].gameObject;
        ragdoll.RemoveRagdoll();
        Assert.Null(ragdoll.bonesRB);
        Assert.False(spine.TryGetComponent<Joint>(out _) || spine.TryGetComponent<Collider>(out _) || spine.TryGetComponent<Rigidbody>(out _));
        Assert.NotNull(body.GetComponent<Rigidbody>());

        var hand = new GameObject("Hand").AddComponent<Rigidbody>();
        hand.transform.SetParent(body.transform);
        ragdoll.AutoSetup();
        ragdoll.ActivateRagdoll();
        Assert.False(hand.isKinematic);
        ragdoll.DeactivateRagdoll();
        Assert.True(hand.isKinematic);
    }

    [Fact]
    public void AnimationCurvesToolSavesACurveAndFindsItById()
    {
        var tool = Make<AnimationCurvesTool>();
        var log = new System.IO.StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        tool.SaveCurrentData();
        System.Console.SetOut(console);
        Assert.Contains("No animation clip selected.", log.ToString());
        Assert.Empty(tool.saved);

        var curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 2));
        Set(tool, "clip", new AnimationClip { length = 1.5f });
        Set(tool, "curve", curve);
        tool.SaveCurrentData();
        tool.saved[0].id = "climb_y";
        Assert.Equal(curve.keys, tool.GetDataByID("climb_y").curve.keys);
        Assert.Equal(1.5f, tool.GetDataByID("climb_y").clip.length);
        Assert.Null(tool.GetDataByID("climb_x"));
    }

    [Fact]
    public void AnimationEventsListenerInvokesTheEventsOfItsKey()
    {
        var listener = Make<AnimationEventsListener>();
        int steps = 0;
        var step = new String_Event { key = "step", actions = new UnityEngine.Events.UnityEvent() };
        step.actions.AddListener(() => steps++);
        listener.events.Add(step);
        listener.events.Add(new String_Event { key = "empty" });
        listener.gameObject.SendMessage("OnAnimationEvent", "step");
        listener.gameObject.SendMessage("OnAnimationEvent", "jump");
        listener.gameObject.SendMessage("OnAnimationEvent", "empty");
        Assert.Equal(1, steps);
    }

    [Fact]
    public void FaceBlinksAtRandomIntervalsWithinItsRange()
    {
        var face = Make<FaceController>();
        face.animator = face.gameObject.AddComponent<Animator>();
        face.blinkMinMax = new Vector2(0.5f, 1);
        var blinks = new System.Collections.Generic.List<float>();
        for (int i = 0; i < 500; i++)
        {
            Engine.Frame(0.02f);
            if (face.animator.GetBool("blink")) { blinks.Add(Time.time); face.animator.ResetTrigger("blink"); }
        }
        Assert.InRange(blinks.Count, 10, 20);
        for (int i = 1; i < blinks.Count; i++) Assert.InRange(blinks[i] - blinks[i - 1], 0.5f, 1.05f);
    }

    [Fact]
    public void Vector3ExtensionRotatesAboutEachAxisInDegreesAndRadians()
    {
        Assert.Equal(new Vector3(0, 0, 1), new Vector3(1, 0, 0).RotateFromY_Deg(90));
        Assert.Equal(new Vector3(0, 0, 1), new Vector3(1, 0, 0).RotateFromY_Rad(Mathf.PI / 2));
        Assert.Equal(new Vector3(0, 0, -1), new Vector3(0, 1, 0).RotateFromX_Deg(90));
        Assert.Equal(new Vector3(0, 0, -1), new Vector3(0, 1, 0).RotateFromX_Rad(Mathf.PI / 2));
        Assert.Equal(new Vector3(0, 1, 0), new Vector3(1, 0, 0).RotateFromZ_Deg(90));
        Assert.Equal(new Vector3(0, 1, 0), new Vector3(1, 0, 0).RotateFromZ_Rad(Mathf.PI / 2));
        Assert.Equal(new Vector3(1, 5, 3), new Vector3(1, 2, 3).ToY(5));
    }
}
