/*
 * Queues UTF-8 JSON lines built from the LogStashData snapshot and sends them from a background
 * thread driven by a coroutine. ReportLog refreshes and serializes the snapshot, adds it to a
 * size-capped queue, then starts the sending loop if none is running. That loop keeps starting
 * LogstashLoggerTask threads, which receive this logger, until the queue is empty, and it pauses
 * after an attempt that reports an error.
 */
using UnityEngine;
using System;
using Warrior;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

public class LogstashLogger
{
    public static int ServerPort = 9999;
    public static string ServerHostname = "logs.example";


    private static LogstashLogger _instance;
    public static LogstashLogger Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LogstashLogger();
            }

            return _instance;
        }
    }

    private LogstashLoggerTask task;
    private Queue<byte[]> queuedMessages = new Queue<byte[]>();
    private int logstashMaximumQueueSizeKB = 1024;
    private int logstashMessageThrottleInitial = 10;
    private int logstashMessageThrottleMultiple = 10;
    private int logstashSendErrorWaitTime = 10;

    public LogstashLogger()
    {

    }

    internal bool AnyMessagesToSend()
    {
        bool _result = false;
        // The queue is locked on every access because it is shared with the worker thread that
        // receives this logger.
        lock (queuedMessages)
        {
            _result = queuedMessages.Count > 0;
        }
        return _result;
    }

    internal byte[] DequeueMessageBytes()
    {
        byte[] messageBytes = null;
        lock (queuedMessages)
        {
            if (queuedMessages.Count > 0)
            {
                messageBytes = queuedMessages.Dequeue();
            }
            else
            {
                messageBytes = null;
            }
        }
        return messageBytes;
    }

    internal void EnqueueMessageBytes(byte[] data)
    {
        Debug.Log("EnqueueMessageBytes");
        bool queue = false;
        long bytesQueued = 0;
        // Adds up the bytes already queued plus the new message, and accepts the message only if
        // the total stays below 1024 KB (1,048,576 bytes). Example: 1,048,000 bytes queued plus
        // 1,000 new totals 1,049,000, so the message is dropped and reported on the error stream.
        lock (queuedMessages)
        {
            foreach (var queuedMessageBytes in queuedMessages)
            {
                if (queuedMessageBytes != null)
                {
                    bytesQueued += queuedMessageBytes.LongLength;
                }
            }
            bytesQueued += data.LongLength;
            queue = (bytesQueued < (logstashMaximumQueueSizeKB * 1024));
            if (queue)
            {
                queuedMessages.Enqueue(data);
            }
        }
        if (!queue)
        {
            Console.Error.WriteLine("LogstashLogger: Dropping " + data.LongLength + " bytes message because too much (" + bytesQueued + " bytes) would be queued");
        }
    }

    public void ReportLog(int _result5v5, int _rankFFA, PlayerController controller)
    {
        LogStashData.Instance.RefreshData(_result5v5, _rankFFA, controller);
        string _logData = JsonUtility.ToJson(LogStashData.Instance);
        Debug.Log("ReportLog:" + _logData);
        byte[] messageBytes = ConvertMessageToBytes(_logData);
        if (messageBytes != null)
        {
            EnqueueMessageBytes(messageBytes);
        }
        TrySend();
    }

    private static byte[] ConvertMessageToBytes(string jsonFields)
    {
        byte[] bytes = null;
        try
        {
            // A trailing newline ends each JSON object, so every message is one line of text.
            bytes = Encoding.UTF8.GetBytes(jsonFields + "\n");
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to serialize log message: " + e);
        }
        return bytes;
    }

    private void TrySend()
    {
        // Starts the loop only when no task exists; StartCoroutine runs LoggerTask up to its first
        // yield at once, so task is already set before the next report arrives.
        if (task == null)
        {
            PlayfabManager.instance.StartCoroutine(LoggerTask());
        }
    }

    private IEnumerator LoggerTask()
    {
        Debug.Log("LoggerTask");
        while (AnyMessagesToSend())
        {
            task = new LogstashLoggerTask(ServerHostname, ServerPort, logstashMessageThrottleInitial, logstashMessageThrottleMultiple, this);
            Thread thread = new Thread(task.Run);
            thread.Start();
            while (thread.IsAlive)
            {
                yield return new WaitForSeconds(0.25f);
            }
            // When the task reports an error, the loop waits logstashSendErrorWaitTime seconds, 10
            // by default, before retrying with a fresh task.
            if (!string.IsNullOrEmpty(task.ErrorMessage))
            {
                yield return new WaitForSeconds(logstashSendErrorWaitTime);
            }
        }
        // Clearing task lets the next TrySend start a new loop.
        task = null;
    }
}
