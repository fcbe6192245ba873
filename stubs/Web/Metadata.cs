// Replacement for the maker's web framework (Calrevel.Web.Metadata): per-field display and input
// rules of a form, and the validation of a filled form against them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Calrevel.Web;

namespace Calrevel.Web.Metadata
{
    public class InputFieldMetadata
    {
        public bool IsDisplayed { get; set; }
        public bool IsRequired { get; set; }
        public string LabelText { get; set; }
        public int? MaxLength { get; set; }
        public bool IsNumeric { get; set; }
        public bool IsEmail { get; set; }
        public string Regex { get; set; }
        public string RegexMessage { get; set; }
        public bool MustBeTrue { get; set; }
        public string MustBeTrueMessage { get; set; }
        public DateTime? MinDate { get; set; }
        public DateTime? MaxDate { get; set; }
        public string DateFormat { get; set; }
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }
        public IEnumerable<string> FieldValueOptions { get; set; }
    }

    /// <summary>
    /// The fields of T in the order they were added, each with its input rules.
    /// </summary>
    public class FieldMetadata<T> : IEnumerable<KeyValuePair<string, InputFieldMetadata>>
    {
        private readonly List<Tuple<string, Func<T, object>, InputFieldMetadata>> _fields = new List<Tuple<string, Func<T, object>, InputFieldMetadata>>();

        public FieldMetadata<T> Add<TProperty>(Expression<Func<T, TProperty>> property, InputFieldMetadata metadata)
        {
            var getter = property.Compile();
            _fields.Add(Tuple.Create(((MemberExpression)property.Body).Member.Name, (Func<T, object>)(x => getter(x)), metadata));
            return this;
        }

        /// <summary>
        /// Checks each displayed field of the value; the result's error lists one message a broken
        /// rule, and is null when every rule holds.
        /// </summary>
        public ValidationResult<IEnumerable<string>> Validate(T value)
        {
            var errors = new List<string>();
            foreach (var field in _fields.Where(f => f.Item3.IsDisplayed))
            {
                var metadata = field.Item3;
                var fieldValue = field.Item2(value);
                var text = fieldValue == null ? null : Convert.ToString(fieldValue, CultureInfo.InvariantCulture);

                if (metadata.MustBeTrue && !(fieldValue is bool && (bool)fieldValue))
                {
                    errors.Add(metadata.MustBeTrueMessage ?? metadata.LabelText);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(text))
                {
                    if (metadata.IsRequired)
                    {
                        errors.Add(string.Format("{0} is required", metadata.LabelText));
                    }

                    continue;
                }

                if (metadata.MaxLength.HasValue && text.Length > metadata.MaxLength.Value)
                {
                    errors.Add(string.Format("{0} is longer than {1} characters", metadata.LabelText, metadata.MaxLength.Value));
                }

                if (metadata.IsNumeric && !text.All(char.IsDigit))
                {
                    errors.Add(string.Format("{0} must be a number", metadata.LabelText));
                }

                if (metadata.IsEmail && !System.Text.RegularExpressions.Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                {
                    errors.Add(string.Format("{0} is not an e-mail address", metadata.LabelText));
                }

                if (metadata.Regex != null && !System.Text.RegularExpressions.Regex.IsMatch(text, "^(?:" + metadata.Regex + ")$"))
                {
                    errors.Add(metadata.RegexMessage ?? metadata.LabelText);
                }

                if (fieldValue is DateTime && ((metadata.MinDate.HasValue && (DateTime)fieldValue < metadata.MinDate.Value)
                    || (metadata.MaxDate.HasValue && (DateTime)fieldValue > metadata.MaxDate.Value)))
                {
                    errors.Add(string.Format("{0} is out of range", metadata.LabelText));
                }

                if (fieldValue is int && ((metadata.MinValue.HasValue && (int)fieldValue < metadata.MinValue.Value)
                    || (metadata.MaxValue.HasValue && (int)fieldValue > metadata.MaxValue.Value)))
                {
                    errors.Add(string.Format("{0} is out of range", metadata.LabelText));
                }

                if (metadata.FieldValueOptions != null && metadata.FieldValueOptions.Any() && !metadata.FieldValueOptions.Contains(text))
                {
                    errors.Add(string.Format("{0} is not one of the allowed values", metadata.LabelText));
                }
            }

            return new ValidationResult<IEnumerable<string>> { ValidationError = errors.Any() ? errors : null };
        }

        public IEnumerator<KeyValuePair<string, InputFieldMetadata>> GetEnumerator()
        {
            return _fields.Select(f => new KeyValuePair<string, InputFieldMetadata>(f.Item1, f.Item3)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
