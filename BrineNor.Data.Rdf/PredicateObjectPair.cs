using System;

namespace BrineNor.Data.Rdf
{
    /// <summary>
    /// Represents a predicate and object pair in a triple.
    /// </summary>
    [Serializable]
    public struct PredicateObjectPair : IEquatable<PredicateObjectPair>
    {
        /// <summary>
        /// Gets the predicate.
        /// </summary>
        public Uri Predicate { get; }
        /// <summary>
        /// Gets the object.
        /// </summary>
        public object Object { get; }

        /// <summary>
        /// Creates a new instance of <see cref="PredicateObjectPair"/> with the specified predicate and object.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="obj">The object.</param>
        public PredicateObjectPair(Uri predicate, object obj)
        {
            // When both arguments are null, predicate is checked first, so the exception names
            // predicate.
            if (predicate is null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            Predicate = predicate;
            Object = obj ?? throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Determines whether two <see cref="PredicateObjectPair"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance to compare.</param>
        /// <param name="right">The second instance to compare.</param>
        /// <returns><c>true</c> if the instances are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(PredicateObjectPair left, PredicateObjectPair right)
        {
            // Both operators go through Equals, so ==, != and Equals always agree.
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="PredicateObjectPair"/> instances are not equal.
        /// </summary>
        /// <param name="left">The first instance to compare.</param>
        /// <param name="right">The second instance to compare.</param>
        /// <returns><c>true</c> if the instances are not equal; otherwise, <c>false</c>.</returns>
        public static bool operator !=(PredicateObjectPair left, PredicateObjectPair right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns><c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // A null or any other type fails the pattern and is unequal.
            if (!(obj is PredicateObjectPair other))
            {
                return false;
            }

            // A default instance skips the constructor and has both members null, so each side is
            // compared null-safely; two default pairs are equal.
            return (Predicate?.Equals(other.Predicate) ?? other.Predicate is null)
                && (Object?.Equals(other.Object) ?? other.Object is null);
        }
        /// <summary>
        /// Determines whether the specified <see cref="PredicateObjectPair"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PredicateObjectPair"/> to compare.</param>
        /// <returns><c>true</c> if the specified <see cref="PredicateObjectPair"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(PredicateObjectPair other)
        {
            return (Predicate?.Equals(other.Predicate) ?? other.Predicate is null)
                && (Object?.Equals(other.Object) ?? other.Object is null);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // Equal pairs always give equal hashes because both parts use the same Equals as
            // equality. XOR ignores order, so a hash match still needs Equals to confirm.
            return (Predicate?.GetHashCode() ?? 0) ^
                (Object?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Returns the string representation of the current object.
        /// </summary>
        /// <returns>A string representation of the current object.</returns>
        public override string ToString()
        {
            // Null members concatenate as empty text, so a default instance prints ", ".
            return Predicate + ", " + Object;
        }

    }
}
