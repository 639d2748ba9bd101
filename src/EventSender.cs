using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Mitosis;

/// <summary>
/// Buffers analytics events, sends them in batches of at most 50, and persists unsent back buffer
/// entries to a device file between runs.
/// </summary>
public class EventSender
{

    private const int BACK_BUFFER_MIN_SIZE = 1;
    private const int BACK_BUFFER_MAX_SIZE = 1000;
    private const int FRONT_BUFFER_MAX_SIZE = 50;
	
    private const string BUFFERED_STATS_FILE_NAME = "BufferedEventList.json";
    private const string EVENT_NAME_KEY = "name";
    private const string EVENT_DATA_KEY = "data";
    private const string EVENT_TIMESTAMP_KEY = "timestamp";

    private bool isWaitingForResponse;

    //The Json string is constructed of the front buffer and back buffer
    //After attempting to send the log data to the server, the back buffer (where incoming events are recorded)
    //is merged onto the front buffer where it waits for a successful response from the server.
    public List<Dictionary<string, object>> EventFrontBuffer = new List<Dictionary<string, object>>();
    public List<Dictionary<string, object>> EventBackBuffer = new List<Dictionary<string, object>>();

    public void Initialize()
    {
        isWaitingForResponse = false;

        string filePath = DataManager.GetFullDevicePath(BUFFERED_STATS_FILE_NAME);
        if (File.Exists(filePath))
        {
            string savedBuffer = File.ReadAllText(filePath);
            Dictionary<string, object>[] deserialized = null;
            try
            {
                // A corrupt saved file is discarded silently and the buffer stays empty.
                deserialized = JsonConvert.DeserializeObject<Dictionary<string, object>[]>(savedBuffer, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
            }
            catch (JsonException)
            {
                deserialized = null;
            }

            if (deserialized != null)
            {
                EventBackBuffer = new List<Dictionary<string, object>>(deserialized);
            }

            // Flushing after a load lets events saved in an earlier run go out as soon as a
            // session is valid.
            PostLogEventStream();
        }
    }

    public void Dispose()
    {
        // Trims only when the count exceeds the limit; with 1005 entries, 5 are removed, leaving
        // 1000.
        if (EventBackBuffer.Count > BACK_BUFFER_MAX_SIZE)
        {
            //This protects against growing the saved JSON without bound
            EventBackBuffer.RemoveRange(0, EventBackBuffer.Count - BACK_BUFFER_MAX_SIZE);
        }

        string filePath = DataManager.GetFullDevicePath(BUFFERED_STATS_FILE_NAME);
        // Only the back buffer is saved, so events in flight in the front buffer at shutdown are
        // not persisted.
        string bufferString = JsonConvert.SerializeObject(EventBackBuffer, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        File.WriteAllText(filePath, bufferString);
    }

	/// <summary>
	/// Flattens a typed payload into its table name and data dictionary.
	/// </summary>
	public void LogEvent<T>(T record) where T : LogEventPayload, IGenericEventStreamDeliverable
	{
		LogEvent(record.GetEventTableName(), record.GetEventData());
	}


	public void LogEvent(string eventTable, Dictionary<string, object> eventData)
	{
		Dictionary<string, object> newLogEntry = new Dictionary<string, object>();

		// This bracketed JSON is only used for the debug log, not for the stored entry.
		string data = "[" + JsonConvert.SerializeObject(eventData, Formatting.Indented) + "]";
		Debug.Log($"{eventTable} {data}");
		newLogEntry.Add(EVENT_NAME_KEY, eventTable);
		newLogEntry.Add(EVENT_TIMESTAMP_KEY, System.DateTime.UtcNow);
		newLogEntry.Add(EVENT_DATA_KEY, eventData);

		//Maintain a size on the Back Buffer, and remove the oldest entries
		if (EventBackBuffer.Count >= BACK_BUFFER_MAX_SIZE)
		{
			EventBackBuffer.RemoveRange(0, EventBackBuffer.Count + 1 - BACK_BUFFER_MAX_SIZE);
		}

		EventBackBuffer.Add(newLogEntry);

        // Deferring to the next frame lets several events logged in one frame share a send
        // attempt.
        Updater.ExecuteNextFrame(() => PostLogEventStream());

	}

    /// <summary>
    /// On failure the in-flight batch returns to the back buffer to be retried on the next flush.
    /// </summary>
    public void OnLogEventStreamComplete(ITask task)
    {
        isWaitingForResponse = false;
        if (task.FinishingState == TaskUtil.FinishingState.Successful)
        {
            EventFrontBuffer.Clear();
            // Events logged while the batch was in flight go out next.
            PostLogEventStream();
        }
        else
        {
            EventBackBuffer.AddRange(EventFrontBuffer);
            EventFrontBuffer.Clear();
            Debug.LogError("Log Event Failed!");
        }
    }


    //dump to the stream if there is at least one event in the buffer
    public void PostLogEventStream(bool force = true)
    {
        // Both branches give the same minimum, so force currently has no effect; any single
        // buffered event can trigger a send.
        int requiredBufferSize = (force) ? BACK_BUFFER_MIN_SIZE : BACK_BUFFER_MIN_SIZE;
        if (!isWaitingForResponse && NetworkManager.InternetConnected && NetworkManager.SessionValid && EventBackBuffer.Count >= requiredBufferSize)
        {
            // Moves the newest events first, so the batch lists events from newest to oldest.
            while (EventBackBuffer.Count > 0 && EventFrontBuffer.Count < FRONT_BUFFER_MAX_SIZE)
            {
                EventFrontBuffer.Add(EventBackBuffer[EventBackBuffer.Count-1]);
                EventBackBuffer.RemoveAt(EventBackBuffer.Count-1);
            }

            // Timestamps are sent as "yyyy-MM-dd HH:mm:ss" without a zone, such as 2000-01-31
            // 13:05:00.
            var data = JsonConvert.SerializeObject(EventFrontBuffer, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
            // One batch at a time: the front buffer is in flight until its answer comes back.
            isWaitingForResponse = true;
            NetworkManager.POST<GenericResponse>(NetworkManager.NetworkEndpoints.Events(), NetworkManager.APITokenType.Session_Token, data, 3, OnLogEventStreamComplete);
        }
    }
}
