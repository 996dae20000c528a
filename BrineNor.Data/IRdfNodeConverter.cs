using System;

namespace BrineNor.Data {
  /// <summary>
  /// Defines the features of an object capable of converting object instances to and from RDF nodes.
  /// </summary>
  public interface IRdfNodeConverter {
    /// <summary>
    /// Converts the value to an appropriate RDF node.
    /// </summary>
    /// <param name="value">An object representing the value.</param>
    /// <returns>A <see cref="VDS.RDF.INode"/> corresponding to the specified value.</returns>
    VDS.RDF.INode Convert(object value);

    /// <summary>
    /// Converts the RDF node to an appropriate value.
    /// </summary>
    /// <param name="node">A <see cref="VDS.RDF.INode"/> representing the RDF node.</param>
    /// <returns>An object corresponding to the specified RDF node.</returns>
    object Convert(VDS.RDF.INode node);
  }
}
