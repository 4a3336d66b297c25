/*
 * Tests the validation service's checks for IP addresses, subnet masks and bounded integers,
 * reading each result's success flag and messages.
 */
using ConfigurationEditor.Application.Services;

namespace ConfigurationEditor.Tests;

public class ValidationServiceTests
{
    private readonly ValidationService _service = new();

    [Theory]
    [InlineData("192.168.0.10", true)]
    [InlineData("10.1", false)]
    [InlineData("256.1.1.1", false)]
    [InlineData("", false)]
    public void AnIpAddressIsFourNumbersUpTo255(string value, bool valid)
        => Assert.Equal(valid, _service.ValidateIpAddress(value, "IP-адрес").IsSuccess);

    /// <summary>
    /// Contiguous ones then zeros pass, even all ones; a zero byte before a 255 fails.
    /// </summary>
    [Theory]
    [InlineData("255.255.255.0", true)]
    [InlineData("255.255.255.255", true)]
    [InlineData("255.0.255.0", false)]
    [InlineData("255.255", false)]
    public void ASubnetMaskIsOnesFollowedByZeros(string value, bool valid)
        => Assert.Equal(valid, _service.ValidateSubnetMask(value, "Маска подсети").IsSuccess);

    [Fact]
    public void AnIntegerOutsideItsRangeOrNotANumberFailsNamingTheField()
    {
        // Both bounds count as in range: 65535 passes for 1..65535, while 0 fails.
        Assert.True(_service.ValidateIntegerValue("65535", 1, 65535, "Порт").IsSuccess);

        var outOfRange = _service.ValidateIntegerValue("0", 1, 65535, "Порт");
        // The letter makes this unparseable, a failure whose help text must differ from the range
        // one.
        var notANumber = _service.ValidateIntegerValue("5o2", 1, 65535, "Порт");

        Assert.False(outOfRange.IsSuccess || notANumber.IsSuccess);
        Assert.Contains("«Порт»", outOfRange.ErrorMessage);
        Assert.Contains("1..65535", outOfRange.HelpMessage);
        Assert.NotEqual(outOfRange.HelpMessage, notANumber.HelpMessage);
    }
}
