/*
 * Turns a group of triples under one key node into a Node, with one predicate-object pair per
 * triple, converting each value through nodeConverter.
 */
using System.Linq;
using VDS.RDF;

namespace BrineNor.Data.Rdf {
    public partial class RdfNodeContainer {
        private Node CreateNode(IGrouping<VDS.RDF.INode, Triple> triples) {
            // The converted key is cast to Uri, so a key that converts to anything else throws
            // InvalidCastException.
            return new Node((System.Uri)nodeConverter.Convert(triples.Key), triples.Select(CreatePredicateObjectPair));
        }

        private PredicateObjectPair CreatePredicateObjectPair(Triple triple) {
            return new PredicateObjectPair((System.Uri)nodeConverter.Convert(triple.Predicate), nodeConverter.Convert(triple.Object));
        }
    }
}
