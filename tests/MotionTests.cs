/*
 * Builds bare GameObjects, wires each component's private fields by name through Make and Set,
 * steps the engine and checks transforms or Rigidbody state. Body gives a Rigidbody with gravity
 * off by default, so only the component under test moves it. Near compares vectors within a
 * millimetre, for results that pass through rotations.
 */
using System;
using AlteDex;
using DesertWars;
using EVP;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MotionTests : SceneTest
{
    static Rigidbody Body(string name, bool gravity = false)
    {
        var body = new GameObject(name).AddComponent<Rigidbody>();
        body.useGravity = gravity;
        return body;
    }

    /// <summary>
    /// Uses a distance below 1e-3 rather than exact equality, since the values come out of
    /// quaternion math.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");

    [Fact]
    public void BodyRollSetsTheCentreOfMassAndCopiesTheSourcePose()
    {
        var body = Body("Car");
        var marker = new GameObject("Centre").transform;
        marker.SetParent(body.transform);
        marker.localPosition = new Vector3(0, -0.5f, 0.2f);
        var source = new GameObject("Source").transform;
        var target = new GameObject("Target").transform;
        // Make takes the object's name, then pairs of field name and value.
        Make<BodyRollVisualHack>("Hack", "_rigidbody", body, "_centerOfMass", marker, "_target", target, "_source", source);
        source.position = new Vector3(1, 2, 3);
        source.rotation = Quaternion.Euler(0, 30, 0);
        // One step copies the marker's local position into the centre of mass and the source's
        // pose onto the target.
        Engine.Step(0.02f);
        Assert.Equal(new Vector3(0, -0.5f, 0.2f), body.centerOfMass);
        Assert.Equal(source.position, target.position);
        Assert.Equal(source.rotation, target.rotation);
    }

    [Fact]
    public void ObjectAlignerMovesActiveTargetsAndDropsDeadOnes()
    {
        var aligner = Make<ObjectAligner>("Aligner");
        aligner.transform.position = new Vector3(5, 0, 5);
        var live = new GameObject("Live").transform;
        var off = new GameObject("Off").transform;
        off.gameObject.SetActive(false);
        // After one step the live target sits on the aligner, while the inactive target and the
        // null entry are gone from the list.
        aligner.Targets.AddRange(new[] { live, off, null });
        Engine.Step(0.02f);
        Assert.Equal(new Vector3(5, 0, 5), live.position);
        Assert.Equal(new[] { live }, aligner.Targets);
    }

    [Fact]
    public void PickablePusherPushesBodiesOfTheAffectedLayersOutward()
    {
        // The mask has only bit 9 set, which is the layer given to the pickable's collider.
        var pusher = Make<PickablePusher>("Pusher", "_affectLayers", (LayerMask)(1 << 9), "_force", 1000);
        var body = Body("Pickable");
        body.transform.position = new Vector3(3, 4, 0);
        var collider = new GameObject("Shape").AddComponent<Collider>();
        collider.transform.SetParent(body.transform);
        collider.gameObject.layer = 9;
        Engine.Step(0.02f);
        pusher.SendMessage("OnTriggerStay", collider);
        Engine.Step(0.02f);
        // The body sits at (3,4,0) from the pusher, so the push has a positive x and no z.
        Assert.True(body.velocity.x > 0f);
        Assert.Equal(0f, body.velocity.z);

        var other = Body("Other");
        // This collider stays on the default layer, outside the mask, so its body is not pushed.
        var otherCollider = other.gameObject.AddComponent<Collider>();
        pusher.SendMessage("OnTriggerStay", otherCollider);
        Engine.Step(0.02f);
        Assert.Equal(Vector3.zero, other.velocity);
    }

    [Theory]
    [InlineData("Main", true)]
    [InlineData("Desert", false)]
    public void SceneDependentScriptsFollowTheScene(string scene, bool inMenu)
    {
        Behaviour component = null;
        GameObject shown = null;
        Engine.RegisterScene(scene, () =>
        {
            component = Make<Trigger>("Target");
            Make<SceneDependentComponent>("Switch", "_activeInMenu", true, "_activeInBattle", false, "_components", new[] { component });
            shown = Make<SceneDependentObject>("Menu only", "ActiveInMenu", true).gameObject;
        });
        SceneManager.LoadScene(scene);
        // Two steps let the scene finish loading and its components start; Main counts as the menu
        // and Desert as a battle.
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        Assert.Equal(inMenu, component.enabled);
        Assert.Equal(inMenu, shown.activeSelf);
    }

    [Fact]
    public void ShadowProjectorPointsDownAlongTheParentHeading()
    {
        var parent = new GameObject("Car").transform;
        parent.rotation = Quaternion.Euler(0, 90, 0);
        var projector = Make<ShadowProjectorOrientation>("Shadow").transform;
        projector.SetParent(parent);
        Engine.Step(0.02f);
        // With the parent yawed 90°, the projector faces down and its up points along the parent's
        // forward, +x.
        Near(Vector3.down, projector.forward);
        Near(Vector3.right, projector.up);
    }

    [Fact]
    public void TriggerRelaysEnterStayAndExit()
    {
        var trigger = Make<Trigger>("Trigger");
        var other = new GameObject("Other").AddComponent<Collider>();
        var seen = "";
        trigger.OnEnter += c => seen += "enter " + c.name + ";";
        trigger.OnStay += c => seen += "stay;";
        trigger.OnExit += c => seen += "exit;";
        foreach (var message in new[] { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" }) trigger.SendMessage(message, other);
        Assert.Equal("enter Other;stay;exit;", seen);
    }

    [Fact]
    public void TutorialCarOrientationTurnsTheCarToTheTargetAngleThenLetsGo()
    {
        var body = Body("Car");
        body.transform.rotation = Quaternion.Euler(0, 90, 0);
        var orientation = body.gameObject.AddComponent<TutorialCarOrientation>();
        orientation.TargetAngle = 0f;
        Engine.Step(0.02f);
        Assert.True(body.angularVelocity.y < 0f);
        // The loop ends once Unity has destroyed the component, since a destroyed component
        // converts to false.
        for (int i = 0; i < 100 && orientation; i++) Engine.Step(0.02f);
        Assert.True(orientation == null);
        // Starting from 90° with a target of 0, the yaw velocity is negative and the car ends
        // within 30° of the target.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(0f, body.transform.eulerAngles.y)) < 30f);
    }

    [Fact]
    public void NitroImpulseKicksOncePerPressBelowMaxVelocity()
    {
        var body = Body("Car");
        Set(body.gameObject.AddComponent<VehicleNitro>(), "key", KeyCode.N);
        var nitro = body.GetComponent<VehicleNitro>();
        Set(nitro, "value", 5f);
        Set(nitro, "maxVelocity", 8f);
        // Each press is a release, a step and then a held key for two steps, so the kick fires
        // once per press.
        void Press()
        {
            Input.SetKey(KeyCode.N, false);
            Engine.Step(0.02f);
            Input.SetKey(KeyCode.N, true);
            Engine.Step(0.02f);
            Engine.Step(0.02f);
        }
        Press();
        // Two kicks of 5 reach 10; the third press starts at 10, already above maxVelocity 8, and
        // adds nothing.
        Assert.Equal(5f, body.velocity.z, 3);
        Press();
        Assert.Equal(10f, body.velocity.z, 3);
        Press();
        Assert.Equal(10f, body.velocity.z, 3);
    }

    [Fact]
    public void NitroPulseAcceleratesEachStepWhileHeld()
    {
        var body = Body("Car");
        var nitro = body.gameObject.AddComponent<VehicleNitro>();
        Set(nitro, "mode", VehicleNitro.Mode.Pulse);
        Set(nitro, "key", KeyCode.N);
        Set(nitro, "value", 10f);
        Set(nitro, "maxVelocity", 100f);
        Input.SetKey(KeyCode.N, true);
        for (int i = 0; i < 5; i++) Engine.Step(0.02f);
        // In pulse mode five steps add 1 in total, that is 10 × 0.02 per step.
        Assert.Equal(1f, body.velocity.z, 3);
    }

    [Fact]
    public void AnimatedSpawnCallsBackAtTheClipEvent()
    {
        var clip = new AnimationClip { name = "spawn" };
        Set(clip, "m_Length", 1f);
        clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnAnimEventSpawn" });
        var go = new GameObject("Spawn");
        // The object stays inactive until its fields are set, since Awake runs only when the
        // object becomes active.
        go.SetActive(false);
        var animation = go.AddComponent<Animation>();
        animation.clip = clip;
        animation.playAutomatically = false;
        var spawn = go.AddComponent<AnimatedPickableSpawn>();
        Set(spawn, "_animation", animation);
        go.SetActive(true);
        int calls = 0;
        spawn.SpawnObject(() => calls++);
        // The event sits at 0.5 s of a one-second clip, so nothing is called after 0.3 s and one
        // call arrives by 0.6 s.
        Engine.Step(0.3f);
        Assert.Equal(0, calls);
        Engine.Step(0.3f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void PacerSpeedFollowsTheBotDistanceAlongTheSpline()
    {
        var start = new GameObject("A").transform;
        var end = new GameObject("B").transform;
        end.position = new Vector3(0, 0, 100);
        var spline = Make<Spline>("Spline", "_points", new[] { start, end });
        var bot = new GameObject("Bot").transform;
        var pacer = new GameObject("Pacer").transform;
        var target = Make<BotTestTarget>("Test", "Bot", bot, "Target", pacer, "Spline", spline,
            "targetDistance", 10f, "minSpeed", 1f, "maxSpeed", 20f, "acc", 10f);
        Engine.Step(1f);
        // With the bot at the origin, the pacer starts at targetDistance 10 along the spline.
        Near(new Vector3(0, 0, 10), pacer.position);
        bot.position = new Vector3(0, 0, 50);
        Engine.Step(1f);
        // Moving the bot to 50 gives currDist 40, and the pacer advances only 1 m in that second.
        Assert.Equal(40f, target.currDist, 3);
        Near(new Vector3(0, 0, 11), pacer.position);
    }

    [Fact]
    public void TrailExampleCirclesItsStart()
    {
        var trail = Make<F3DTrailExample>("Trail", "TimeMult", 1f, "Mult", 2f);
        trail.transform.position = new Vector3(1, 0, 1);
        Engine.Step(Mathf.PI / 2);
        // Over π/2 seconds the trail moves from (1,0,1) to (3,0,1).
        Near(new Vector3(3, 0, 1), trail.transform.position);
    }

    [Fact]
    public void RiftRotatesAndMorphsItsDepth()
    {
        var rift = Make<F3DRift>("Rift", "RotationSpeed", 90f, "MorphSpeed", Mathf.PI / 2, "MorphFactor", 0.5f);
        rift.transform.localScale = new Vector3(2, 2, 2);
        Engine.Step(1f);
        // After one second at 90° per second the rift is turned 90° about z, and its depth has
        // grown by the MorphFactor of 0.5.
        Assert.Equal(new Vector3(2, 2, 2.5f), rift.transform.localScale);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, 90), rift.transform.rotation) < 1f);
    }

    [Fact]
    public void RandomizeScalesFromTheOriginalAndSpinsOnEachEnable()
    {
        var randomize = Make<F3DRandomize>("Explosion", "RandomScale", true, "MinScale", 2f, "MaxScale", 3f,
            "RandomRotation", true, "MinRotation", 10f, "MaxRotaion", 20f);
        var first = randomize.transform.localScale.x;
        var firstAngle = randomize.transform.eulerAngles.z;
        randomize.gameObject.SetActive(false);
        randomize.gameObject.SetActive(true);
        Assert.InRange(first, 2f, 3f);
        Assert.InRange(randomize.transform.localScale.x, 2f, 3f);
        Assert.InRange(firstAngle, 10f, 20f);
        // Scale is drawn again between 2 and 3, from the original scale, while the second spin
        // adds to the first, so the angle lands between 20 and 40.
        Assert.InRange(randomize.transform.eulerAngles.z, 20f, 40f);
    }

    [Fact]
    public void PredictGivesTheInterceptPoint()
    {
        Engine.Step(1f);
        // With speed √2 the result is (10,0,10); with speed 0.5 it is the second argument
        // unchanged.
        Near(new Vector3(10, 0, 10), F3DPredictTrajectory.Predict(Vector3.zero, new Vector3(10, 0, 0), new Vector3(10, 0, -1), Mathf.Sqrt(2f)));
        Assert.Equal(new Vector3(10, 0, 0), F3DPredictTrajectory.Predict(Vector3.zero, new Vector3(10, 0, 0), new Vector3(10, 0, -1), 0.5f));
    }

    class SpawnListener : MonoBehaviour
    {
        public int spawned;
        /// <summary>
        /// Counts the OnSpawned messages that reach this child.
        /// </summary>
        void OnSpawned() => spawned++;
    }

    [Fact]
    public void DummyEventBroadcastsOnSpawnedOnStart()
    {
        var root = Make<F3DDummyEvent>("Effect");
        var child = new GameObject("Part").AddComponent<SpawnListener>();
        child.transform.SetParent(root.transform);
        Engine.Step(0.02f);
        Assert.Equal(1, child.spawned);
    }

    [Fact]
    public void RigidbodyImpulseKicksTheBodyOnKeyPress()
    {
        var go = new GameObject("Car");
        go.SetActive(false);
        // Fields are set while the object is inactive; the Rigidbody checked below is one this
        // code never adds itself.
        var impulse = go.AddComponent<RigidbodyImpulse>();
        Set(impulse, "key", KeyCode.E);
        Set(impulse, "direction", new Vector3(0, 2, 0));
        Set(impulse, "velocity", 6f);
        go.SetActive(true);
        go.GetComponent<Rigidbody>().useGravity = false;
        Input.SetKey(KeyCode.E, true);
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        // A direction of (0,2,0) taken to unit length, times velocity 6, gives (0,6,0).
        Assert.Equal(new Vector3(0, 6, 0), go.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void ReferenceHelperKeepsAUniqueGuidPerObject()
    {
        var helper = Make<UnityReferenceHelper>("Node");
        var guid = helper.GetGUID();
        Assert.False(string.IsNullOrEmpty(guid));
        // The copy reports a GUID of its own, and the original keeps the GUID it already had.
        var copy = UnityEngine.Object.Instantiate(helper);
        Assert.NotEqual(guid, copy.GetGUID());
        Assert.Equal(guid, helper.GetGUID());
    }
}
