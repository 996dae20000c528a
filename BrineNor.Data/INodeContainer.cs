using System;
using System.Collections.Generic;
using System.IO;

namespace BrineNor.Data {
  /// <summary>
  /// Defines the features of a node container object.
  /// </summary>
  public interface INodeContainer : IDisposable {
    /// <summary>
    /// Gets an enumerator for any nodes the container holds.
    /// </summary>
    /// <value>An <see cref="IEnumerable{T}"/> object where T is <see cref="INode"/>.</value>
    IEnumerable<INode> Nodes {
      // The members of this container report failure in different ways, so callers must handle
      // each case. Add and Remove throw ArgumentNullException for a null node and otherwise return
      // false when they fail. GetNodeWithSubject returns null when no node matches.
      // GetSubjectsWithPredicateObject returns an empty collection, never null. Read throws
      // InvalidDataException on malformed data. The container implements IDisposable, so whoever
      // creates it must dispose it when finished.
      get;
    }

    /// <summary>
    /// Adds the specified node to the container.
    /// </summary>
    /// <param name="node">A <see cref="INode"/> to add.</param>
    /// <returns><b>true</b> if the operation was successful, otherwise <b>false</b>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
    bool Add(INode node);

    /// <summary>
    /// Retrieves a single node with the subject specified by <paramref name="uri"/>.
    /// </summary>
    /// <param name="uri">A <see cref="Uri"/> with the node's subject.</param>
    /// <returns>A <see cref="INode"/> object with the specified subject, or <b>null</b> if there is no match.</returns>
    INode GetNodeWithSubject(Uri uri);

    /// <summary>
    /// Retrieves a collection of subject URIs that have the specified predicate-object pair.
    /// </summary>
    /// <param name="predicateObject">A <see cref="PredicateObjectPair"/> with the node's subject.</param>
    /// <returns>A collection of URIs that have the specified predicate-object pair, or an empty collection if none are found.</returns>
    IEnumerable<Uri> GetSubjectsWithPredicateObject(PredicateObjectPair predicateObject);

    /// <summary>
    /// Reads the specified TextReader.
    /// </summary>
    /// <param name="stream">A <see cref="TextReader"/> to read from.</param>
    /// <exception cref="InvalidDataException">The data is malformed.</exception>
    void Read(TextReader stream);

    /// <summary>
    /// Removes the specified node from the container object.
    /// </summary>
    /// <param name="node">A <see cref="INode"/> to remove.</param>
    /// <returns><b>true</b> if the node is successfully removed; otherwise, <b>false</b>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
    bool Remove(INode node);

    /// <summary>
    /// Writes the contents of the container object to the specified TextWriter.
    /// </summary>
    /// <param name="stream">A <see cref="TextWriter"/> to write to.</param>
    void Write(TextWriter stream);
  }
}
