/*
 * Runs a scene transition behind a mask animation. TransitionScene stores the keys and the
 * completion action, loads the destination scene additively, then plays the intro mask. After the
 * intro, queued tasks run one at a time, or a Future chain runs, while the bar and loading label
 * follow progress. A pending-process counter joins the intro with the task work. When it reaches
 * zero the outro plays, the source scene unloads and the completion action runs.
 */
using System;
using System.Collections.Generic;
using Mitosis;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Quavinix
{
	public class AppLoadScreen : MonoBehaviour
	{
		public GameObject SplashScreenAnchor;
		public Animator MaskAnimator;

		public TextMeshProUGUI UpdateText;
		public Slider ProgressBar;
		/// <summary>
		/// Last value shown on the bar, capped at 1.
		/// </summary>
		protected float Progress = 0.0f;

		public GameObject HardLevelGroup;
		public Image[] HardLevelSpriteSwaps;

		protected string _sourceContextKey = string.Empty;

		protected string _destBundleKey = string.Empty;
		protected string _destSceneKey = string.Empty;
		protected string _destContextKey = string.Empty;
		protected string _sourceSceneKey = string.Empty;
		protected Action _onComplete = null;
		protected List<ITask> _taskList;
		protected Future _taskFuture;
		protected AnimationCallback _animCallback;

		/// <summary>
		/// Raised in PlayMaskIntro and lowered only in OnMetaSceneCreated; the outro starts when it
		/// reaches zero or below.
		/// </summary>
		protected int _pendingProcesses = 0;
		/// <summary>
		/// Task count plus one, fixed when the queue starts and used as the progress denominator.
		/// </summary>
		protected int totalTasks = 0;

		/// <summary>
		/// The bar's range is split into eight equal bands, one label per band.
		/// </summary>
		private string[] LoadingTexts = new string[8] { "Loading Session Bundles", "Starting Session", "Unloading Source Bundles", "Loading Destination Bundles", "Loading Meta Bundles", "Loading Scene", "Loading Meta", "Creating Meta" };

		/// <summary>
		/// A null task list becomes an empty one, so the list path is the one taken after the
		/// intro.
		/// </summary>
		public virtual void TransitionScene(string srcContextKey, string destBundleKey, string destSceneKey, string destContextKey, string srcSceneKey = "", List<ITask> taskList = null, Action OnComplete = null)
		{
			_sourceContextKey = srcContextKey;
			_destSceneKey = destSceneKey;
			_destBundleKey = destBundleKey;
			_destContextKey = destContextKey;
			_sourceSceneKey = srcSceneKey;
			_onComplete = OnComplete;

			_taskList = taskList;
			if(_taskList == null)
			{
				_taskList = new List<ITask>();
			}

			UpdateProgress(0.0f);

			LoadSceneTask loadSceneTask = new LoadSceneTask("Load Scene", _destSceneKey, _destBundleKey, LoadSceneMode.Additive);
			loadSceneTask.FinishedEvent += OnIntroSceneLoaded;
			loadSceneTask.Start();
		}

		/// <summary>
		/// Completion of the Future is routed to OnTasksComplete, which supplies one of the
		/// counter's two decrements; a null Future is replaced by a new one.
		/// </summary>
		public virtual void TransitionScene(string srcContextKey, string destBundleKey, string destSceneKey, string destContextKey, string srcSceneKey = "", Future taskList = null, Action OnComplete = null)
		{
			_sourceContextKey = srcContextKey;
			_destSceneKey = destSceneKey;
			_destBundleKey = destBundleKey;
			_destContextKey = destContextKey;
			_sourceSceneKey = srcSceneKey;
			_onComplete = OnComplete;

			_taskFuture = taskList;
			if(_taskFuture == null)
			{
				_taskFuture = new Future();
			}
			_taskFuture.OnFutureCompleted += OnTasksComplete;

			UpdateProgress(0.0f);
			
			LoadSceneTask loadSceneTask = new LoadSceneTask("Load Scene", _destSceneKey, _destBundleKey, LoadSceneMode.Additive);
			loadSceneTask.FinishedEvent += OnIntroSceneLoaded;
			loadSceneTask.Start();
		}

		private void OnIntroSceneLoaded(ITask task)
		{
			PlayMaskIntro();
		}

		private void PlayMaskIntro()
		{
			if(MaskAnimator != null)
			{
				_animCallback = MaskAnimator.GetBehaviour<AnimationCallback>();

				if(_animCallback != null)
				{
					_pendingProcesses ++;

					_animCallback.OnAnimationComplete += OnMaskIntroComplete;

					MaskAnimator.SetTrigger("Intro");
				}
			}

			// This increment is unconditional and covers the task run. With a callback there are
			// two pending processes; without one the intro is over at once.
			_pendingProcesses ++;

			if(_animCallback == null)
			{
				_pendingProcesses ++;
				OnMaskIntroComplete();
			}
		}

		/// <summary>
		/// The counter is 2 here. With an empty list, ProcessNextTask reaches OnTasksComplete at
		/// once (2 to 1), and the call below makes it 0. With queued tasks the call below makes it
		/// 1, and the last finished task makes it 0.
		/// </summary>
		private void OnMaskIntroComplete()
		{
			if(_animCallback != null)
			{
				_animCallback.OnAnimationComplete -= OnMaskIntroComplete;
			}

			if(_taskList != null)
			{
				totalTasks = _taskList.Count + 1;

				ProcessNextTask();
			}
			// Otherwise, fallback to future task chain
			else if(_taskFuture != null)
			{
				_taskFuture.Run();
			}

			OnMetaSceneCreated();
		}

        /// <summary>
        /// Only the head task is started; OnCurrentTaskComplete removes it and calls back here. An
        /// emptied list is set to null, which sends Update to its Future branch.
        /// </summary>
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
				
        	    OnTasksComplete();
        	}
        }

        /// <summary>
        /// The bar follows a running download-stage task at the head of the list; with no list it
        /// follows the Future's progress.
        /// </summary>
        private void Update()
        {
			if(_taskList != null && _taskList.Count > 0)
			{
				WaitForDownloadStageTask downloadBundleTask = _taskList[0] as WaitForDownloadStageTask;
				if(downloadBundleTask != null && downloadBundleTask.Status == TaskUtil.Status.Executing)
				{
					UpdateProgress(downloadBundleTask.Progress);
				}
			}
			else if(_taskFuture != null)
			{
				UpdateProgress(_taskFuture.GetProgressPercent());
			}
        }

        private void OnCurrentTaskComplete(ITask task)
        {
			// A failed task is only logged: the queue stops, the counter never reaches zero, and
			// the outro and completion action never run.
			if(task.FinishingState != TaskUtil.FinishingState.Failure)
			{
				_taskList.RemoveAt(0);

				// With 3 tasks totalTasks is 4; after the first finishes 2 remain, giving (4-2)/4
				// = 0.5, and after the last 4/4 = 1.
				UpdateProgress((float)(totalTasks - _taskList.Count) / (float)totalTasks);

				ProcessNextTask();
			}
			else
			{
				Log.Show(Log.MIDEREL_APP_CHANNEL, "AppLoadScreen Task Failed: " + task.Name + " (" + task.GetType().ToString() + ")");
			}
		}

		// Called async of tasklist via callback
        private void OnTasksComplete()
        {
			UIDialogManager.Initialize();

			OnMetaSceneCreated();
		}

		private void OnMetaSceneLoaded()
		{
			UIDialogManager.Initialize();
		}

        private void OnMetaSceneCreated()
		{
			_pendingProcesses --;

			// The "<= 0" test also catches a counter pushed below zero.
			if(_pendingProcesses <= 0)
			{
				UpdateProgress(1.0f);

				OnStartOutroAnimation();			
			}
		}

        /// <summary>
        /// With no animator or no AnimationCallback behaviour the outro is skipped and the source
        /// scene unloads at once.
        /// </summary>
        private void OnStartOutroAnimation()
        {
			if(MaskAnimator != null)
			{
				_animCallback = MaskAnimator.GetBehaviour<AnimationCallback>();

				if(_animCallback != null)
				{
					_animCallback.OnAnimationComplete += OnOutroAnimationComplete;

					MaskAnimator.SetTrigger("Outro");
				}
				else
				{
					UnloadScene();
				}
			}
			else
			{
				UnloadScene();
			}
		}

        private void OnOutroAnimationComplete()
        {
			_animCallback.OnAnimationComplete -= OnOutroAnimationComplete;

			UnloadScene();
		}
		
        private void UnloadScene()
        {
        	// The completion action waits until the source scene has finished unloading.
        	AssetManager.UnloadSceneAsync(_sourceSceneKey, OnAppSceneUnloaded);
		}

        private void OnAppSceneUnloaded()
        {
			if(_onComplete != null)
			{
			    _onComplete();
			}
		}


		/// <summary>
		/// The label band is floor(progress*8) capped at 7: 0.5 gives 4, "Loading Meta Bundles",
		/// and 1.0 gives 8, capped to 7, "Creating Meta". The empty label appears only for a
		/// percent at or below -0.125, where the cast gives -1.
		/// </summary>
		public void UpdateProgress(float percent)
		{
			Progress = Math.Min(percent, 1.0f);

			ProgressBar.value = Progress;

			float line = Progress * LoadingTexts.Length;
			int index = Math.Min(LoadingTexts.Length - 1, (int)line);

			if(index > -1 && index < LoadingTexts.Length)
			{
				UpdateText.text = LoadingTexts[index];
			}
			else
			{
				UpdateText.text = string.Empty;
			}
		}

		public bool Condition_IsLoadingHardLevel()
		{
			return GlobalGameDataManager.IsPendingBoardHard();
		}
	}
}
