using System;
using VDS.RDF;

namespace BrineNor.Data.Rdf {
    /// <summary>
    /// Converts node values to nodes of a graph and back. URIs are kept as they are, and a full URI under a prefix of the
    /// graph's namespace map comes back in the short form ("rdf:type"); strings are plain literals and booleans are typed
    /// xsd:boolean.
    /// </summary>
    public class RdfNodeConverter : IRdfNodeConverter {
        private const string BooleanType = VDS.RDF.Parsing.XmlSpecsHelper.XmlSchemaDataTypeBoolean;
        private readonly IGraph graph;

        public RdfNodeConverter(IGraph graph) {
            this.graph = graph ?? throw new ArgumentNullException(nameof(graph));
        }

        public VDS.RDF.INode Convert(object value) {
            return value switch {
                Uri uri => graph.CreateUriNode(uri),
                bool flag => graph.CreateLiteralNode(flag ? "true" : "false", new Uri(BooleanType)),
                _ => graph.CreateLiteralNode(value.ToString())
            };
        }

        public object Convert(VDS.RDF.INode node) {
            switch (node) {
                case IUriNode uriNode:
                    return graph.NamespaceMap.ReduceToQName(uriNode.Uri.AbsoluteUri, out var qname) ? new Uri(qname) : uriNode.Uri;
                // Uri.Equals ignores the fragment, which is all that tells xsd:boolean from xsd:string.
                case ILiteralNode literal when literal.DataType?.AbsoluteUri == BooleanType:
                    return bool.Parse(literal.Value);
                case ILiteralNode literal:
                    return literal.Value;
                default:
                    throw new NotSupportedException($"Unsupported node: {node}");
            }
        }
    }
}
