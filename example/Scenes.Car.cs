using System.Linq;
using UnityEngine;

/// <summary>The mud truck ("CarScene", J11), loaded after a mud sale: MudCarManager builds the
/// scene from its truck prefab, waits for the mud to fall into the truck, sends the truck off and
/// goes back to the hub.</summary>
public static partial class Scenes
{
    public const string Car = @"
CarManager: MudCarManager
";

    /// <summary>The truck prefab (an asset outside the scene): its camera with the fade mask, the
    /// truck, the mud dropped one piece after another from above it, where the truck drives off to.</summary>
    public static readonly string Truck = @"
truck/camera
truck/camera/mask: SpriteRenderer
truck/car: Animator
truck/GeneratePos
truck/GenerateAir/down
truck/carEndPos
" + Lines(Enumerable.Range(0, 3), i => $@"
truck/MudParent/mud{i}: CarMud, Rigidbody");

    /// <summary>Builds the truck scene; Load() puts it in the scene.</summary>
    public static SceneBuilder BuildCar()
    {
        SceneBuilder truck = SceneBuilder.Build(Truck);
        for (int i = 0; i < 3; i++) truck[$"truck/MudParent/mud{i}"].transform.localPosition = new Vector3(i, 8 + 2 * i, 0);
        truck["truck/carEndPos"].transform.position = new Vector3(50, 0, 0);
        SceneBuilder b = World.Build(Car);
        b.Get<MudCarManager>("CarManager").scenePrefab = truck["truck"];
        return b;
    }
}
