/*
 * Checks that the plural form follows the last digits: 21 takes the first form, -3 the second form
 * despite its sign, and 112 and 25 the third.
 */
using ConfigurationEditor.Infrastructure.Details.Helpers;

namespace ConfigurationEditor.Tests;

public class PluralHelperTests
{
    [Theory]
    [InlineData(21, "21 устройство")]
    [InlineData(-3, "-3 устройства")]
    [InlineData(112, "112 устройств")]
    [InlineData(25, "25 устройств")]
    public void FormatPlural_PicksTheRussianFormFromTheLastDigits(int count, string expected)
        => Assert.Equal(expected, PluralHelper.FormatPlural(count, "устройство", "устройства", "устройств"));
}
