using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BrineNor.Data {
  /// <summary>
  /// Defines the features of a node.
  /// </summary>
  public interface INode {
    /// <summary>
    /// Occurs when the node is modified.
    /// </summary>
    event EventHandler Modified;

    /// <summary>
    /// Gets the URI associated with the node.
    /// </summary>
    /// <value>A <see cref="Uri"/> associated with the node.</value>
    Uri Uri {
      // No setter is declared, so a node's address cannot be changed through this interface.
      // GetNodeWithSubject matches nodes against this value.
      get;
    }

    /// <summary>
    /// Gets an enumerator for the property values of the node.
    /// </summary>
    /// <value>An <see cref="IEnumerable{T}"/> object where T is <see cref="PredicateObjectPair"/>.</value>
    IEnumerable<PredicateObjectPair> Values {
      // Pairs compare equal only when both predicate and object match. One predicate may therefore
      // appear here with several objects, and Add and Remove act on whole pairs.
      get;
    }

    /// <summary>
    /// Gets or sets the specified property.
    /// <para>If the property already exists, use this property to override the value.</para>
    /// <example lang="csharp">
    /// node[ent.holdsPositive] = true;
    /// </example>
    /// <para>Alternatively, use <see cref="Add"/> to create a new property.</para>
    /// <example lang="csharp">
    /// var po = new PredicateObjectPair(ent.holdsPositive,true);
    /// node.Add(po);
    /// </example>
    /// </summary>
    /// <param name="predicate">A <see cref="Uri"/> to represent the property.</param>
    /// <exception cref="IndexOutOfRangeException">No property was found with <paramref name="predicate"/>.</exception>
    [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers", Justification = "The type represents a logical data store.")]
    object this[Uri predicate] {
      // The contract says a missing predicate throws IndexOutOfRangeException rather than
      // returning null. Check Values first when a property may be absent.
      get;
      // Assigning here replaces an existing value. For a predicate the node does not have yet, use
      // Add, because the contract lists the same exception for a missing property.
      set;
    }

    /// <summary>
    /// Adds the specified triple to the node.
    /// </summary>
    /// <param name="predicateObject">A <see cref="PredicateObjectPair"/> to add.</param>
    /// <returns><b>true</b> if the operation was successful, otherwise <b>false</b>.</returns>
    bool Add(PredicateObjectPair predicateObject);

    /// <summary>
    /// Removes the specified triple from the node.
    /// </summary>
    /// <param name="predicateObject">A <see cref="PredicateObjectPair"/> to remove.</param>
    /// <returns><b>true</b> if the specified triple was removed from the node; otherwise, <b>false</b>.</returns>
    bool Remove(PredicateObjectPair predicateObject);
  }
}
