using System.Globalization;
using Xunit;

/// <summary>
/// The rules the title-data tables rest on, through the game's own readers: a header row first
/// (except the key/value tables), Windows line ends read like Unix ones, one row a level.
/// </summary>
public class TableReaderTests
{
    [Fact]
    public void HeaderRowIsSkippedCrLfIsReadAndEachRowIsOneLevel()
    {
        CounterAbilityStats.ReadStatsFromString("Level\tCooldown\tDuration\tStunDuration\tDamage\r\n1\t12\t1\t1\t15\r\n2\t11.5\t1.1\t1.2\t16\r\n\r\n");
        Assert.Equal(2, CounterAbilityStats.allStats.Length);
        Assert.Equal(11.5f, CounterAbilityStats.GetCooldown(2));
        Assert.Equal(16f, CounterAbilityStats.GetDamage(2));

        // Split on '\n' only: the '\r' left on the last column must still read as a number.
        OutOfGameXPStats.ReadFromString("Level\tXP\tGemReward\tcoinReward\tChestType\r\n1\t100\t0\t60\t-1\r\n2\t150\t5\t70\t1\r\n");
        Assert.Equal(2, OutOfGameXPStats.GetMaxOOGPlayerLevel());
        Assert.Equal(150, OutOfGameXPStats.GetXPToLevel(2));
        Assert.Null(OutOfGameXPStats.GetChestRewardTypeForLevel(1));
        Assert.Equal(ChestTypes.Epic, OutOfGameXPStats.GetChestRewardTypeForLevel(2));

        // Key/value tables have no header: the first line is a value.
        Variables.ReadFromString("StartingElo\t1000\r\nPipXP\t5");
        Assert.Equal(1000, Variables.GetInt("StartingElo"));
        Assert.Equal(5, Variables.GetInt("PipXP"));
    }

    [Fact]
    public void FractionsReadTheSameOnADeviceWithACommaDecimalSeparator()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            MedalTypesStats.ReadFromString("MedalId\tMedalType\tValue1\tValue2\tXPReward\tImageResourcesPath\nComeback\tKillAfterDeathsInARow\t2.5\t0\t30\tMedal_Comeback");
            Assert.Equal(2.5f, MedalTypesStats.statsById["Comeback"].Value1);
            WinrateEloMultiplierStats.ReadFromString("Winrate\tMultiplier\n0\t0.5\n100\t1.5");
            Assert.Equal(0.5f, WinrateEloMultiplierStats.GetEloMultiplier(0f));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
