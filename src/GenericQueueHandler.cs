/*
 * A queue that is saved to a file and handles items one at a time through a supplied callback. The
 * constructor loads the queue from its file. Add enqueues an item and starts processing. ProcessQ
 * passes the head item to the callback, and the callback must report back through QItemProcessed.
 * A success removes the head and moves on to the next item. SaveToDisk writes the whole queue as
 * JSON to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;
public class GenericQueueHandler<T> where T : class
{
	private Queue<T> _q;
	private bool _qIsRunning;
	private T _currentItem;
	private Action<T> _processQItemFunc;
	private string _qName;
	/// <summary>
	/// The queue name sets the file name, which is queueName.vir in the persistent data path.
	/// </summary>
	public GenericQueueHandler(string queueName, Action<T> processQItemFunc)
	{
		this._qName = queueName;
		this._processQItemFunc = processQItemFunc;
		this.LoadFromDisk();
	}
	public void Add(T newObject)
	{
		// When 500 or more items are waiting, the new item is not queued. The call only restarts
		// processing.
		if (this._q.Count >= 500)
		{
			this.ProcessQ();
			return;
		}
		this._q.Enqueue(newObject);
		this.ProcessQ();
	}
	private void ProcessQ()
	{
		// Only one item is processed at a time. The flag stays set until QItemProcessed clears it.
		if (this._qIsRunning)
		{
			return;
		}
		if (this._q.Count == 0)
		{
			ConsoleLog.instance.AddMessage("GenericQueueHandler: queue is now empty.", false);
			this._qIsRunning = false;
			return;
		}
		ConsoleLog.instance.AddMessage("GenericQueueHandler: processing item.", false);
		this._qIsRunning = true;
		// The item is only peeked, so it stays at the head until it succeeds.
		this._currentItem = this._q.Peek();
		this._processQItemFunc(this._currentItem);
	}
	public void QItemProcessed(bool success, T queueItem)
	{
		ConsoleLog.instance.AddMessage("GenericQueueHandler: processed item. status(" + success + ") item(" + queueItem.ToString() + ")", false);
		if (success)
		{
			if (this._q.Peek() != queueItem)
			{
				ConsoleLog.instance.AddMessageException("GenericQueueHandler: trying to mark an item as processed that isn't our current item. processedItem(" + queueItem.ToString() + ") currentItem(" + this._currentItem + ")");
			}
			// On success the head is removed even if it is not the reported item. The mismatch is
			// only logged.
			this._q.Dequeue();
			this._qIsRunning = false;
			this.ProcessQ();
		}
		else
		{
			// A failed item stays at the head. It is not retried until the next Add, or until a
			// later ProcessQ call.
			this._qIsRunning = false;
		}
	}
	public void SaveToDisk()
	{
		StreamWriter streamWriter = null;
		try
		{
			streamWriter = File.CreateText(Application.persistentDataPath + "/" + this._qName + ".vir");
			if (streamWriter == null)
			{
				ConsoleLog.instance.AddMessageError("WriteData() opening file for writing failed: " + Application.persistentDataPath + "/" + this._qName + ".vir");
			}
			streamWriter.Write(JsonWriter.Serialize(this._q));
			streamWriter.Close();
		}
		catch (IOException ex)
		{
			// A full disk is reported as a short storage error. Any other IO error uploads the log
			// dump and the first 200 characters of the exception.
			if (ex.ToString().Contains("Disk full"))
			{
				CDServer.instance.UploadUserError("saving_data", "device out of storage space", 0f);
			}
			else
			{
				ConsoleLog.instance.AddMessage(ex.ToString(), false);
				CDServer.instance.UploadLogDump(ConsoleLog.instance.GetLogDump(), true);
				CDServer.instance.UploadUserError("saving_data", ex.ToString().Substring(0, 200), 0f);
			}
		}
	}
	public void LoadFromDisk()
	{
		string filePath = Application.persistentDataPath + "/" + this._qName + ".vir";
		if (File.Exists(filePath))
		{
			StreamReader streamReader = new StreamReader(filePath);
			string json = streamReader.ReadToEnd();
			streamReader.Close();
			// An empty file, or the text "null", gives an empty queue. Contents that cannot be
			// parsed are logged and also give an empty queue.
			if (string.IsNullOrEmpty(json) || json == "null")
			{
				this._q = new Queue<T>();
			}
			else
			{
				T[] savedItems = JsonReader.Deserialize<T[]>(json);
				if (savedItems == null)
				{
					ConsoleLog.instance.AddMessageException("could not parse generic queue handler json: " + json);
					this._q = new Queue<T>();
				}
				else
				{
					this._q = new Queue<T>(savedItems);
					ConsoleLog.instance.AddMessage("loaded a generic queue from disk: " + this._qName + ", " + this._q.Count + " items.", false);
				}
			}
		}
		else
		{
			this._q = new Queue<T>();
		}
	}
}
