using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class ConsoleLog : MonoBehaviour
{
    public static ConsoleLog instance;
    private Queue<string> _logs = new Queue<string>();
    private StringBuilder _sb = new StringBuilder();

    private const int MAX_MESSAGE_COUNT = 200;
    private const int MAX_DISPLAY_MESSAGES = 20;
    private const float MESSAGE_LIMETIME = 5f;
    private const string LOG_DIVIDER = "\n===================================================\n";

	void Awake ()
    {
        //add exception callback
        Application.RegisterLogCallback(HandleException);
        // The callback is registered before the duplicate check. HandleException goes through the
        // static instance, so it logs to the first instance either way.
        if (Application.isPlaying && instance != null)
        {
            gameObject.SetActive(false);
            return;
        }
        instance = this;
	}
	
	void Start ()
    {
        // Disabling only stops frame callbacks. AddMessage and GetLogDump keep working.
        this.enabled = false;
	}

    public void AddMessage(string msg, bool alsoLog = false)
    {
        if (alsoLog)
            Debug.Log(msg);

        _logs.Enqueue(msg);
        // Keeps the newest 200 messages.
        if (_logs.Count > MAX_MESSAGE_COUNT)
            _logs.Dequeue();
    }

    public string GetLogDump()
    {
        _sb.Length = 0;
        StringBuilder sbDebug = new StringBuilder();
        foreach (string s in _logs)
        {
            _sb.AppendLine(s);
        }
        //check size
        int byteSizePerChar = 2;
        int maxSize = 50000;
        // Counts 2 bytes per character. For example, 30000 characters is 60000 bytes, so the
        // oldest 5000 characters are removed.
        int logSize = _sb.Length * byteSizePerChar;
        sbDebug.AppendLine("\n\nlog dump size: " + logSize);
        if (logSize >= maxSize)
        {
            sbDebug.AppendLine("log dump was greater than maxSize: " + logSize);
            _sb.Remove(0, (logSize - maxSize) / byteSizePerChar);
            logSize = _sb.Length * byteSizePerChar;
            sbDebug.AppendLine("new size: " + logSize);
        }

        //insert the client info
        _sb.Insert(0, LOG_DIVIDER);
        _sb.Insert(0, HelperMethods.GetClientDebugInfo());
        _sb.Insert(0, LOG_DIVIDER);
        _sb.Insert(0, sbDebug.ToString());

        //return the final string
        return _sb.ToString();
    }

    public void AddMessageError(string msg)
    {
        Debug.LogError(msg);
        AddMessage(msg);
    }

    public void AddMessageException(string msg)
    {
        Debug.LogError(msg);
        AddMessage(msg);
    }

    void Display()
    {
        _sb.Length = 0;
        // Trims the shared queue to 20, which also drops those messages from later dumps.
        while (_logs.Count > MAX_DISPLAY_MESSAGES)
            _logs.Dequeue(); 
        foreach (string s in _logs)
        {
            _sb.AppendLine(s);
        }
    }

    IEnumerator UnloadNextMessage()
    {
        yield return new WaitForSeconds(MESSAGE_LIMETIME);
        if (_logs.Count > 0)
        {
            _logs.Dequeue();
            Display();
        }
        if (_logs.Count > 0)
            StartCoroutine(UnloadNextMessage());
    }

    /// <summary>
    /// This is a callback registered with application
    /// Each time an exception is thrown, Unity will call this to 
    /// see if anything should be logged locally and sent to the server
    /// in the exception log dump
    /// </summary>
    private void HandleException(string condition, string stackTrace, LogType type)
    {
        // Only exceptions trigger an upload. Errors and warnings are ignored here.
        if (type == LogType.Exception)
        {
            //build our complete exception message that we will send
            string msg = string.Format("\n{0}: {1}\n{2}\n", type, condition, stackTrace);
            ConsoleLog.instance.AddMessage(msg);

            //get the log dump
            msg = instance.GetLogDump();

            //upload the log to the server with error flag
            CDServer.instance.UploadLogDump(msg);
            CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.error, sub6 = condition, val = 1});
        }
    }
}
