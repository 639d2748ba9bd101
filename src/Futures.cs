/*
 * Composes asynchronous work. A Future can wrap one IFutureCompletable task, run joined futures
 * alongside its own work, and run chained futures one after another once its own task ends. Run
 * starts the task, or finishes at once if there is none, and then starts every joined future. Each
 * time the current chain link finishes, the next queued future is started. Completion fires once,
 * when the task is done, the chain queue is empty and every joined future reports HasCompleted.
 * FutureTask adapts a Mitosis Task so it can be wrapped the same way.
 */
using Mitosis;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Quavinix;
using System;

public class Future {
	private List<Future> JoinedFutures = new List<Future>();
	private Queue<Future> ChainedFutures = new Queue<Future>();

	private Future[] ChainedFutureArray;
	private object[] completionParams = new object[]{};
	public event Action OnFutureCompleted;
	public event Action<object[]> OnFutureCompletedWithParams;
	private bool hasFutureFiredCompletionEvent = false;
	private bool hasMyTaskCompleted = false;
	private IFutureCompletable taskToRun;

	public Future (object[] argCompletionParams){
		completionParams = argCompletionParams;
	}

	public Future(){
	}

	public Future(IFutureCompletable argTask){
		taskToRun = argTask;
	}



	public Future Run(){
		// The chain is snapshotted because the queue shrinks as links finish, while
		// GetProgressPercent still needs every link.
		ChainedFutureArray = ChainedFutures.ToArray();
		//Is there a task to run?
		if (taskToRun != null){
			// Subscribing before Run lets a task that finishes synchronously still reach
			// TaskToRun_FinishedEvent.
			taskToRun.OnTaskCompletedForFuture += TaskToRun_FinishedEvent;
			taskToRun.Run ();
		}else{
			TaskToRun_FinishedEvent();
		}

		for (int i = 0; i < JoinedFutures.Count; i++) {
			JoinedFutures [i].Run ();
		}

		return this;

	}

	int GetTotalFutureCount(){
		int totalCount = 0;
		totalCount += JoinedFutures.Count;
		if (ChainedFutureArray != null) {
			totalCount += ChainedFutureArray.Length;
		} else {
			totalCount += ChainedFutures.Count;
		}
		return totalCount;
	}

	void TaskToRun_FinishedEvent(){
		if (taskToRun != null){
			taskToRun.OnTaskCompletedForFuture -= TaskToRun_FinishedEvent;
			taskToRun = null;
		}

		hasMyTaskCompleted = true;
		TryAndFireFutureCompletion();

		// Only the head is started. It stays queued until its completion arrives, so HasCompleted
		// stays false while any link is still running.
		if (ChainedFutures.Count > 0) {
			Future nextToExecute = ChainedFutures.Peek();
			nextToExecute.OnFutureCompleted += NextToExecute_OnFutureCompleted;
			nextToExecute.Run();
		}

	}

	//Called when the ChainedFuture says it has completed.
	void NextToExecute_OnFutureCompleted(){
		if (ChainedFutures.Count > 0) {
			// Dequeuing here and re-entering TaskToRun_FinishedEvent advances to the next link.
			// When the queue is empty, that call fires this future's completion instead.
			Future nextToExecute = ChainedFutures.Dequeue();
			nextToExecute.OnFutureCompleted -= NextToExecute_OnFutureCompleted;
		}
		TaskToRun_FinishedEvent();
	}

	void JoinedFuture_OnFutureCompleted(){
		JoinedFuture_Task_FinishedEvent ();
	}

	void JoinedFuture_Task_FinishedEvent(){
		TryAndFireFutureCompletion ();
	}


	public Future Join (IFutureCompletable argTask){
		return Join (new Future (argTask));
	}

	public Future Join(Future argOtherFuture){
		argOtherFuture.OnFutureCompleted += JoinedFuture_OnFutureCompleted;
		JoinedFutures.Add (argOtherFuture);
		return this;
	}

	/// <summary>
	/// Handles a non-future task to make everything work.
	/// </summary>
	/// <returns>The join.</returns>
	/// <param name="argTask">Argument task.</param>
	public Future Join(Task argTask){
		return Join (new FutureTask(argTask));
	}

	public Future Chain (IFutureCompletable argTask){
		return Chain (new Future (argTask));
	}

	public Future Chain(Future argOtherFuture){
		ChainedFutures.Enqueue (argOtherFuture);
		return this;
	}

	/// <summary>
	/// Handles a non-future task to make everything work.
	/// </summary>
	/// <returns>The chain.</returns>
	/// <param name="argTask">Argument task.</param>
	public Future Chain(Task argTask){
		return Chain (new FutureTask(argTask));
	}

	public bool HasCompleted(){
		return hasMyTaskCompleted && ChainedFutures.Count == 0 && AreJoinedFuturesComplete ();
	}

	public void TryAndFireFutureCompletion(){
		//because it is async we don't get a real good callback
		if (HasCompleted() && !hasFutureFiredCompletionEvent) {
			// The flag is set before the handlers run, so a handler that re-enters here cannot
			// fire completion a second time.
			hasFutureFiredCompletionEvent = true;
			if (OnFutureCompleted != null) {
				OnFutureCompleted ();
			}
			if (OnFutureCompletedWithParams != null) {
				OnFutureCompletedWithParams (completionParams);
			}
		}
	}

	private bool AreJoinedFuturesComplete(){
		bool hasComplete = true;

		for (int i = 0; i < JoinedFutures.Count; i++) {
			if (!JoinedFutures [i].HasCompleted ()) {
				hasComplete = false;
				break;
			}
		}

		return hasComplete;
	}

	public Future OnComplete(Action delegateFunc){
		OnFutureCompleted += delegateFunc;
		return this;
	}

	/// <summary>
	/// With chained links, the result is their average, lowered to the smallest joined progress.
	/// For example, links at 1 and 0.5 average 0.75, and a joined future at 0.4 brings the result
	/// to 0.4. The task's own progress counts only when there are no links.
	/// </summary>
	public float GetProgressPercent(){
		float f = 0;
		if (GetTotalFutureCount () == 0) {
			if (taskToRun != null) {
				f = taskToRun.GetProgress ();
			}else{
				f = 1; // This means we are already complete
			}
		} else {

			if (ChainedFutureArray != null) {
				for (int i = 0; i < ChainedFutureArray.Length; i++) {
					f += ChainedFutureArray [i].GetProgressPercent ();
				}
				f /= ChainedFutureArray.Length;
			}
			for (int i = 0; i < JoinedFutures.Count; i++) {
				f = Mathf.Min(f , JoinedFutures[i].GetProgressPercent ());
			}
		}
		return f;
		
	}



}

/// <summary>
/// FutureTask to make the rest of the Future system work.
/// </summary>
public class FutureTask : IFutureCompletable {
	private Mitosis.Task _taskToRun;
	public event Action OnTaskCompletedForFuture;

	public FutureTask (Task task){
		_taskToRun = task;
	}

	#region IFutureCompletable implementation

	/// <summary>
	/// Hooking FinishedEvent before Start catches a task that finishes inside Start.
	/// </summary>
	public void Run ()
	{
		_taskToRun.FinishedEvent += OnTaskComplete;
		_taskToRun.Start ();
	}

	#endregion



	#region IFutureCompletable implementation

	public float GetProgress ()
	{
		return _taskToRun.Progress;
	}

	#endregion

	public void OnTaskComplete(ITask task){
		_taskToRun.FinishedEvent -= OnTaskComplete;
		if (OnTaskCompletedForFuture != null) {
			OnTaskCompletedForFuture ();
		}
	}


}
