using Logstash;
using UnityEngine;

/// <summary>
/// Sets the game going as the engine's player would: registers the scenes and the prefabs the code
/// loads by name (built in code from the game's real classes), starts the service stand-ins that the
/// game reaches over a network and points the game's settings at them. The start and the tests both
/// begin here.
/// </summary>
public static class Boot
{
    /// <summary> The log-server stand-in the game's telemetry is sent to. </summary>
    public static LogstashReceiver logServer;

    /// <summary> A clean world with every scene and prefab registered and the services running. </summary>
    public static void Prepare()
    {
        EngineHost.Reset();
        Prefabs.Register();
        SplashScene.Register();
        MenuScene.Register();
        MatchScenes.Register();
        AnimationEvents.Install();
        StartServices();
    }

    static void StartServices()
    {
        if (logServer == null)
        {
            logServer = new LogstashReceiver();
            logServer.Start(0);
        }
        LogstashLogger.ServerHostname = "127.0.0.1";
        LogstashLogger.ServerPort = logServer.Port;
        // The app store's real-money products the billing SDK lists (it still answers unpaid).
        foreach (var (id, price) in new[] { ("GemPack_Small", "0.99"), ("GemPack_Medium", "4.99"), ("GemPack_Large", "9.99") })
            Yodo1U3dPayment.hostProducts.Add(new Yodo1U3dProductData { ProductId = id, Price = price });
    }
}
