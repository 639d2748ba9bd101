/*
 * Builds the visual side of zone objects in the decorator meta game. CharacterObjectView gives a
 * character locomotion, navigation, a trigger collider and audio, while DynamicObjectView swaps
 * transition clips into its animator. Both run when ZoneObjectView.Setup calls Internal_Setup.
 * Each requests an animator override controller from the player's view factory for the model's
 * folder, then builds a fresh AnimatorOverrideController from the running one and fills slots
 * through its own LoadAnimation. Internal_Reset repeats only the clip override step, so animations
 * that depend on the model's state follow the model without a full setup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;
using System;

namespace Mitosis.DecoratorMetaGame
{
    public class CharacterObjectView : ZoneObjectView
    {
        NavMeshAgent _navAgent = null;
        CapsuleCollider _collider = null;
        Rigidbody _rigidbody = null;

        public override void Internal_Initialize(ZoneObjectModel model)
        {

        }

        protected override void Internal_Setup(ITaskDataProvider model)
        {
            // Everything in this block goes on the Animator's GameObject, not on this view's own
            // object. The NavMeshAgent is only looked up, while the capsule and rigidbody are
            // added here.
            if (Animator)
            {
                Animator.gameObject.AddComponent<LocomotionPlayer>();
                _navAgent = Animator.gameObject.GetComponent<NavMeshAgent>();
                _collider = Animator.gameObject.AddComponent<CapsuleCollider>();
                _rigidbody = Animator.gameObject.AddComponent<Rigidbody>();
                // The rigidbody is kinematic so physics never pushes the character. Unity needs a
                // rigidbody on one side of a contact for the trigger collider below to report
                // events.
                _rigidbody.isKinematic = true;
            }

            // Sizes the agent and the trigger capsule from the character data. This is skipped
            // when no NavMeshAgent was found.
            if (_navAgent != null && _collider != null)
            {
                _navAgent.radius = Model.CharacterData.AgentRadius;
                _navAgent.height = Model.CharacterData.AgentHeight;
                _navAgent.speed = Model.CharacterData.AgentSpeed;
                // The agent stops at half its radius, e.g. a radius of 0.4 gives a stopping
                // distance of 0.2.
                _navAgent.stoppingDistance = _navAgent.radius * 0.5f;
                _navAgent.agentTypeID = Model.CharacterData.AgentTypeIndex;

                _collider.radius = _navAgent.radius;
                _collider.height = _navAgent.height;
                // Raising the centre by half the height puts the bottom of the capsule at the
                // object's pivot, e.g. a height of 1.8 gives a centre y of 0.9.
                _collider.center = new Vector3(0, _collider.height / 2.0f, 0);
                _collider.isTrigger = true;
            }

            var folder = "Characters/" + Model.AssetFolder;

            // The controller comes from "Characters/" plus the model's asset folder, and the idle
            // override below is built on top of it.
            var controller = DecoratorMetaPlayer.Instance.View.Factory.RequestAnimatorOverrideController(Model.AnimatorController, folder);

            Animator.runtimeAnimatorController = controller;

            TryOverrideBaseIdle();

            if (!string.IsNullOrEmpty(Model.CharacterData.AudioController))
            {
                GameObject audioControllerPrefab = DecoratorMetaPlayer.Instance.View.Factory.RequestAudioControllerPrefab(Model.CharacterData.AudioController, folder);

                if (audioControllerPrefab != null)
                {
                    GameObject audioControllerGO = GameObject.Instantiate<GameObject>(audioControllerPrefab, transform);
                    AudioController audioController = audioControllerGO.GetComponent<AudioController>();
                }
            }
        }

        protected override void Internal_Reset(ITaskDataProvider model)
        {
            TryOverrideBaseIdle();
        }

        /// <summary>
        /// Fills one slot of the override controller, trying the scene bundle first and the shared
        /// "meta" bundle second. The slot is written even when no clip is found, so it then holds
        /// null and the method returns false; an empty asset key skips both loads.
        /// </summary>
        public override bool LoadAnimation(string assetKey, string animationKey, AnimatorOverrideController controller)
        {
            AnimationClip clip = null;

            // Load from scene specific bundle.
            var bundlename = "meta" + DecoratorMetaPlayer.Instance.Scene.Key.Replace("_", string.Empty).ToLower();
            // The bundle name is "meta" plus the scene key with underscores removed and
            // lowercased, e.g. the key "Zone_02" gives "metazone02".
            if (clip == null && assetKey != string.Empty && AssetManager.DoesBundleContainAsset(bundlename, assetKey))
            {
                clip = AssetManager.LoadAsset<AnimationClip>(bundlename, assetKey);
            }
            
            // Load from base meta
            if (clip == null && assetKey != string.Empty)
            {
                // This is the fallback for keys that the scene bundle does not contain.
                clip = AssetManager.LoadAsset<AnimationClip>("meta", assetKey);
            }

            controller[animationKey] = clip;

            return clip != null;
        }

        /// <summary>
        /// When the model's current state names an idle animation, the animator's controller is
        /// rebuilt as an override whose "Base_Idle_Anim" slot holds that clip. With no idle named,
        /// the controller is left as it is.
        /// </summary>
        void TryOverrideBaseIdle()
        {
            var idle = Model.GetCurrentStateIdleAnimation();

            if (!string.IsNullOrEmpty(idle))
            {
                var overrideController = new AnimatorOverrideController(Animator.runtimeAnimatorController);

                if (overrideController)
                {
                    List<string> overrideNames = new List<string>();
                    foreach (var clip in overrideController.animationClips)
                    {
                        overrideNames.Add(clip.name);
                    }

                    string[] orgNames = overrideNames.ToArray();

                    // Copies each existing clip into the new override by index, pairing the i-th
                    // clip of the running controller with the i-th name read above. Both arrays
                    // must therefore list the same clips in the same order.
                    for (int i = 0; i < Animator.runtimeAnimatorController.animationClips.Length; i++)
                    {
                        AnimationClip orgClip = Animator.runtimeAnimatorController.animationClips[i];
                        overrideController[orgNames[i]] = orgClip;
                    }

                    LoadAnimation(idle, "Base_Idle_Anim", overrideController);
                    // The controller is assigned last so the animator picks up the copied clips
                    // and the new idle together.
                    Animator.runtimeAnimatorController = overrideController;
                }
            }
        }
    }

    public class DynamicObjectView : ZoneObjectView
    {
        public override void Internal_Initialize(ZoneObjectModel model)
        {

        }

        protected override void Internal_Setup(ITaskDataProvider model)
        {
            var folder = "DynamicObjects/" + Model.AssetFolder;

            var controller = DecoratorMetaPlayer.Instance.View.Factory.RequestAnimatorOverrideController(Model.AnimatorController, folder);

            Animator.runtimeAnimatorController = controller;

            UpdateAnimator();
        }

        protected override void Internal_Reset(ITaskDataProvider model)
        {
            UpdateAnimator();
            // The trigger fires after the new clips are in place, so the reset transition plays
            // them.
            Animator.SetTrigger("Reset");
        }

        /// <summary>
        /// Rebuilds the child Animator's controller as an override, the same way
        /// TryOverrideBaseIdle does, then loads every transition animation of the model's current
        /// state into it. Each entry's key names the controller slot and its value names the asset.
        /// Null transitions leave the controller unchanged.
        /// </summary>
        void UpdateAnimator()
        {
            Model.SortAnimInfoAscending();
            var transitions = Model.GetCurrentStateTransitionAnimations();

            if (transitions != null)
            {
                var animator = GetComponentInChildren<Animator>();

                if (animator)
                {
                    var overrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);

                    if (overrideController)
                    {
                        List<string> overrideNames = new List<string>();
                        foreach (var clip in overrideController.animationClips)
                        {
                            overrideNames.Add(clip.name);
                        }

                        string[] orgNames = overrideNames.ToArray();

                        for (int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; i++)
                        {
                            AnimationClip orgClip = animator.runtimeAnimatorController.animationClips[i];
                            overrideController[orgNames[i]] = orgClip;
                        }

                        foreach (var keyValue in transitions)
                        {
                            LoadAnimation(keyValue.Value, keyValue.Key, overrideController);
                        }

                        animator.runtimeAnimatorController = overrideController;
                    }
                }
            }
        }

        /// <summary>
        /// Requests the clip from the factory in "DynamicObjects/" plus the asset folder, stores it
        /// in the slot and returns whether it was found. A missing clip leaves the slot null.
        /// </summary>
        public override bool LoadAnimation(string assetKey, string animationKey, AnimatorOverrideController controller)
        {
            var folder = "DynamicObjects/" + Model.AssetFolder;
            return (controller[animationKey] = DecoratorMetaPlayer.Instance.View.Factory.RequestAnimationClip(assetKey, folder)) != null;
        }
    }
}
