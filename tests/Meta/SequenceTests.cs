/*
 * Checks how a sequence plays its children, using the Meta helpers for setup and for reading
 * state. Each test resets the meta state, creates a returning player with task 1.0 current and no
 * crystals, and loads the zone. It then plays a sequence or a single action by key. Afterwards it
 * checks the Started/Completed log that playback writes, along with the positions and state of
 * scene objects.
 */
using Mitosis.DecoratorMetaGame;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.Meta
{
    public class SequenceTests
    {
        [Fact]
        public void SerialAndParallelChildrenCompleteInOrder()
        {
            Meta.Fresh();
            Meta.ReturningPlayer(0, new[] { "1.0" });
            Meta.LoadZone();
            // The zone load starts its own activity, so a few frames run before the log is
            // cleared. The assertion below then sees only the entries written by this Play.
            StandInPlayer.RunFrames(5);
            Meta.Log.Clear();
            DecoratorMetaSceneAssetFactory factory = DecoratorMetaPlayer.Instance.View.Factory;
            // The anchor is fetched before the sequence plays so that its children can be counted
            // once the sequence is over.
            Transform vfxAnchor = factory.RequestCameraAnchorGoInstance("Camera_CP_Table").transform;

            Meta.Play("Seq_Task_1_0_Done");

            // Serial: the crate move, then the parallel group (all three started together, done
            // when the last, the 0.4 s sparkles, is done), then the hammer sound.
            Assert.Equal(new[] {
                "Started Seq_Task_1_0_Done", "Started Act_Crate_Move", "Completed Act_Crate_Move",
                "Started Seq_Decorate_Together", "Started Act_Table_Anim", "Started Act_Sparkles", "Started Act_Bubble",
                "Completed Act_Table_Anim", "Completed Act_Bubble", "Completed Act_Sparkles", "Completed Seq_Decorate_Together",
                "Started Act_Hammer", "Completed Act_Hammer", "Completed Seq_Task_1_0_Done" }, Meta.Log);
            // The crate's final position is the end point of Act_Crate_Move.
            Assert.Equal(new Vector3(4, 0, 1), factory.RequestAsset("Crate").transform.position);
            GameObject bubble = factory.RequestAsset("Bubble");
            Assert.True(bubble.activeSelf);
            Assert.Equal("Good as new!", bubble.GetComponentInChildren<TextMeshPro>().text);
            // Two more frames pass before the check, and the anchor is expected to have no VFX
            // objects left under it.
            StandInPlayer.RunFrames(2);
            Assert.Equal(0, vfxAnchor.childCount);
        }

        [Fact]
        public void MoveWithAMissingEndObjectCompletesWithoutMoving()
        {
            Meta.Fresh();
            Meta.ReturningPlayer(0, new[] { "1.0" });
            Meta.LoadZone();
            // This action is added directly to the loaded scene's actions. Its EndObjectKey names
            // an object that the factory has no asset for.
            var model = new DecoratorMetaSceneSequenceMoveScaleRotateActionModel { Key = "Act_Nowhere", TargetObjectKey = "Crate", EndObjectKey = "No_Such_Anchor", Duration = 0.5f, ShouldMove = true };
            DecoratorMetaPlayer.Instance.Scene.Actions.Add(model);
            Vector3 start = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset("Crate").transform.position;

            Meta.Play("Act_Nowhere", 5);

            // The crate's position is unchanged, so the move did nothing when its end object was
            // missing, and it did not throw.
            Assert.Equal(start, DecoratorMetaPlayer.Instance.View.Factory.RequestAsset("Crate").transform.position);
        }
    }
}
