/*
 * Covers a player walking a drawn trail, the fence trigger, collider templates copied onto named
 * bones, and the inventory combination tester. Mouse sets the pointer state and steps one frame,
 * so each input gets its own frame. DrawPath builds on it to draw a path to x 60 for the player to
 * follow. Private fields are read by name through Field.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneTests : EngineTest
{
    private static void Mouse(string action, float x, float y)
    {
        Input.SetMouse(action, x, y);
        Engine.Step();
    }

    private static SplineTrailRenderer DrawPath(Player player)
    {
        var path = Add<PlayerPath>();
        // The player is pointed at the path's trail, so it follows the trail the mouse draws.
        player.trailReference = path.trailReference;
        Engine.Step();
        Mouse("down", 0, 0);
        Mouse("hold", 30, 0);
        Mouse("hold", 60, 0);
        Mouse("up", 60, 0);
        return path.trailReference;
    }

    [Fact]
    public void PlayerWalksTheDrawnPathAndTheTrailShortensBehindHim()
    {
        var player = Add<Player>();
        SplineTrailRenderer trail = DrawPath(player);
        // A mouse x of 60 puts the trail head at world x 60, with height 0.02 and depth 9.5 held
        // fixed.
        Assert.True(trail.transform.position == new Vector3(60, 0.02f, 9.5f));

        Engine.Step();
        Assert.Equal("Walk", player.anim.playing);
        Assert.True(player.transform.forward == Vector3.right);
        // The trail's maximum length equals the distance still to walk, so it shrinks as the
        // player advances.
        Assert.Equal(60f - player.transform.position.x, trail.maxLength, 3);

        Engine.Run(3f);
        Assert.Equal("Idle", player.anim.playing);
        // After three seconds the player idles 0.1 short of the head, at x 59.9.
        Assert.True(player.transform.position == new Vector3(59.9f, 0.02f, 9.5f));
    }

    [Fact]
    public void PressOnAnyColliderClearsTheTrailButOnlyWaterMovesItsHead()
    {
        SplineTrailRenderer trail = DrawPath(Add<Player>());
        Mouse("down", 300, 0);
        // A press clears the drawn trail to at most one knot whatever collider is under it. Of the
        // two drags that follow, only the one to x 100 moves the head.
        Assert.True(trail.spline.knots.Count <= 1);
        Mouse("hold", 320, 0);
        Assert.True(trail.transform.position == new Vector3(60, 0.02f, 9.5f));
        Mouse("hold", 100, 0);
        Assert.True(trail.transform.position == new Vector3(100, 0.02f, 9.5f));
    }

    [Fact]
    public void FighterEnteringTheTriggerWrecksTheFenceOnce()
    {
        Add<GlobalDataKeeper>();
        Add<AudioControllerWrapper>();
        var fence = Add<EnvironmentObject_FenceTrigger>();
        Rigidbody[] pieces = Field<Rigidbody[]>(fence, "m_FencesRigidbodys");
        // A barrel collider is no fighter, so after a frame every piece is still kinematic.
        new GameObject("Barrel").AddComponent<BoxCollider>();
        Engine.Step();
        Assert.True(pieces.All(p => p.isKinematic));

        for (int i = 0; i < 2; i++)
        {
            var fighter = new GameObject("Knight").AddComponent<Fighter>();
            new GameObject("Body").AddComponent<BoxCollider>().transform.SetParent(fighter.transform);
            Engine.Step();
        }
        // Two fighters enter and the Home key is pressed too, yet the sound plays exactly once and
        // the trigger component is gone afterwards.
        Input.PressKey(KeyCode.Home);
        Engine.Step();

        Assert.True(pieces.All(p => !p.isKinematic && p.velocity.z > 0));
        Assert.Single(Engine.Output, line => line == "PlaySound FenceWrecked");
        Assert.False(fence);
    }

    [Fact]
    public void HomeKeyWrecksTheFence()
    {
        Add<GlobalDataKeeper>();
        Add<AudioControllerWrapper>();
        var fence = Add<EnvironmentObject_FenceTrigger>();
        Input.PressKey(KeyCode.Home);
        Engine.Step();
        Assert.True(Field<Rigidbody[]>(fence, "m_FencesRigidbodys").All(p => !p.isKinematic));
        Assert.Contains("PlaySound FenceWrecked", Engine.Output);
    }

    [Fact]
    public void CollisionTemplatesAreCopiedOntoTheBonesOfBothRoots()
    {
        var templates = Add<KnightsEffectsCollisions>();
        var one = new GameObject("Knight1").AddComponent<BloodEffect>();
        var two = new GameObject("Knight2").AddComponent<BloodEffect>();
        var hand = new GameObject("Bip01 R Hand").transform;
        hand.SetParent(one.transform);
        new GameObject("Bip01 L Forearm").transform.SetParent(hand);
        new GameObject("Bip01 R Hand").transform.SetParent(two.transform);

        templates.SetKnightsCollisions(one.transform, two.transform);
        Engine.Step();

        // Each clone is named after its bone plus a first-root suffix and parented to the matching
        // bone. The hand gets the damage collider, and the forearm nested under it gets the block
        // collider.
        Assert.Equal("Bip01 R Hand(Clone)_EffectCollider_root_one", one.bodyColliders.DmgColliders.Single().name);
        Assert.Same(hand, one.bodyColliders.DmgColliders[0].parent);
        Assert.Equal("Bip01 L Forearm(Clone)_EffectCollider_root_one", one.bodyColliders.BlockColliders.Single().name);
        // The second knight has only a hand, so it gets one damage collider and no block collider.
        Assert.Single(two.bodyColliders.DmgColliders);
        Assert.Empty(two.bodyColliders.BlockColliders);
        Assert.False(templates);
    }

    private static AllInventoryItemsClickerTest InventoryWithTwoOfEach()
    {
        GlobalDataKeeper keeper = Add<GlobalDataKeeper>();
        // Owning Pack02, Sword02 and Shield02 on top of the items already held gives two choices
        // in each of three slots: 2 × 2 × 2 = 8 combinations.
        keeper.selectedProfile.itemsBought.AddRange(keeper.items.Where(i => i.id == "Pack02" || i.id == "Sword02" || i.id == "Shield02"));
        Add<PlayerEditor>();
        var tester = Add<AllInventoryItemsClickerTest>();
        Engine.Step();
        return tester;
    }

    [Fact]
    public void InventoryTesterStepsThroughEveryCombination()
    {
        var tester = InventoryWithTwoOfEach();
        tester.OnStartTestButtonClick();
        Engine.Run(20f);
        Assert.Equal("Test has been finished successfully, total combinations tested: 8, target combinations = 8",
                     Field<Text>(tester, "m_infoLabel").text);
        // Packs and shields are worn on the way; the last pack worn stays on.
        Assert.Equal(new[] { "Helmet01", "Pack02", "Shield01", "Sword01" },
                     GlobalDataKeeper.runtime.selectedProfile.itemsWeared.Where(i => i.ItemType != ItemType.Ability).Select(i => i.id).OrderBy(id => id));
        // A second run counts from zero again and reaches 8 once more.
        tester.OnStartTestButtonClick();
        Engine.Run(20f);
        Assert.Equal("Test has been finished successfully, total combinations tested: 8, target combinations = 8",
                     Field<Text>(tester, "m_infoLabel").text);
    }

    [Fact]
    public void InventoryTesterStopsOnStopAndWhenThePanelCloses()
    {
        var tester = InventoryWithTwoOfEach();
        tester.OnStartTestButtonClick();
        Engine.Run(1f);
        tester.OnStopTestButtonClick();
        Assert.StartsWith("Test has been stopped manually, total combinations tested: 2,", Field<Text>(tester, "m_infoLabel").text);

        tester.OnStartTestButtonClick();
        Engine.Run(1f);
        // Putting the panel animator into its back state stops the tester as when the panel
        // closes. The two error lines cover this stop and the manual one.
        Field<Animator>(tester, "m_inventoryPanelAnimator").currentState = "ShopPanel Back";
        Engine.Run(20f);
        Assert.Equal(2, Engine.Output.Count(line => line == "Error: Test stopped"));
        Assert.False(Field<GameObject>(tester, "m_stopTestButton").activeSelf);
        Assert.DoesNotContain("finished", Field<Text>(tester, "m_infoLabel").text);
    }
}
