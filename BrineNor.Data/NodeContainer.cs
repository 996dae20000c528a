/*
 * Keeps nodes as RDF triples in a dotNetRDF graph, one record per subject URI. Add retracts a
 * subject's triples and asserts one triple per predicate/object pair, with objects turned into RDF
 * nodes by the converter; Remove only retracts. Queries rebuild nodes by grouping triples by
 * subject. Read loads Turtle into the graph, Write saves it as Turtle, and the container disposes
 * the graph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Writing;

namespace BrineNor.Data {
    public partial class NodeContainer : INodeContainer {
        private readonly IGraph graph;
        private readonly IRdfNodeConverter nodeConverter;

        #region Construction

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Object is disposed in the containing object's Dispose method.")]
        public NodeContainer()
            : this(new Graph()) {
        }

        public NodeContainer(IGraph graph)
            : this(graph, new RdfNodeConverter(graph)) {
        }

        public NodeContainer(IGraph graph, IRdfNodeConverter nodeConverter) {
            if(graph == null) {
                throw new ArgumentNullException("graph");
            }

            // The container owns the graph from here on, so the graph is disposed when
            // construction fails rather than being left with the caller.
            if(nodeConverter == null) {
                graph.Dispose();
                throw new ArgumentNullException("nodeConverter");
            }

            this.graph = graph;
            // Registering these prefixes lets the Turtle writer emit hv: and hvs: short names
            // instead of full URIs.
            this.graph.NamespaceMap.AddNamespace("hv", Hv.BaseUri);
            this.graph.NamespaceMap.AddNamespace("hvs", Hvs.BaseUri);
            this.nodeConverter = nodeConverter;
        }

        /// <summary>
        /// Dispose(false) releases nothing, because the graph is a managed object that the
        /// finalizer must not touch.
        /// </summary>
        ~NodeContainer() {
            Dispose(false);
        }

        #endregion

        #region INodeContainer Members

        public IEnumerable<INode> Nodes {
            get {
                // This is evaluated lazily, so each enumeration regroups whatever triples the
                // graph holds at that moment.
                return CreateNodes(graph.Triples);
            }
        }

        public bool Add(INode node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            // Add replaces the record. The old triples of the subject are retracted first, and the
            // result is true when a record was stored or replaced. ToArray snapshots them before
            // the graph changes.
            bool result = graph.Retract(graph.GetTriplesWithSubject(node.Uri).ToArray());
            IUriNode subj = graph.CreateUriNode(node.Uri);
            // A node with no values leaves the subject deleted, yet the result is still true if
            // old triples existed. For example, one old triple and two new values make both steps
            // return true.
            result |= graph.Assert(node.Values.Select(v => new Triple(subj, graph.CreateUriNode(v.Predicate), nodeConverter.Convert(v.Object))));

            return result;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public INode GetNodeWithSubject(Uri uri) {
            PredicateObjectPair[] values = graph.GetTriplesWithSubject(uri).Select(CreatePredicateObjectPair).ToArray();

            // An empty array means the subject has no triples, and that is reported as null rather
            // than as an empty node.
            return values.Length == 0 ? null : new Node(uri, values);
        }

        public IEnumerable<Uri> GetSubjectsWithPredicateObject(PredicateObjectPair predicateObject) {
            // The HashSet drops subjects that repeat across matching triples and gives no
            // ordering.
            return new HashSet<Uri>(graph.GetTriplesWithPredicateObject(graph.CreateUriNode(predicateObject.Predicate), nodeConverter.Convert(predicateObject.Object)).Select(t => ((IUriNode)t.Subject).Uri));
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Acceptable risk.")]
        public void Read(TextReader stream) {
            var parser = new TurtleParser();

            try {
                parser.Load(graph, stream);
            }
            catch(RdfParseException ex) {
                // The parser exception is kept as the inner exception, and other exception types
                // pass through unchanged.
                throw new InvalidDataException(ex.Message, ex);
            }
        }

        public bool Remove(INode node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            // This is false when the subject had no triples to retract.
            return graph.Retract(graph.GetTriplesWithSubject(node.Uri).ToArray());
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Acceptable risk.")]
        public void Write(TextWriter stream) {
            var writer = new CompressingTurtleWriter();

            writer.Save(graph, stream);
        }

        #endregion

        #region Protected Methods

        protected virtual void Dispose(bool disposing) {
            if(disposing) {
                graph.Dispose();
            }
        }

        #endregion

        #region Private Methods

        private IEnumerable<INode> CreateNodes(IEnumerable<Triple> triples) {
            return triples.GroupBy(t => t.Subject).Select(CreateNode);
        }

        #endregion
    }
}
