// Stand-in for the ReactiveUI.Validation package: validation states and their texts.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI.Validation.Collections;

namespace ReactiveUI.Validation.Collections
{
    public interface IValidationText : IEnumerable<string>
    {
        int Count { get; }

        string ToSingleLine(string separator = ",");
    }

    public sealed class ValidationText : IValidationText
    {
        public static readonly IValidationText Empty = new ValidationText(new string[0]);

        private readonly string[] _texts;

        private ValidationText(string[] texts) => _texts = texts;

        /// <summary>Holds the given texts; <see langword="null"/> gives <see cref="Empty"/>.</summary>
        public static IValidationText Create(IEnumerable<string> texts) =>
            texts is null ? Empty : new ValidationText(texts.ToArray());

        public static IValidationText Create(string text) =>
            text is null ? Empty : new ValidationText(new[] { text });

        public int Count => _texts.Length;

        public string ToSingleLine(string separator = ",") => string.Join(separator, _texts);

        public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)_texts).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace ReactiveUI.Validation.States
{
    public interface IValidationState
    {
        bool IsValid { get; }

        IValidationText Text { get; }
    }

    public class ValidationState : IValidationState
    {
        public static readonly IValidationState Valid = new ValidationState(true, ValidationText.Empty);

        public ValidationState(bool isValid, string text)
            : this(isValid, string.IsNullOrEmpty(text) ? ValidationText.Empty : ValidationText.Create(text))
        {
        }

        public ValidationState(bool isValid, IValidationText text)
        {
            IsValid = isValid;
            Text = text ?? ValidationText.Empty;
        }

        public bool IsValid { get; }

        public IValidationText Text { get; }
    }
}

namespace ReactiveUI.Validation.Formatters.Abstractions
{
    public interface IValidationTextFormatter<out TOut>
    {
        TOut Format(IValidationText validationText);
    }
}
