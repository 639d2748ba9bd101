/*
 * Performs a transition with the load screen already up: the intro plays at once, with no
 * destination scene loaded first. After the intro every dialog is closed. The caller's task list
 * then gets scene and bundle unload and load steps inserted before it runs one task at a time.
 * When the queue empties the source scene is unloaded, the outro plays, the interstitial scene is
 * unloaded and the completion action runs. TransitionInPlace takes the same path but adds no scene
 * or bundle tasks.
 */
using System;
using System.Collections.Generic;
using Mitosis;
using Quavinix;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quavinix
{
	public class InterstitialLoadScreen : AppLoadScreen
	{
		public string AnimIntroCallbackKey = string.Empty;
		public string AnimOutroCallbackKey = string.Empty;

		/// <summary>
		/// Set by TransitionInPlace; while true, no scene or bundle tasks are added and the source
		/// scene is not unloaded.
		/// </summary>
		private bool _transitionInPlace = false;

		public override void TransitionScene(string srcContextKey, string destBundleKey, string destSceneKey, string destContextKey, string srcSceneKey = "", List<ITask> taskList = null, Action OnComplete = null)
		{
			_sourceContextKey = srcContextKey;
			_destSceneKey = destSceneKey;
			_destBundleKey = destBundleKey;
			_destContextKey = destContextKey;
			_sourceSceneKey = srcSceneKey;
			_onComplete = OnComplete;

			// Unlike the base class, a null list is kept here and replaced only after the intro.
			_taskList = taskList;

			UpdateProgress(0.0f);

			PlayMaskIntro();
		}

		public void TransitionInPlace(List<ITask> taskList = null, Action OnComplete = null)
		{
			_sourceContextKey = string.Empty;
			_destSceneKey = string.Empty;
			_destBundleKey = string.Empty;
			_destContextKey = string.Empty;
			_sourceSceneKey = string.Empty;
			_onComplete = OnComplete;

			_taskList = taskList;

			UpdateProgress(0.0f);

			_transitionInPlace = true;

			PlayMaskIntro();
		}

 		private void OnIntroSceneLoaded(ITask task)
 		{
			AssetManager.UnloadBundle("interstitialloadscene");
 
			PlayMaskIntro();

		}

		/// <summary>
		/// The intro trigger is set first. Then only state behaviours whose key equals
		/// AnimIntroCallbackKey get OnMaskIntroComplete as their callback. With no animator, or no
		/// such behaviours at all, the intro finishes at once.
		/// </summary>
		private void PlayMaskIntro()
		{
			if(MaskAnimator != null)
			{
				MaskAnimator.SetTrigger("Intro");

				OnStateChangeCallback[] loadScreenStateMachineCallbacks = MaskAnimator.GetBehaviours<OnStateChangeCallback>();

				if(loadScreenStateMachineCallbacks.Length > 0)
				{
					foreach(OnStateChangeCallback loadScreenStateMachine in loadScreenStateMachineCallbacks)
					{
						if(loadScreenStateMachine.IsKey(AnimIntroCallbackKey))
						{
							loadScreenStateMachine.CallbackFunc = OnMaskIntroComplete;
						}
					}
				}
				else
				{
					OnMaskIntroComplete();
				}
			}
			else
			{
				OnMaskIntroComplete();
			}
		}

		private void OnMaskIntroComplete()
		{
			UIDialogManager.CloseAllOpenDialogs();
			
			if(_taskList == null)
			{
				_taskList = new List<ITask>();
			}

			// Only add scene load and unload tasks if not transitioning in place
			if(!_transitionInPlace)
			{
				//IMPORTANT, we deallocate meta bundles BEFORE loading the match3 bundles
				//so that we can avoid having our memory spike to double capacity
				if(_taskList.Count > 1)	// After preload-download tasks and pre-start tasks
				{
					ActionTask unloadSceneTask = new ActionTask("Unload Scene",
					    delegate (ActionTask obj)
					{
						UnloadScene(delegate () {obj.ExecutionComplete(true);});
					});

					_taskList.Insert(1, unloadSceneTask);
				}

				if(_taskList.Count > 2)	// After preload-download tasks and pre-start tasks
				{
					UnloadBundlesTask unloadSourceBundlesTask = new UnloadBundlesTask("Src Bundles Load", _sourceContextKey);

					_taskList.Insert(2, unloadSourceBundlesTask);
				}

				if(_taskList.Count > 3)	// After preload-download tasks and pre-start tasks
				{
					ActionTask unloadUnusedAssetsTask = new ActionTask("Unload Assets",
					    delegate (ActionTask obj)
					{
						UnloadUnusedAssets();
						obj.ExecutionComplete(true);
					});

					_taskList.Insert(3, unloadUnusedAssetsTask);
				}

				if(_taskList.Count > 4)	// After preload-download tasks, pre-start tasks, and unbundling tasks
				{
					LoadSceneTask loadSceneTask = new LoadSceneTask("Load Scene", _destSceneKey, _destBundleKey, LoadSceneMode.Additive);

					_taskList.Insert(4, loadSceneTask);
				}

				LoadBundlesTask loadBundlesTask = new LoadBundlesTask("Dest Bundles Load", _destContextKey);

				_taskList.Add(loadBundlesTask);
			}

			// As in the base class, the extra one in the total makes the first finished task count
			// as two steps of progress.
			totalTasks = _taskList.Count + 1;

			ProcessNextTask();
		}
		
        private void ProcessNextTask()
        {
			if(_taskList.Count > 0)
			{
				_taskList[0].FinishedEvent += OnCurrentTaskComplete;
		        _taskList[0].Start();
			}
			else
        	{
        	    _taskList.Clear();
        	    _taskList = null;

				OnCheckComplete();
			}
		}

		private void OnCurrentTaskComplete(ITask task)
		{
			// Any finishing state, failure included, removes the head task and moves the queue on.
			if(_taskList != null)
			{
				if(_taskList.Count > 0)
				{
					_taskList.RemoveAt(0);
				}

				UpdateProgress((float)(totalTasks - _taskList.Count) / (float)totalTasks);

				ProcessNextTask();
			}
		}

		private void OnCheckComplete()
		{
			// Only unload scene if not transitioning in place
			if(!_transitionInPlace)
			{
	        	// Started without a callback, so the outro does not wait for this unload.
	        	AssetManager.UnloadSceneAsync(_sourceSceneKey, null);
			}

			UpdateProgress(1.0f);

			OnStartOutroAnimation();
		}

        private void OnStartOutroAnimation()
        {
			if(MaskAnimator != null)
			{
				MaskAnimator.SetTrigger("Outro");

				OnStateChangeCallback[] loadScreenStateMachineCallbacks = MaskAnimator.GetBehaviours<OnStateChangeCallback>();

				if(loadScreenStateMachineCallbacks.Length > 0)
				{
					foreach(OnStateChangeCallback loadScreenStateMachine in loadScreenStateMachineCallbacks)
					{
						if(loadScreenStateMachine.IsKey(AnimOutroCallbackKey))
						{
							loadScreenStateMachine.CallbackFunc = OnOutroAnimationComplete;
						}
					}
				}
				else
				{
					OnOutroAnimationComplete();
				}
			}
			else
			{
				OnOutroAnimationComplete();
			}
		}

        private void OnOutroAnimationComplete()
        {
			// The completion action is called straight after the interstitial unload starts, not
			// when it ends; that unload's callback is GlobalGameDataManager.UnloadUnusedAssets.
			UnloadInterstitial();
			OnAppSceneUnloaded();
		}

        private void UnloadScene(Action completeCallback = null)
        {
			// With no source scene key the callback is called directly, so the "Unload Scene" task
			// still completes.
			if(_sourceSceneKey != string.Empty)
			{
				AssetManager.UnloadSceneAsync(_sourceSceneKey, completeCallback);
			}
			else if(completeCallback != null)
			{
				completeCallback();
			}
		}

		private void UnloadInterstitial()
		{
        	AssetManager.UnloadSceneAsync("InterstitialLoadScene", GlobalGameDataManager.UnloadUnusedAssets);
		}

		private void UnloadUnusedAssets()
        {
			Resources.UnloadUnusedAssets();
		}

        private void OnAppSceneUnloaded()
        {
			if(_onComplete != null)
			{
			    _onComplete();
			}
		}
	}
}
