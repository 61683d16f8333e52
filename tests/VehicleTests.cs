/*
 * Builds cars, lights, triggers and tire effects from bare GameObjects, then steps the engine to
 * check the scripts that run each frame or each fixed step. Car creates the body inactive, so the
 * controller and every wheel are wired before any of them wakes up. Its gravity is off, so the
 * body moves only by the velocity a test gives it. The nested Contact component sends
 * OnTriggerStay on each fixed step, which lets tests start and end trigger contact by enabling it
 * or changing its collider. Only the puppet wheel test loads the boot scene, because it needs the
 * quality manager from the container.
 */
using System.Linq;
using DesertWars;
using EVP;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;
using Xunit;

// The car's parts on the vehicle-physics stand-in: lights, hubs, propeller, tracks, puppet wheels, pause, gravity, the
// contact triggers, and the tire marks and smoke that the vehicle's tire effects hand their contacts to.
public class VehicleTests : SceneTest
{
    // A car as its prefab holds it: the body, its vehicle controller, and for each wheel a wheel collider and the wheel's
    // model. The first two wheels drive.
    static VehicleController Car(params Vector3[] wheelPositions)
    {
        var car = new GameObject("Car", typeof(Rigidbody));
        // Inactive while the wheels are wired, so the controller's start-up code sees the full
        // wheel array when the object is activated at the end.
        car.SetActive(false);
        car.GetComponent<Rigidbody>().useGravity = false;
        var vehicle = car.AddComponent<VehicleController>();
        vehicle.wheels = wheelPositions.Select((position, i) =>
        {
            var collider = BootScene.Child("WheelCollider" + i, car.transform).AddComponent<WheelCollider>();
            var model = BootScene.Child("wheel" + i, car.transform).transform;
            // Collider and model share one local position, so each wheel's model sits on its
            // collider until a test moves one of them.
            collider.transform.localPosition = model.localPosition = position;
            // Indices 0 and 1 are the front pair in FourWheels' order, so the front wheels drive.
            return new Wheel { wheelCollider = collider, wheelTransform = model, drive = i < 2 };
        }).ToArray();
        car.SetActive(true);
        return vehicle;
    }

    /// <summary>
    /// Front pair at z = 1, rear pair at z = -1, and in each pair the right wheel comes before the
    /// left.
    /// </summary>
    static readonly Vector3[] FourWheels = { new Vector3(1, 0, 1), new Vector3(-1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1) };

    /// <summary>
    /// A tolerance of 0.001 absorbs float rounding in values the scripts compute.
    /// </summary>
    static void Near(float expected, float actual) => Assert.True(Mathf.Abs(expected - actual) < 1e-3f, $"{expected} != {actual}");

    [Fact]
    public void CarFlaresLightBrakeAndReverseLightsFromTheInputs()
    {
        var vehicle = Car(FourWheels);
        var brake = new[] { new GameObject("BrakeL"), new GameObject("BrakeR") };
        var reverse = new[] { new GameObject("Reverse") };
        Make<CarFlaresScript>("Flares", "_brakeLights", brake, "_rearDriveLights", reverse, "_vehicleController", vehicle);
        vehicle.brakeInput = 0.5f;
        vehicle.throttleInput = -0.2f;
        Engine.Step(0.02f);
        // Some brake input plus negative throttle lights both the brake lights and the reverse
        // light within one step.
        Assert.True(brake.Concat(reverse).All(l => l.activeSelf));
        vehicle.brakeInput = 0f;
        vehicle.throttleInput = 0f;
        Engine.Step(0.02f);
        Assert.True(brake.Concat(reverse).All(l => !l.activeSelf));
    }

