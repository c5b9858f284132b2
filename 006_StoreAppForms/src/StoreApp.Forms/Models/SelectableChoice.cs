/*
 * Pairs a value with a reactive IsSelected flag so a list of options can be bound and toggled in
 * the UI, while equality and hashing look only at the wrapped value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace StoreApp.Forms.Models
{
    public sealed class SelectableChoice<T> : ReactiveObject, IEquatable<SelectableChoice<T>>
    {
        public T Data { get; }
        /// <summary>
        /// [Reactive] has Fody weave change notification into the setter, so bindings observe
        /// selection changes.
        /// </summary>
        [Reactive] public bool IsSelected { get; set; }

        /// <summary>
        /// Data becomes default(T), which is null for reference types, and nothing starts selected.
        /// </summary>
        public SelectableChoice() : this(default, false)
        {
        }
        public SelectableChoice(T data) : this(data, false)
        {
        }
        public SelectableChoice(T data, bool initialSelection)
        {
            Data = data;
            IsSelected = initialSelection;
        }

        #region Equality
        
        /// <summary>
        /// Selection state is ignored, so two choices with equal Data but different IsSelected
        /// compare equal.
        /// </summary>
        private bool EqualsInner([NotNull] SelectableChoice<T> other)
        {
            return System.Collections.Generic.EqualityComparer<T>.Default.Equals(Data, other.Data);
        }

        public override bool Equals(object? other)
        {
            if (ReferenceEquals(this, other))
                return true;

            return other is SelectableChoice<T> v && EqualsInner(v);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            // A null Data hashes as 0. Otherwise the hash uses the same default comparer as
            // EqualsInner, keeping hashing consistent with equality.
            hashCode.Add(Data == null ? 0 : System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(Data));            
            return hashCode.ToHashCode();
        }

        public static bool operator ==([AllowNull] SelectableChoice<T> left, [AllowNull] SelectableChoice<T> right)
        {
            return Equals(left, right);
        }

        public static bool operator !=([AllowNull] SelectableChoice<T> left, [AllowNull] SelectableChoice<T> right)
        {
            return !Equals(left, right);
        }
        
        public bool Equals(SelectableChoice<T>? other)
        {
            return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
        }

        #endregion
    }
}
