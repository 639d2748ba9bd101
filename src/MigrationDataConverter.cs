/*
 * Four read-only Json.NET converters turn saved task collections into simpler shapes. Three of
 * them read an array whose items are either plain strings or objects and return a flat list of
 * strings taken from a nested TaskID.Key. They differ only in where TaskID sits: under Value,
 * under Key, or directly on the item. The fourth reads completion records into a dictionary from
 * task key to subtask count, and hands each record's stars and high score to the migration manager
 * singleton. CanWrite is false and CanConvert accepts every type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Converter for TaskModel dictionary
/// <summary>
public class TaskSubtaskConverter : Newtonsoft.Json.JsonConverter
{
	public TaskSubtaskConverter()
	{
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		// Json.NET skips a converter for writing when CanWrite is false, so this throw is reached
		// only by a direct call.
		throw new NotSupportedException("CustomCreationConverter should only be used while deserializing.");
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		// A JSON null gives a null list, not an empty one.
		if (reader.TokenType == JsonToken.Null)
			return null;

		var ret = new List<string>();
		var load = new List<object>();
		// For object-typed elements, Json.NET returns JSON strings as string and JSON objects as
		// JObject, which is what the branch below tells apart.
		serializer.Populate(reader, load);
		foreach(var element in load)
		{
			// Strings pass through unchanged, so a list that is already flat reads back as it is.
			if (element is string)
			{
				ret.Add(element as string);
			}
			else
			{
				var el = element as JObject;
				// Example: {"Value":{"TaskID":{"Key":"3"}}} yields "3".
				var innerEl = el["Value"];
				var taskId = innerEl["TaskID"];
				var outputStr = string.Format("{0}", taskId["Key"]);
				ret.Add(outputStr);
			}
		}

		return ret;
	}

	public override bool CanConvert(Type objectType)
	{
		return true;
	}

	public override bool CanWrite
	{
		get { return false; }
	}
}

/// <summary>
/// Converter for PendingCompletedTaskUIModel dictionary
/// <summary>
public class PendingCompletedTaskUIModelConverter : Newtonsoft.Json.JsonConverter
{
	public PendingCompletedTaskUIModelConverter()
	{
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException("CustomCreationConverter should only be used while deserializing.");
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null)
			return null;

		var ret = new List<string>();
		var load = new List<object>();
		serializer.Populate(reader, load);
		foreach(var element in load)
		{
			if (element is string)
			{
				ret.Add(element as string);
			}
			else
			{
				var el = element as JObject;
				// The TaskID is nested under "Key" here, so {"Key":{"TaskID":{"Key":"3"}}} yields
				// "3".
				var innerEl = el["Key"];
				var taskId = innerEl["TaskID"];
				var outputStr = string.Format("{0}", taskId["Key"]);
				ret.Add(outputStr);
			}
		}

		return ret;
	}

	public override bool CanConvert(Type objectType)
	{
		return true;
	}

	public override bool CanWrite
	{
		get { return false; }
	}
}

/// <summary>
/// Converter for TaskModel dictionary
/// <summary>
public class TaskModelConverter : Newtonsoft.Json.JsonConverter
{
	public TaskModelConverter()
	{
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException("CustomCreationConverter should only be used while deserializing.");
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null)
			return null;

		var ret = new List<string>();
		var load = new List<object>();
		serializer.Populate(reader, load);
		foreach(var element in load)
		{
			if (element is string)
			{
				ret.Add(element as string);
			}
			else
			{
				var el = element as JObject;
				// The TaskID is read straight off the item, so {"TaskID":{"Key":"3"}} yields "3".
				var taskId = el["TaskID"];
				var outputStr = string.Format("{0}", taskId["Key"]);
				ret.Add(outputStr);
			}
		}

		return ret;
	}

	public override bool CanConvert(Type objectType)
	{
		return true;
	}

	public override bool CanWrite
	{
		get { return false; }
	}
}

/// <summary>
/// Converter for TaskCompleteModel dictionary
/// <summary>
public class TaskCompleteModelConverter : Newtonsoft.Json.JsonConverter
{
	public TaskCompleteModelConverter()
	{
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException("CustomCreationConverter should only be used while deserializing.");
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null)
			return null;

		var ret = new Dictionary<string, int>();
		// An array holds completion records. Any other token is populated straight into the
		// dictionary, with no score migration.
		if(reader.TokenType == JsonToken.StartArray)
		{
			var load = new List<object>();
			serializer.Populate(reader, load);
			foreach(var element in load)
			{
				var el = element as JObject;
				var taskId = el["TaskID"];
				var subtaskId = el["SubTaskID"];
				var highScore = el["HighScore"];
				var stars = el["Stars"];
				// Builds the "task.subtask" key from both Key fields; TaskID.Key "4" and
				// SubTaskID.Key "2" give "4.2".
				var outputStr = string.Format("{0}.{1}", taskId["Key"], subtaskId["Key"]);
				// Stores the SubTask index plus one, so SubTask 2 stores 3. A later record for the
				// same task overwrites an earlier one, so the last record in the array wins.
				ret[(string)taskId["Key"]] = (int)subtaskId["SubTask"] + 1;
				// Runs during deserialization, once per record, and passes the "task.subtask" key
				// with its stars and high score to the migration manager.
				Mitosis.BaseManager<Mitosis.MiderelSaveDataMigrationManager>.Instance.MigrateScore(outputStr, stars.ToObject<int>(), highScore.ToObject<int>());
			}
		}
		else
		{
			serializer.Populate(reader, ret);
		}

		return ret;
	}

	public override bool CanConvert(Type objectType)
	{
		return true;
	}

	public override bool CanWrite
	{
		get { return false; }
	}
}
