/*
 * Checks the start from the splash scene to the menu in two cases. A first start signs in
 * anonymously and loads the catalogue, currencies and stats. A wrong password keeps the player on
 * the login panel with an error. Expected counts and balances come from JSON files under
 * PlayFabHost.dataPath, not from numbers fixed in the test.
 */
using System;
using System.IO;
using System.Text.Json;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary> The start: splash, sign-in and the game's data, up to the menu. </summary>
public class BootTests : Game
{
    /// <summary>
    /// Reads and parses a whole file under PlayFabHost.dataPath and returns its root element. A
    /// missing or malformed file throws, which fails the test.
    /// </summary>
    static JsonElement Data(string a_file) => JsonDocument.Parse(File.ReadAllText(Path.Combine(PlayFabHost.dataPath, a_file))).RootElement;

    [Fact]
    public void FirstStartSignsInAsGuestAndOpensTheMenuWithTheDataLoaded()
    {
        var menu = ToMenu();

        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.MainMenu));
        Assert.Equal(PlayfabManager.PlayfabLoginType.ANONYMOUS, PlayfabManager.instance.loginType);
        Assert.Equal(1f, PlayfabManager.instance.loadPercent);
        // The expected count comes from catalog.json, so adding an item there needs no change
        // here. The display-name check then pins one known entry.
        Assert.Equal(Data("catalog.json").GetArrayLength(), PlayfabManager.instance.storedCatalogueData.Count);
        Assert.Equal("COUNTER", PlayfabManager.instance.GetCatalogItem("ABILITY_CounterUpgrade1").DisplayName);
        var currencies = Data("currencies.json");
        // For each currency type, finds the file entry whose CurrencyCode matches the type's code
        // and expects the balance to equal its InitialDeposit. A type with no matching entry in
        // the file goes unchecked.
        foreach (Inventory.CurrencyTypes type in Enum.GetValues(typeof(Inventory.CurrencyTypes)))
        {
            foreach (var currency in currencies.EnumerateArray())
                if (currency.GetProperty("CurrencyCode").GetString() == PlayfabManager.CurrencyTypeToString(type))
                    Assert.Equal(currency.GetProperty("InitialDeposit").GetInt32(), Inventory.currencies.Get(type));
        }
        Assert.Equal(1, PlayerProfile.GetStat(PlayerProfile.Stats.Level));
        Assert.Equal(7, MetaAbilitiesStats.sortedStats.Count);
    }

    [Fact]
    public void WrongPasswordShowsTheErrorOnTheLoginPanelAndOpensNoMenu()
    {
        // Gives an existing account the username and password that the test then mistypes.
        var account = PlayFabHost.accounts[PlayFabHost.CreateAccount("other device")];
        account.Username = "alice";
        account.Password = "secret1";

        SceneManager.LoadScene(SceneID.S_0_SPLASH_SCREEN);
        AtLoginPanel(SignIn("alice", "wrong"));
        EngineHost.RunSeconds(2f);

        var splash = SplashScene.last;
        Assert.Equal("Wrong username or password.", splash.error.text);
        Assert.True(splash.error.gameObject.activeInHierarchy && splash.guestButton.interactable);
        Assert.True(splash.panelManager.IsScreenEnabled(PanelID.AccountLogin));
        Assert.Equal("Splash", Scene);
        // The rejected sign-in leaves no user ID set.
        Assert.Null(PlayfabManager.instance.UserID);
        Assert.Contains(log, line => line.StartsWith("Warning: PlayFab sign-in failed"));
    }
}
