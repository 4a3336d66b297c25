/*
 * Chooses among three Russian noun forms for a count, and can prefix the count itself.
 */
namespace ConfigurationEditor.Infrastructure.Details.Helpers;

/// <summary>
/// Русские формы множественного числа.
/// </summary>
public static class PluralHelper
{
    public static string GetPluralForm(int count, string nominativeSingular, string genitiveSingular, string genitivePlural)
    {
        // Only the last two digits matter. 21 gives the nominative singular; 12 and 111 fall in
        // 11–19 and give the genitive plural; 22 gives the genitive singular; 0 and 5 give the
        // genitive plural. Math.Abs throws OverflowException for int.MinValue.
        var lastTwoDigits = Math.Abs(count) % 100;
        var lastDigit = lastTwoDigits % 10;

        if (lastTwoDigits >= 11 && lastTwoDigits <= 19)
            return genitivePlural;

        return lastDigit switch
        {
            1 => nominativeSingular,
            2 or 3 or 4 => genitiveSingular,
            _ => genitivePlural
        };
    }

    public static string FormatPlural(int count, string nominativeSingular, string genitiveSingular, string genitivePlural)
    {
        var form = GetPluralForm(count, nominativeSingular, genitiveSingular, genitivePlural);
        // The count keeps its sign, so -21 prints as "-21" followed by the nominative singular.
        return $"{count} {form}";
    }
}
