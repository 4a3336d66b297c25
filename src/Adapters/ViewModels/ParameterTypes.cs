/*
 * Supplies the concrete view models for ranged, date, time, numeric, stream and string parameters.
 * Ranged nodes check the prepared value in their IsValid override and store any failure text in
 * the shared _errorMessage field. ErrorMessage returns that field, so the message is current only
 * after IsValid has run. Numeric nodes first check the characters of the typed string, then parse
 * it as a decimal with the invariant culture and compare it with the parameter's minimum and
 * maximum. Date and time nodes convert the raw values with device converters, compare them through
 * the generic IsInRange, and format their range and default values for display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Details.Converters;
using System;
using System.Globalization;
using System.Linq;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    /// <summary>
    /// Base for parameters with an optional minimum and maximum, keeping the prepared value as a
    /// string. Its default IsValid accepts any decimal within the bounds and allows a comma as the
    /// separator.
    /// </summary>
    public class BaseRangedParameterNode<T>(T parameter) : ParameterBaseNode<T, string>(parameter) where T : RangedParameter
    {
        #region Properties & Indexes
        public string MinValue => _parameter.MinValue;
        public string MaxValue => _parameter.MaxValue;
        /// <summary>
        /// The range text comes from FormatRange, which the date and time nodes override so the
        /// bounds appear as formatted values.
        /// </summary>
        public override string Range => FormatRange(_parameter.MinValue, _parameter.MaxValue);

        /// <summary>
        /// Returns the field set by the last IsValid call instead of recomputing it, so a read
        /// before validation can give an old or null message.
        /// </summary>
        public override string ErrorMessage => _errorMessage;
        #endregion



        #region IsValid
        public override bool IsValid()
        {
            // Clearing the message first stops an earlier failure from lingering once the value is
            // valid or unprepared; an unprepared node always counts as valid.
            _errorMessage = null;
            if (!IsPrepared) return true;

            string input = PreparedValue as string;
            if (string.IsNullOrEmpty(input) || !TryParseDecimal(input, out decimal value))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            return CheckRange(value);
        }
        #endregion


        #region Shared Helpers
        /// <summary>
        /// A missing value fails, but a missing bound is ignored, and the bounds are inclusive. For
        /// example, value 5 with min null and max 3 fails, and with both bounds null it passes.
        /// </summary>
        protected static bool IsInRange<TValue>(TValue? value, TValue? min, TValue? max) where TValue : struct, IComparable<TValue>
        {
            if (!value.HasValue) return false;
            if (min.HasValue && value.Value.CompareTo(min.Value) < 0) return false;
            if (max.HasValue && value.Value.CompareTo(max.Value) > 0) return false;
            return true;
        }

        /// <summary>
        /// Accepts an optional leading minus, digits, and at most one dot that is not at either
        /// end. "-1.25" passes, while "-", ".5", "-.5", "5.", "1.2.3", "+1" and "1,5" fail.
        /// </summary>
        protected static bool IsValidFloatFormat(string input)
        {
            if (string.IsNullOrEmpty(input)) return false;

            int startIndex = input[0] == '-' ? 1 : 0;
            if (startIndex >= input.Length) return false;
            if (input[startIndex] == '.' || input[^1] == '.') return false;

            bool hasDecimalSeparator = false;
            bool hasDigits = false;

            for (int i = startIndex; i < input.Length; i++)
            {
                char c = input[i];
                if (c == '.')
                {
                    if (hasDecimalSeparator) return false;
                    hasDecimalSeparator = true;
                }
                else if (char.IsDigit(c))
                {
                    hasDigits = true;
                }
                else return false;
            }

            return hasDigits;
        }
        /// <summary>
        /// Accepts an optional leading minus followed only by digits: "-12" passes, while "-", "+5"
        /// and "1.0" fail.
        /// </summary>
        protected static bool IsValidSignedFormat(string input)
        {
            if (string.IsNullOrEmpty(input)) return false;

            int startIndex = input[0] == '-' ? 1 : 0;
            if (startIndex >= input.Length) return false;

            for (int i = startIndex; i < input.Length; i++)
            {
                if (!char.IsDigit(input[i])) return false;
            }

            return true;
        }
        /// <summary>
        /// Each bound is checked only when it is set and parses as a decimal, so a bound that can't
        /// be parsed is ignored. Both failures give the same out-of-range message, built from
        /// Range.
        /// </summary>
        protected bool CheckRange(decimal value)
        {
            if (_parameter.MinValue != null && TryParseDecimal(_parameter.MinValue, out decimal min))
                if (value < min)
                {
                    _errorMessage = string.Format(ValidationMessages.OutOfRange, Range);
                    return false;
                }

            if (_parameter.MaxValue != null && TryParseDecimal(_parameter.MaxValue, out decimal max))
                if (value > max)
                {
                    _errorMessage = string.Format(ValidationMessages.OutOfRange, Range);
                    return false;
                }

            return true;
        }
        /// <summary>
        /// Commas become dots before parsing, so "1,5" reads as 1.5. Only a leading sign and a
        /// decimal point are allowed, so thousands separators and exponents fail.
        /// </summary>
        protected static bool TryParseDecimal(string input, out decimal result) => decimal.TryParse(input.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result);
        #endregion
    }

    /// <summary>
    /// Dates that carry a time of day; a midnight time is shown as the date alone.
    /// </summary>
    public class DateTimeParameterNode(DateTimeParameter parameter) : BaseRangedParameterNode<DateTimeParameter>(parameter)
    {
        protected override string FormatRange(object min, object max)
        {
            string minText = FormatDateTime(min);
            string maxText = FormatDateTime(max);

            // If one bound is missing, its side of the range text is left blank, so only a maximum
            // gives " - " followed by it. With neither bound, the range is empty.
            return minText != null || maxText != null
                ? $"{minText} - {maxText}"
                : string.Empty;
        }

        public override object DefaultValue => FormatDateTime(_parameter.DefaultValue);

        private static string FormatDateTime(object raw)
        {
            DateTime? value = DeviceDateTimeConverter.Instance.Convert(
                raw, typeof(DateTime?), null, CultureInfo.InvariantCulture) as DateTime?;

            if (value == null) return null;

            return value.Value.TimeOfDay == TimeSpan.Zero
                ? value.Value.ToString("dd.MM.yyyy")
                : value.Value.ToString("dd.MM.yyyy, HH:mm:ss");
        }
        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            // Values come from the underlying parameter through the converter. A prepared value
            // the converter can't read becomes null, which IsInRange treats as a failure, and the
            // message then reports a format error rather than out of range.
            DateTime? current = ParseDateTime(_parameter.PreparedValue);
            DateTime? min = ParseDateTime(_parameter.MinValue);
            DateTime? max = ParseDateTime(_parameter.MaxValue);

            if (IsInRange(current, min, max)) return true;
            _errorMessage = current == null ? ValidationMessages.InvalidFormat : string.Format(ValidationMessages.OutOfRange, Range);
            return false;
        }
        private static DateTime? ParseDateTime(object raw) =>
            DeviceDateTimeConverter.Instance.Convert(
                raw, typeof(DateTime?), null, CultureInfo.InvariantCulture) as DateTime?;
    }

    /// <summary>
    /// Date-only parameters, with the time cut off both for display and for comparison.
    /// </summary>
    public class DateParameterNode(DateParameter parameter) : BaseRangedParameterNode<DateParameter>(parameter)
    {
        protected override string FormatRange(object min, object max)
        {
            string minText = FormatDate(min);
            string maxText = FormatDate(max);

            return minText != null || maxText != null
                ? $"{minText} - {maxText}"
                : string.Empty;
        }

        public override object DefaultValue => FormatDate(_parameter.DefaultValue);

        private static string FormatDate(object raw)
        {
            DateTime? value = DeviceDateTimeConverter.Instance.Convert(
                raw, typeof(DateTime?), null, CultureInfo.InvariantCulture) as DateTime?;

            return value?.ToString("dd.MM.yyyy");
        }

        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            DateTime? current = ParseDate(_parameter.PreparedValue);
            DateTime? min     = ParseDate(_parameter.MinValue);
            DateTime? max     = ParseDate(_parameter.MaxValue);

            if (IsInRange(current, min, max)) return true;
            _errorMessage = current == null ? ValidationMessages.InvalidFormat : string.Format(ValidationMessages.OutOfRange, Range);
            return false;
        }
        private static DateTime? ParseDate(object raw)
        {
            DateTime? value = DeviceDateTimeConverter.Instance.Convert(
                raw, typeof(DateTime?), null, CultureInfo.InvariantCulture) as DateTime?;

            // Truncating to the date makes a value on the same day as a bound compare equal to it,
            // whatever its time part.
            return value.HasValue
                ? (DateTime?)value.Value.Date
                : null;
        }
    }

    /// <summary>
    /// Time parameters are shown through TimeSpanDisplayConverter but parsed for validation with
    /// DeviceTimeSpanConverter, so display and comparison use separate conversions.
    /// </summary>
    public class TimeParameterNode(TimeParameter parameter) : BaseRangedParameterNode<TimeParameter>(parameter)
    {
        protected override string FormatRange(object min, object max)
        {
            string minText = FormatTimeSpan(min);
            string maxText = FormatTimeSpan(max);

            return minText != null || maxText != null
                ? $"{minText} - {maxText}"
                : string.Empty;
        }

        public override object DefaultValue => FormatTimeSpan(_parameter.DefaultValue);
        private static string FormatTimeSpan(object raw) =>
            TimeSpanDisplayConverter.Instance.Convert(
                raw, typeof(string), null, CultureInfo.InvariantCulture) as string;

        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            TimeSpan? current = ParseTimeSpan(_parameter.PreparedValue);
            TimeSpan? min = ParseTimeSpan(_parameter.MinValue);
            TimeSpan? max = ParseTimeSpan(_parameter.MaxValue);

            if (IsInRange(current, min, max)) return true;
            _errorMessage = current == null ? ValidationMessages.InvalidFormat : string.Format(ValidationMessages.OutOfRange, Range);
            return false;
        }
        private static TimeSpan? ParseTimeSpan(object raw) =>
            DeviceTimeSpanConverter.Instance.Convert(
                raw, typeof(TimeSpan?), null, CultureInfo.InvariantCulture) as TimeSpan?;
    }

    /// <summary>
    /// Decimal parameters whose number of fractional digits is capped by FixPointPosition.
    /// </summary>
    public class FloatFixPointParameterNode(FloatFixPointParameter parameter) : BaseRangedParameterNode<FloatFixPointParameter>(parameter)
    {
        #region IsValid
        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            string input = PreparedValue as string;
            // The character check runs before parsing, so a comma is rejected here even though
            // TryParseDecimal would accept it.
            if (string.IsNullOrEmpty(input) || !IsValidFloatFormat(input))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            // check for fix decimal places
            if (_parameter.FixPointPosition > 0)
            {
                // "12.345" gives dot index 2 and 6 - 2 - 1 = 3 fractional digits, which is rejected
                // when FixPointPosition is 2.
                int dotIndex = input.IndexOf('.');
                // An input without a dot has no fractional digits and always passes, and fewer
                // digits than FixPointPosition are allowed.
                if (dotIndex >= 0
                 && input.Length - dotIndex - 1 > _parameter.FixPointPosition)
                {
                    _errorMessage = ValidationMessages.InvalidFormat;
                    return false;
                }
            }

            // Parsing can still fail after the format check, for example when the number is too
            // large for decimal.
            if (!decimal.TryParse(input, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal value))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            return CheckRange(value);
        }
        #endregion
    }

    /// <summary>
    /// Decimal parameters with no digit limit, where input must use a dot rather than a comma.
    /// </summary>
    public class FloatParameterNode(FloatParameter parameter) : BaseRangedParameterNode<FloatParameter>(parameter)
    {
        #region IsValid
        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            string input = PreparedValue as string;
            if (string.IsNullOrEmpty(input) || !IsValidFloatFormat(input))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            if (!decimal.TryParse(input, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal value))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            return CheckRange(value);
        }
        #endregion
    }

    /// <summary>
    /// Whole-number parameters that may be negative.
    /// </summary>
    public class SignedParameterNode(SignedParameter parameter) : BaseRangedParameterNode<SignedParameter>(parameter)
    {
        #region IsValid
        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            string input = PreparedValue as string;
            if (string.IsNullOrEmpty(input) || !IsValidSignedFormat(input))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            // Parsing as decimal lets the value be compared with the string bounds through
            // CheckRange; a number too large for decimal fails here as a format error.
            if (!decimal.TryParse(input, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out decimal value))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            return CheckRange(value);
        }
        #endregion
    }

    /// <summary>
    /// Non-negative whole-number parameters, which also expose the parameter's desired view and its
    /// size in bytes from its Modbus info.
    /// </summary>
    public class UnsignedParameterNode(UnsignedParameter parameter) : BaseRangedParameterNode<UnsignedParameter>(parameter)
    {
        public string DesiredView => _parameter.DesiredView;
        public int SizeBytes => _parameter.ModbusInfo.SizeBytes;

        #region IsValid
        public override bool IsValid()
        {
            _errorMessage = null;
            if (!IsPrepared) return true;

            string input = PreparedValue as string;
            // Any sign, dot or other non-digit fails here, so "-1" is a format error rather than
            // out of range.
            if (string.IsNullOrEmpty(input) || !input.All(char.IsDigit))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            // NumberStyles.None allows digits only, matching the character check above.
            if (!decimal.TryParse(input, NumberStyles.None, CultureInfo.InvariantCulture, out decimal value))
            {
                _errorMessage = ValidationMessages.InvalidFormat;
                return false;
            }

            return CheckRange(value);
        }
        #endregion
    }

    /// <summary>
    /// The stream and string nodes add nothing to their base node.
    /// </summary>
    public class StreamParameterNode(StreamParameter parameter) : ParameterBaseNode<StreamParameter, string>(parameter)
    {
    }

    public class StringParameterNode(StringParameter parameter) : ParameterBaseNode<StringParameter, string>(parameter)
    {
    }
}
