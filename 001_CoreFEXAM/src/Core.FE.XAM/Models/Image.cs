/*
 * Serializable image reference that holds a code and an optional URL, plus a reactive IsValid flag
 * that is true when either value is not blank. Both constructors assign the properties first and
 * then wire IsValid, so the derived flag starts from those values. Equality and hashing compare
 * the two strings through EmptyStringEqualityComparer, and cloning goes through the copy
 * constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Core.Utilities;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Core.Utilities.Comparers;

namespace Core.FE.XAM.Models;

[DataContract]
public sealed class Image : ReactiveObject, IEquatable<Image>, ICloneable
{
  /// <summary>
  /// Assigned in SetUpCalculatedProperties, which both constructors call, and read by IsValid.
  /// </summary>
  private ObservableAsPropertyHelper<bool> _isValidOaph;

  [IgnoreDataMember]
  [JsonIgnore]
  public bool IsValid => _isValidOaph.Value;

  [DataMember(
    Name = "image_code")]
  [JsonProperty("image_code")]
  [Reactive]
  public string ImageCode
  {
    [return: NotNull]
    get;
    [param: DisallowNull]
    set;
  }

  [DataMember(
   Name = "url")]
  [JsonProperty("url")]
  [Reactive]
  public string? Url
  {
    [return: MaybeNull]
    get;
    [param: AllowNull]
    set;
  }

  [JsonConstructor]
  public Image(
    [DisallowNull] string imageCode,
    [AllowNull] string url)
  {
    ImageCode = imageCode;

    Url = url;

    SetUpCalculatedProperties();
  }

  public Image(
    [DisallowNull] Image image)
  {
    if (image is null)
    {
      throw new ArgumentNullException(nameof(image));
    }

    ImageCode = image.ImageCode;

    Url = image.Url;

    SetUpCalculatedProperties();
  }

  public Image Clone() => new(this);

  [MemberNotNull(nameof(_isValidOaph))]
  private void SetUpCalculatedProperties()
  {
    // For example, code "  " with Url "a.png" gives true, while both blank or null gives false.
    var isValidSource = this
      .WhenAnyValue(vm => vm.ImageCode)
      .CombineLatest(
        this.WhenAnyValue(vm => vm.Url))
      .Select(
        static changed => !string.IsNullOrWhiteSpace(changed.Item1) || !string.IsNullOrWhiteSpace(changed.Item2));

    // The false is the starting value, and the true defers subscribing to the source until IsValid
    // is first read.
    _isValidOaph = isValidSource.ToProperty(
      this, 
      nameof(IsValid),
      false,
      true);
  }

  private bool EqualsInner(
    [DisallowNull] Image other)
  {
    return EmptyStringEqualityComparer.Instance.Equals(ImageCode, other.ImageCode) &&
      EmptyStringEqualityComparer.Instance.Equals(Url, other.Url);
  }

  public override bool Equals(
    [AllowNull] object? other)
  {
    if (ReferenceEquals(this, other))
    {
      return true;
    }

    return other is Image asItem && EqualsInner(asItem);
  }

  /// <summary>
  /// Uses the same comparer as EqualsInner, so images that compare equal also hash alike.
  /// </summary>
  public override int GetHashCode()
  {
    HashCode hc = new();
    hc.Add(ImageCode, EmptyStringEqualityComparer.Instance);
    hc.Add(Url, EmptyStringEqualityComparer.Instance);
    return hc.ToHashCode();
  }

  public static bool operator ==([AllowNull] Image left, [AllowNull] Image right) => Equals(left, right);
  public static bool operator !=([AllowNull] Image left, [AllowNull] Image right) => !Equals(left, right);

  object ICloneable.Clone() => Clone();

  /// <summary>
  /// Null is never equal, and the same reference skips the field comparison.
  /// </summary>
  public bool Equals([AllowNull] Image other) => other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
}
