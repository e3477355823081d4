using UnityEngine;

/// <summary>
/// The acupuncture scene (J27's own scene) that New_AcuMgr starts by itself in Awake, and the
/// prefabs it loads from Resources/PinMode: the body with its points, the pin and the progress bar.
/// The game loads this scene by no name; the example calls it "Acupuncture".
/// </summary>
public static partial class Scenes
{
    /// <summary>The camera looks straight down on the body (screen right is +x, screen up is +z, as
    /// New_AcuCtr compares a swipe with the way from the pin to its point).</summary>
    public const string Acupuncture = @"
Main Camera#MainCamera: Camera
AcuMgr: New_AcuMgr
";

    /// <summary>The level-1 body: the points under its first child, each with its spinning decal
    /// and its ring (lit while it is the one to hit); the back, a trigger tagged PinCollider that a
    /// falling pin lands in, under the animator that winces.</summary>
    public const string PinSceneBody = @"
PinScene_Body: Animator
PinScene_Body/points
PinScene_Body/points/p0: New_AcuCircle, P3dPaintDecal
-PinScene_Body/points/p0/ring
PinScene_Body/points/p1: New_AcuCircle, P3dPaintDecal
-PinScene_Body/points/p1/ring
PinScene_Body/points/p2: New_AcuCircle, P3dPaintDecal
-PinScene_Body/points/p2/ring
PinScene_Body/back#PinCollider: BoxCollider
";

    /// <summary>Where the points lie on the back (its top at y -0.7). New_AcuCtr stands the pin to
    /// throw at (-0.02, -0.682, 1.3685): a swipe within 10 degrees of the way to the point sends the
    /// pin to it; any other swipe drops it, and it falls just ahead of where it stood, so the
    /// second point lies there.</summary>
    public static readonly Vector3[] AcuPoints = { new Vector3(0.10f, -0.7f, 1.3685f), new Vector3(-0.02f, -0.7f, 1.38f), new Vector3(0.16f, -0.7f, 1.3685f) };

    /// <summary>Registers the PinMode prefabs and builds the scene; Load() puts it in the scene.</summary>
    public static SceneBuilder BuildAcupuncture()
    {
        SceneBuilder body = SceneBuilder.Build(PinSceneBody);
        for (int i = 0; i < AcuPoints.Length; i++) body[$"PinScene_Body/points/p{i}"].transform.position = AcuPoints[i];
        body["PinScene_Body/back"].transform.position = new Vector3(0.05f, -0.75f, 1.4f);
        var back = body.Get<BoxCollider>("PinScene_Body/back");
        back.size = new Vector3(0.4f, 0.1f, 0.3f);
        back.isTrigger = true;
        Host.Resources["PinMode/PinScene_Body"] = body["PinScene_Body"];
        Host.Resources["PinMode/PinUI"] = SceneBuilder.Build("PinUI: Canvas\nPinUI/bar/fill: Image\nPinUI/hint")["PinUI"];

        // The pin: 3 cm long from its tip (its first child, the centre of mass) up; it rests
        // kinematic with its collider off until it is dropped.
        SceneBuilder pin = SceneBuilder.Build("Pin: New_Pin, Rigidbody, BoxCollider\nPin/tip");
        pin.Get<Rigidbody>("Pin").isKinematic = true;
        pin.Get<Rigidbody>("Pin").useGravity = false;
        var collider = pin.Get<BoxCollider>("Pin");
        collider.center = new Vector3(0, 0.015f, 0);
        collider.size = new Vector3(0.002f, 0.03f, 0.002f);
        collider.enabled = false;
        Host.Resources["PinMode/Pin"] = pin["Pin"];

        SceneBuilder b = World.Build(Acupuncture);
        b["Main Camera"].transform.position = new Vector3(0.05f, -0.2f, 1.4f);
        b["Main Camera"].transform.rotation = Quaternion.Euler(90, 0, 0);
        return b;
    }
}
