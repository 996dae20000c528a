using System;

#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif

namespace BrineNor.Data {
  /// <summary>
  /// Describes a relationship between a predicate and an object.
  /// </summary>
  [Serializable]
  public struct PredicateObjectPair {
    /// <summary>
    /// Initializes a new instance of the <see cref="PredicateObjectPair"/> struct.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    /// <param name="obj">The object.</param>
    /// <exception cref="ArgumentNullException"><paramref name="predicate"/> or <paramref name="obj"/> is null.</exception>
#if CODE_ANALYSIS
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "obj", Justification = "Name appropriately describes the value and not the type.")]
#endif
    public PredicateObjectPair(Uri predicate, object obj) {
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      if (obj == null)
        throw new ArgumentNullException("obj");

      this.Predicate = predicate;
      this.Object = obj;
    }

    /// <summary>
    /// Gets the object.
    /// </summary>
    /// <value>A <see cref="Object"/> representing the object.</value>
    public object Object {
      get;
    }

    /// <summary>
    /// Gets the predicate.
    /// </summary>
    /// <value>A <see cref="Uri"/> representing the predicate.</value>
    public Uri Predicate {
      get;
    }

    /// <summary>
    /// Compares two objects for equality.
    /// </summary>
    /// <param name="left">An object to compare.</param>
    /// <param name="right">An object to compare.</param>
    /// <returns><b>true</b> if the objects are equal; otherwise, <b>false</b>.</returns>
    public static bool operator ==(PredicateObjectPair left, PredicateObjectPair right) {
      return left.Equals(right);
    }

    /// <summary>
    /// Compares two objects for inequality.
    /// </summary>
    /// <param name="left">An object to compare.</param>
    /// <param name="right">An object to compare.</param>
    /// <returns><b>true</b> if the objects are not equal; otherwise, <b>false</b>.</returns>
    public static bool operator !=(PredicateObjectPair left, PredicateObjectPair right) {
      return !left.Equals(right);
    }

    public override bool Equals(object obj) {
      if (!(obj is PredicateObjectPair))
        return false;

      PredicateObjectPair other = (PredicateObjectPair)obj;
      return (Predicate?.Equals(other.Predicate) ?? other.Predicate == null)
        && (Object?.Equals(other.Object) ?? other.Object == null);
    }

    public override int GetHashCode() {
      return (Predicate?.GetHashCode() ?? 0) ^ (Object?.GetHashCode() ?? 0);
    }

    public override string ToString() {
      return Predicate+", "+Object;
    }
  }
}
