/*
 * Estimates server time as the timestamp received at the last session start plus the client's real
 * time elapsed since then. Until a session starts or a spoof sets a timestamp,
 * HasAppropriateTimeEstimate is false and GetEstimatedServerTime returns DateTime.MinValue.
 */
using System;
using UnityEngine;
using Mitosis;

public class ServerTimeEstimator
{
	private DateTime serverSessionStartTimestamp;
	private float clientSessionStartTimestamp;
	private bool hasReceivedServerTimestamp = false;

	public ServerTimeEstimator()
	{
		serverSessionStartTimestamp = DateTime.MinValue;
		clientSessionStartTimestamp = float.MinValue;
		hasReceivedServerTimestamp = false;

		SessionEndpointModel.OnAnyUserSessionStarted += HandleOnAnyUserSessionStarted;
	}

	private void HandleOnAnyUserSessionStarted(SessionEndpointModel.Response sessionPayload)
	{
		string serverTimestampString = sessionPayload.created;
		// DateTime.Parse throws FormatException when the created string cannot be parsed.
		serverSessionStartTimestamp = DateTime.Parse(serverTimestampString);
		clientSessionStartTimestamp = Time.realtimeSinceStartup;
		hasReceivedServerTimestamp = true;
	}

	public void SpoofServerTimestamp(DateTime spoofedDate)
	{
		serverSessionStartTimestamp = spoofedDate;
		clientSessionStartTimestamp = Time.realtimeSinceStartup;
		hasReceivedServerTimestamp = true;
	}

	/// <summary>
	/// Shifts only the stored server timestamp, so the offset adds to every later estimate.
	/// Example: 3600 moves the estimate one hour ahead.
	/// </summary>
	public void SpoofServerTimestamp(int secondsToAdd)
	{
		serverSessionStartTimestamp = serverSessionStartTimestamp + TimeSpan.FromSeconds(secondsToAdd);
		hasReceivedServerTimestamp = true;
	}

	public void InvalidateCurrentEstimate()
	{
		serverSessionStartTimestamp = DateTime.MinValue;
		clientSessionStartTimestamp = float.MinValue;
		hasReceivedServerTimestamp = false;
	}

	public bool HasAppropriateTimeEstimate()
	{
		return hasReceivedServerTimestamp;
	}

	public DateTime GetEstimatedServerTime()
	{
		DateTime estimatedServerTime = DateTime.MinValue;

		if (hasReceivedServerTimestamp)
		{
			// Example: if the server time was 12:00:00 at realtime 10 s and realtime is now 70 s,
			// the estimate is 12:01:00.
			float elapsedClientTime = Time.realtimeSinceStartup - clientSessionStartTimestamp;
			TimeSpan elapsedTimeSpan = TimeSpan.FromSeconds(elapsedClientTime);
			estimatedServerTime = serverSessionStartTimestamp + elapsedTimeSpan;
		}

		return estimatedServerTime;
	}

	/// <summary>
	/// Falls back to UtcNow when there is no network manager or no estimate.
	/// </summary>
	public static DateTime GetCurrentTimeWithFallback()
	{
		DateTime currentTime = DateTime.UtcNow;

		if (NetworkManager.Instance != null && NetworkManager.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
		{
			currentTime = NetworkManager.Instance.ServerTimeEstimator.GetEstimatedServerTime();
		}

		return currentTime;
	}
}
