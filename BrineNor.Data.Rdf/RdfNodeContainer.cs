/*
 * Stores Node values as triples in a dotNetRDF graph keyed by subject URI, converting object
 * values through an RdfNodeConverter. Add replaces every triple of a subject, Remove retracts
 * them, and lookups rebuild nodes by grouping triples by subject or by matching predicate and
 * object. Read and Write move the graph to and from Turtle text. The container owns the graph and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VDS.RDF;

namespace BrineNor.Data.Rdf {
    public partial class RdfNodeContainer : IDisposable {
        private readonly IGraph graph;
        private readonly RdfNodeConverter nodeConverter;

        public RdfNodeContainer() : this(new Graph()) {
        }

        public RdfNodeContainer(IGraph graph) : this(graph, new RdfNodeConverter(graph)) {
        }

        public RdfNodeContainer(IGraph graph, RdfNodeConverter nodeConverter) {
            this.graph = graph ?? throw new ArgumentNullException(nameof(graph));
            // A graph passed with a null converter is disposed before the throw, so the caller
            // cannot reuse it afterwards.
            if (nodeConverter == null) {
                graph.Dispose();
                throw new ArgumentNullException(nameof(nodeConverter));
            }
            // Registering these prefixes lets the Turtle writer emit hv: and hvs: short names.
            this.graph.NamespaceMap.AddNamespace("hv", HvUri.BaseUri);
            this.graph.NamespaceMap.AddNamespace("hvs", HvsUri.BaseUri);
            this.nodeConverter = nodeConverter;
        }

        ~RdfNodeContainer() {
            this.Dispose(false);
        }

        /// <summary>
        /// Rebuilt on every read from the current triples.
        /// </summary>
        public IEnumerable<Node> Nodes {
            get {
                return CreateNodes(graph.Triples);
            }
        }

        public bool Add(Node node) {
            if (node == null) {
                throw new ArgumentNullException(nameof(node));
            }
            // The triples are copied to an array first, so retraction does not run while the query
            // result is still being enumerated; the result is true when the subject already had
            // triples.
            var replaced = graph.Retract(graph.GetTriplesWithSubject(node.Uri).ToArray());
            IUriNode subj = graph.CreateUriNode(node.Uri);
            // A node with no values leaves its subject without triples, so Nodes and
            // GetNodeWithSubject no longer see it.
            graph.Assert(node.Values.Select(v => new Triple(subj, graph.CreateUriNode(v.Predicate), nodeConverter.Convert(v.Object))));
            return replaced;
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        public Node GetNodeWithSubject(Uri uri) {
            var po = graph.GetTriplesWithSubject(uri).Select(CreatePredicateObjectPair).ToArray();
            if (po.Any()) {
                return new Node(uri, po);
            }
            return null;
        }
        
        public IEnumerable<Uri> GetSubjectsWithPredicateObject(PredicateObjectPair predicateObject) {
            // Matching subjects are cast to IUriNode, and ToHashSet keeps each URI once.
            return graph.GetTriplesWithPredicateObject(graph.CreateUriNode(predicateObject.Predicate), nodeConverter.Convert(predicateObject.Object)).Select(t => ((IUriNode)t.Subject).Uri).ToHashSet();
        }
        
        public void Read(System.IO.TextReader stream) {
            try  {
                var parser = new VDS.RDF.Parsing.TurtleParser();
                parser.Load(graph, stream);
            } catch (VDS.RDF.Parsing.RdfParseException ex) {
                // Parse failures surface as InvalidDataException, with the parser error kept as
                // the inner exception.
                throw new System.IO.InvalidDataException(ex.Message, ex);
            }
        }
        
        public bool Remove(Node node) {
            if (node == null) {
                throw new ArgumentNullException(nameof(node));
            }
            return graph.Retract(graph.GetTriplesWithSubject(node.Uri).ToArray());
        }
        
        public void Write(System.IO.TextWriter stream) {
            var writer = new VDS.RDF.Writing.CompressingTurtleWriter();
            writer.Save(graph, stream);
        }
        
        protected virtual void Dispose(bool disposing) {
            // On the finalizer path the graph is left alone.
            if (disposing) {
                graph.Dispose();
            }
        }

        private IEnumerable<Node> CreateNodes(IEnumerable<Triple> triples) {
            return triples.GroupBy(t => t.Subject).Select(CreateNode);
        }
    }

}