    [Fact]
    public void HubFollowsTheNearestWheel()
    {
        var vehicle = Car(FourWheels);
        var hub = BootScene.Child("fl_hub", vehicle.transform);
        // Placed 0.14 from the first wheel at (1, 0, 1) and at least 1.8 from the others, so the
        // hub is expected to follow wheel 0.
        hub.transform.position = new Vector3(0.9f, 0, 1.1f);
        hub.AddComponent<HubScript>();
        Engine.Step(0.02f);
        vehicle.wheels[0].wheelCollider.transform.position = new Vector3(2, 0, 1);
        Engine.Step(0.02f);
        // After the collider moves, a single step brings the hub exactly onto its new position.
        Assert.Equal(new Vector3(2, 0, 1), hub.transform.position);
    }

    [Fact]
    public void PropellerSpinsWithTheDrivenWheelsAndCrossFadesToTheBlurModel()
    {
        var vehicle = Car(FourWheels);
        var propeller = BootScene.Child("propeller", vehicle.transform);
        foreach (var model in new[] { "propeller_normal", "propeller_blur" })
            BootScene.Child(model, propeller.transform).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive")) { name = model };
        propeller.AddComponent<PropellerScript>();
        // Speed π forward; after one step of 0.1 seconds the propeller is expected at 60 degrees,
        // with the normal and blur models each half faded.
        vehicle.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, Mathf.PI);
        Engine.Step(0.1f);
        Near(60f, propeller.transform.localEulerAngles.x);
        Near(0.5f, propeller.transform.Find("propeller_normal").GetComponent<Renderer>().material.GetColor("_TintColor").a);
        Near(0.5f, propeller.transform.Find("propeller_blur").GetComponent<Renderer>().material.GetColor("_TintColor").a);
    }

    [Fact]
    public void TracksTextureScrollsWithTheDrivenWheelsSpeed()
    {
        var vehicle = Car(FourWheels);
        // Only the second wheel's radius changes; at speed 5 and a step of 0.1, the texture offset
        // is expected to move 0.015 along x and not at all along y.
        vehicle.wheels[1].wheelCollider.radius = 0.25f;
        var body = BootScene.Child("body", vehicle.transform).AddComponent<MeshRenderer>();
        body.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        var tracks = body.gameObject.AddComponent<TracksScript>();
        tracks.Renderer = body;
        tracks.MaterialIndex = 0;
        vehicle.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 5);
        Engine.Step(0.1f);
        var offset = body.materials[0].GetTextureOffset("_MainTex");
        Near(0.015f, offset.x);
        Near(0f, offset.y);
    }

    [Fact]
    public void PuppetWheelsAreOnByQualityAndTheirModelsFollowTheColliders()
    {
        BootScene.Load();
        var quality = ContainerHolder.Container.Resolve<QualitySettingsManager>();
        var vehicle = Car(FourWheels);
        // The vehicle controller is off, so any movement of the wheel models in the later step
        // comes from the puppet controller.
        vehicle.enabled = false;
        var puppet = vehicle.gameObject.AddComponent<PuppetWheelsController>();
        Set(puppet, "_vehicleController", vehicle);
        quality.SetQualityByUserChoice(QualityLevel.Low);
        // At Low quality, Init turns the puppet controller and every wheel collider off; at High,
        // the same call turns them back on.
        puppet.Init();
        Assert.False(puppet.enabled);
        Assert.True(vehicle.wheels.All(w => !w.wheelCollider.enabled));

        quality.SetQualityByUserChoice(QualityLevel.High);
        puppet.Init();
        Assert.True(puppet.enabled && vehicle.wheels.All(w => w.wheelCollider.enabled));
        var collider = vehicle.wheels[0].wheelCollider.transform;
        collider.position = new Vector3(1, 0.3f, 2);
        collider.rotation = Quaternion.Euler(0, 90, 0);
        Engine.Step(0.02f);
        Assert.Equal(new Vector3(1, 0.3f, 2), vehicle.wheels[0].wheelTransform.position);
        // The model takes the collider's world position and rotation exactly.
        Assert.Equal(collider.rotation, vehicle.wheels[0].wheelTransform.rotation);
    }

    [Fact]
    public void GroundMaterialIsFoundForItsPhysicMaterial()
    {
        PhysicMaterial asphalt = new PhysicMaterial(), sand = new PhysicMaterial();
        var grounds = new[] { new GroundMaterial { physicMaterial = asphalt }, new GroundMaterial { physicMaterial = sand } };
        var manager = Make<GroundMaterialManager>("Ground", "groundMaterials", grounds);
        Assert.Same(grounds[1], manager.GetGroundMaterial(sand));
        // A physic material that is not in the list gives null, not a default entry.
        Assert.Null(manager.GetGroundMaterial(new PhysicMaterial()));
    }

    [Fact]
    public void PauseKeyFreezesTheCarAndGivesItsMotionBack()
    {
        var vehicle = Car(FourWheels);
        var body = vehicle.GetComponent<Rigidbody>();
        vehicle.gameObject.AddComponent<RigidbodyPause>();
        body.velocity = new Vector3(5, 0, 0);
        body.angularVelocity = new Vector3(0, 1, 0);
        // Angular drag is zeroed so the angular velocity that comes back can be compared exactly.
        body.angularDrag = 0f;
        // The key is down for one step and up for the next, so each call counts as one press.
        void Press()
        {
            Input.SetKey(KeyCode.P, true);
            Engine.Step(0.02f);
            Input.SetKey(KeyCode.P, false);
            Engine.Step(0.02f);
        }

        Press();
        Assert.True(body.isKinematic);
        Assert.False(vehicle.enabled);
        Assert.True(vehicle.wheels.All(w => !w.wheelCollider.enabled));
        Press();
        Assert.False(body.isKinematic);
        Assert.True(vehicle.enabled && vehicle.wheels.All(w => w.wheelCollider.enabled));
        // The second press gives back the velocity and angular velocity the body had before the
        // pause.
        Assert.Equal(new Vector3(5, 0, 0), body.velocity);
        Assert.Equal(new Vector3(0, 1, 0), body.angularVelocity);
    }

    [Fact]
    public void CarGravityIsAppliedByTheOwnerAndAgainWhenTheMasterSwitches()
    {
        var view = new GameObject("Car", typeof(Rigidbody), typeof(PhotonView)).GetComponent<PhotonView>();
        view.viewID = 2001;
        // Owner 2 is not the local player, so turning useGravity on does not reach the body.
        view.ownerId = 2;
        var body = view.GetComponent<Rigidbody>();
        var gravity = Make<CarGravityController>("Gravity", "_rigidbody", body, "_photonView", view);
        Assert.True(gravity.useGravity);
        gravity.useGravity = true;
        Assert.False(body.useGravity);

        view.ownerId = PhotonNetwork.player.ID;
        // Once the local player owns the view and the master switches, the setting is applied to
        // the body.
        gravity.OnMasterClientSwitched(PhotonNetwork.player);
        Assert.True(body.useGravity);
    }

    // The physics engine's part: after the scripts' fixed step it reports each collider staying in the trigger.
    class Contact : MonoBehaviour
    {
        public GameObject trigger;
        public Collider other;
        /// <summary>
        /// Sent every fixed step while this component is enabled; disabling it is how tests end a
        /// contact.
        /// </summary>
        void FixedUpdate() => trigger.SendMessage("OnTriggerStay", other);
    }

    static Collider OtherCar()
    {
        var other = new GameObject("OtherCar", typeof(BoxCollider));
        // The "Car" layer is what makes this collider count as another car.
        other.layer = LayerMask.NameToLayer("Car");
        return other.GetComponent<BoxCollider>();
    }

    [Fact]
    public void CollisionCheckerSizesItsFaceTriggersAndReportsCarContact()
    {
        var hitBox = new GameObject("HitBox", typeof(BoxCollider));
        hitBox.SetActive(false);
        hitBox.GetComponent<BoxCollider>().size = new Vector3(2, 1, 4);
        var checker = hitBox.AddComponent<CollisionChecker>();
        var faces = new[] { "Front", "Back", "Left", "Right", "Bottom", "Top" }.ToDictionary(f => f, f =>
        {
            var face = BootScene.Child(f, hitBox.transform);
            face.AddComponent<BoxCollider>().isTrigger = true;
            var trigger = face.AddComponent<TriggerChecker>();
            Set(checker, f, trigger);
            return trigger;
        });
        hitBox.SetActive(true);
        // On activation each face trigger takes the hit box's collider as its parent.
        Assert.True(faces.Values.All(f => f.parent == hitBox.GetComponent<BoxCollider>()));

        checker.RecalculateTriggerSizes();
        var front = faces["Front"].GetComponent<BoxCollider>();
        // From the 2 × 1 × 4 box, each face is 0.9 of the box across and 0.1 thick, centred on its
        // side: front at z = 2 is 1.8 × 0.9 × 0.1, left at x = -1 is 0.1 × 0.9 × 3.6.
        Assert.Equal((new Vector3(0, 0, 2), new Vector3(1.8f, 0.9f, 0.1f)), (front.center, front.size));
        var left = faces["Left"].GetComponent<BoxCollider>();
        Assert.Equal((new Vector3(-1, 0, 0), new Vector3(0.1f, 0.9f, 3.6f)), (left.center, left.size));
        var top = faces["Top"].GetComponent<BoxCollider>();
        Assert.Equal((new Vector3(0, 0.5f, 0), new Vector3(1.8f, 0.1f, 3.6f)), (top.center, top.size));

        Engine.Step(0.02f);
        Assert.False(checker.CollidingWithCar());
        var contact = new GameObject("Physics").AddComponent<Contact>();
        (contact.trigger, contact.other) = (faces["Left"].gameObject, OtherCar());
        Engine.Step(0.02f);
        Assert.True(checker.CollidingWithCar());
    }

    [Fact]
    public void TriggerCheckerFlagsContactAndTimesHowLongItLasts()
    {
        var checker = new GameObject("Front", typeof(TriggerChecker)).GetComponent<TriggerChecker>();
        var contact = new GameObject("Physics").AddComponent<Contact>();
        (contact.trigger, contact.other) = (checker.gameObject, OtherCar());
        for (int i = 0; i < 3; i++) Engine.Step(0.02f);
        Assert.True(checker.IsTriggered && checker.IsOtherCar);
        // Three steps of 0.02 seconds in contact add up to 0.06 seconds of trigger time.
        Near(0.06f, checker.TrigerrTime);

        contact.enabled = false;
        Engine.Step(0.02f);
        Assert.False(checker.IsTriggered || checker.IsOtherCar);
        // One step without contact clears both flags and sets the time back to zero.
        Assert.Equal(0f, checker.TrigerrTime);
    }

    // Contacts that count as ground but not as a car: the car's own body, and a car's trigger, which counts as nothing.
    [Fact]
    public void TriggerCheckerIgnoresTriggersAndItsOwnBody()
    {
        var checker = new GameObject("Front", typeof(TriggerChecker)).GetComponent<TriggerChecker>();
        checker.parent = OtherCar();
        var contact = new GameObject("Physics").AddComponent<Contact>();
        (contact.trigger, contact.other) = (checker.gameObject, checker.parent);
        Engine.Step(0.02f);
        Assert.True(checker.IsTriggered);
        // Touching its own parent collider sets IsTriggered but not IsOtherCar.
        Assert.False(checker.IsOtherCar);

        contact.other = OtherCar();
        contact.other.isTrigger = true;
        Engine.Step(0.02f);
        // A trigger collider counts as nothing, even on the car layer.
        Assert.False(checker.IsTriggered);
    }

    static TireMarksRenderer Marks(TireMarksRenderer.Mode mode)
    {
        var marks = new GameObject("TireMarks");
        marks.SetActive(false);
        // Configured while inactive, so the renderer builds its mesh from these values when it is
        // activated.
        var renderer = marks.AddComponent<TireMarksRenderer>();
        (renderer.maxMarks, renderer.mode, renderer.material) = (5, mode, new Material(Shader.Find("Standard")));
        marks.SetActive(true);
        return renderer;
    }

    [Fact]
    public void TireMarksAreAddedFadedUploadedAndCleared()
    {
        var marks = Marks(TireMarksRenderer.Mode.PressureOnly);
        var mesh = marks.GetComponent<MeshFilter>().sharedMesh;
        // With maxMarks set to 5, the mesh already holds 40 vertices and 60 triangle indices
        // before any mark is added.
        Assert.Equal((40, 60), (mesh.vertexCount, mesh.triangles.Length));
        Assert.Equal(0, marks.AddMark(new Vector3(0, 0, 0), Vector3.up, 0.8f, 1f, 0.3f, -1));
        // AddMark returns the new mark's index; the last argument is the previous mark's index,
        // with -1 to start a new strip.
        Assert.Equal(1, marks.AddMark(new Vector3(0, 0, 1), Vector3.up, 0.8f, 1f, 0.3f, 0));
        Engine.Step(0.02f);
        var vertices = mesh.vertices;
        // A width of 0.3 puts the edges 0.15 to each side of the mark, lifted 0.02 above the
        // surface.
        Assert.Equal(new Vector3(-0.15f, 0.02f, 1), vertices[2]);
        Assert.Equal(new Vector3(0.15f, 0.02f, 1), vertices[3]);
        // The alpha carries the first argument after the normal, 0.8, once the step has uploaded
        // the mesh.
        Near(0.8f, mesh.colors[2].a);

        // Ten more segments wrap the ten-segment ring: the oldest half fades, the oldest one from nothing.
        for (int i = 2; i < 12; i++) marks.AddMark(new Vector3(0, 0, i), Vector3.up, 0.8f, 1f, 0.3f, i - 1);
        Engine.Step(0.02f);
        Assert.Equal(0f, mesh.colors[4].a);
        Near(0.8f, mesh.colors[6 * 4].a);

        marks.Clear();
        Engine.Step(0.02f);
        // After Clear and one step every vertex is back at zero, and the next mark starts again at
        // index 0.
        Assert.True(mesh.vertices.All(v => v == Vector3.zero));
        Assert.Equal(0, marks.AddMark(Vector3.zero, Vector3.up, 0.8f, 1f, 0.3f, -1));
    }

    [Fact]
    public void TireMarkIsSkippedWithoutIntensityAndReusedWhenTooClose()
    {
        var marks = Marks(TireMarksRenderer.Mode.PressureAndSkid);
        // Zero intensity adds nothing and returns -1.
        Assert.Equal(-1, marks.AddMark(Vector3.zero, Vector3.up, 0.8f, 0f, 0.3f, -1));
        Assert.Equal(0, marks.AddMark(Vector3.zero, Vector3.up, 0.8f, 1f, 0.3f, -1));
        // A mark 0.05 from the previous one reuses index 0 instead of opening a new one.
        Assert.Equal(0, marks.AddMark(new Vector3(0, 0, 0.05f), Vector3.up, 0.8f, 1f, 0.3f, 0));
    }

    [Fact]
    public void TireParticlesAreEmittedAtTheRateUntilThereIsNoPressure()
    {
        var smoke = new GameObject("Smoke", typeof(ParticleSystem), typeof(TireParticleEmitter));
        var particles = smoke.GetComponent<ParticleSystem>();
        var emitter = smoke.GetComponent<TireParticleEmitter>();
        emitter.emissionRate = 20f;
        Engine.Step(1f);
        // At 20 per second, 0.12 seconds since the last emission gives 2 particles out of 2.4, and
        // the call returns the current time as the new last-emit time.
        Assert.Equal(Time.time, emitter.EmitParticle(Vector3.zero, Vector3.forward, Vector3.right, 1f, 0.5f, Time.time - 0.12f));
        Assert.Equal(2, particles.particleCount);
        // Zero pressure emits nothing and returns -1.
        Assert.Equal(-1f, emitter.EmitParticle(Vector3.zero, Vector3.forward, Vector3.right, 0f, 0.5f, Time.time - 0.12f));
        Assert.Equal(2, particles.particleCount);
    }
}
