/*
 * Sends queued log messages to one host and port over a single TCP connection, writing each
 * message's raw bytes in turn. Run pulls messages from the shared LogstashLogger queue until it
 * returns null, then closes the connection. After each write it sleeps, and the pause grows by a
 * fixed factor. If anything throws, the error text is kept in ErrorMessage and the message being
 * sent is put back on the queue.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class LogstashLoggerTask
{
    private string hostname;

    public string ErrorMessage { get; private set; }

    /// <summary>
    /// Changed by Run after every write, so the longer delay carries over into later Run calls on
    /// the same instance.
    /// </summary>
    private int intervalMilliseconds;
    private float intervalMultiple;

    private int port;
    private LogstashLogger logger;

    public LogstashLoggerTask(string hostname, int port, int initialMessageIntervalMilliseconds, float messageIntervalMultiple, LogstashLogger logstashLogger)
    {
        this.hostname = hostname;
        this.port = port;
        this.intervalMilliseconds = initialMessageIntervalMilliseconds; ;
        this.intervalMultiple = messageIntervalMultiple;
        this.logger = logstashLogger;
    }

    public void Run()
    {
        Debug.Log("LoggerTask Run");
        // Declared outside the try so the catch block can tell whether a message was in flight.
        byte[] messageBytes = null;

        try
        {
            TcpClient client = new TcpClient();

            Debug.Log(DateTime.UtcNow.ToString("O") + " LogstashLoggerTask: Connecting to " + hostname + ":" + port);
            client.Connect(hostname, port);
            Debug.Log(DateTime.UtcNow.ToString("O") + " LogstashLoggerTask: Connected to " + hostname + ":" + port + " " + client);

            // Used only to tell connections apart in the log lines.
            string clientId = client.GetHashCode().ToString("x");

            using (NetworkStream stream = client.GetStream())
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(stream))
                {
                    while (true)
                    {
                        messageBytes = logger.DequeueMessageBytes();
                        if (messageBytes == null)
                        {
                            break;
                        }
                        int length = messageBytes.Length;
                        Debug.Log(DateTime.UtcNow.ToString("O") + " LogstashLoggerTask: Writing " + length + " bytes on " + clientId + " to " + hostname + ":" + port);
                        // Writes the array as is, with no length prefix, so the receiver must find
                        // message boundaries from the bytes themselves.
                        binaryWriter.Write(messageBytes);
                        binaryWriter.Flush();
                        // Cleared so a failure during the sleep or the next dequeue doesn't
                        // requeue a message that was already written.
                        messageBytes = null; // This message is sent
                        Debug.Log(DateTime.UtcNow.ToString("O") + " LogstashLoggerTask: Wrote " + length + " bytes on " + clientId + " to " + hostname + ":" + port + " throttling for " + intervalMilliseconds + "ms");
                        Thread.Sleep(intervalMilliseconds);
                        // With 100 ms and a multiple of 1.5, the pauses go 100, 150, 225, 338 ms.
                        intervalMilliseconds = Mathf.CeilToInt(intervalMultiple * intervalMilliseconds);
                    }


                    binaryWriter.Close();
                }
            }

            client.Close();

            Debug.Log(DateTime.UtcNow.ToString("O") + " LogstashLoggerTask: Connection " + clientId + " closed");
        }
        catch (Exception e)
        {
            ErrorMessage = "Error writing to logstash: " + e;
            Debug.Log(DateTime.UtcNow.ToString("O") + " " + ErrorMessage);

            // Assume this message wasn't sent
            if (messageBytes != null)
            {
                // Returned to the queue so a later Run can send it again.
                logger.EnqueueMessageBytes(messageBytes);
            }
        }
    }
}
