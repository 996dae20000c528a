/*
 * Converts a node-container file into database documents and relations. CanImport checks the
 * file's first four bytes. ImportAsync loads the file, asking for a password when the plain load
 * reports an encrypted file, and groups nodes by their rdf:type. Attribute and input-map nodes
 * become id-to-name lookups, and hvs:Type nodes become type documents plus a built-in folder type.
 * Nodes of each type become documents whose content is filled from those lookups, and their
 * hvs:parent links become Contains relations. All of these are then written to the destination.
 */
namespace BrineNor.Data.Rdf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text.Json.Nodes;
    using System.Threading.Tasks;
    using BrineNor.Data.Abstractions;
    using BrineNor.Data.Abstractions.Schema;
    using BrineNor.Services;
    using BrineNor.Services.Schema;
    using BrineNor.ViewModels.Contracts;

    /// <summary>
    /// Imports models from RDF files.
    /// </summary>
    public class RdfDataImporter : IDataImporter
    {
        /// <summary>
        /// This id is given to the imported type labelled "Item" in any case. It comes from
        /// GuidUtility.NamespaceGuid over SystemIds.DocumentType and a fixed name, and it replaces
        /// the file's own id for that type.
        /// </summary>
        public static readonly Guid ItemType = GuidUtility.NamespaceGuid(SystemIds.DocumentType, "BrineNor.Content.Item");

        /// <summary>
        /// Compared with the first four bytes, which CanImport reads as a little-endian Int32;
        /// there is one value each for the plain and encrypted formats.
        /// </summary>
        private const int RdfSignature = 1701998656;

        private const int EncryptedRdfSignature = 1111774792;

        private readonly IDialogService dialogService;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdfDataImporter" /> class.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        public RdfDataImporter(IDialogService dialogService)
        {
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        /// <summary>
        /// Determines whether a data source can be imported.
        /// </summary>
        /// <param name="location">The data source location.</param>
        public bool CanImport(Uri? location)
        {
            // Null and non-file URIs return false without opening anything.
            if (location == null || !location.IsFile)
                return false;

            using (FileStream stream = new(location.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Under four bytes there is no full signature and ReadInt32 would throw, so this
                // returns false first.
                if (stream.Length < 4)
                    return false;

                using (BinaryReader reader = new(stream))
                {
                    int signature = reader.ReadInt32();
                    return signature is RdfSignature or EncryptedRdfSignature;
                }
            }
        }

        /// <summary>
        /// Imports vault items from RDF file.
        /// </summary>
        /// <param name="source">The source data location.</param>
        /// <param name="destination">The destination database.</param>
        /// <param name="root">The destination root document.</param>
        /// <returns>A task that represents the operation.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// source
        /// or
        /// destination
        /// or
        /// root
        /// </exception>
        public async Task ImportAsync(Uri source, IDatabase destination, Document root)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (destination is null)
                throw new ArgumentNullException(nameof(destination));

            if (root is null)
                throw new ArgumentNullException(nameof(root));

            using RdfNodeContainer container = new();

            try
            {
                // An UnauthorizedAccessException from this plain load means the file has the
                // encrypted signature.
                container.Load(source.LocalPath);
            }
            catch (UnauthorizedAccessException)
            {
                // A null or empty result from the dialog makes the password overload read plain
                // text again, so the same exception then leaves this method.
                SecureString? password = dialogService.ShowPasswordDialog("Please enter the password to access the encrypted file.");
                container.Load(source.LocalPath, password);
            }

            // Each group key is the object of a node's first rdf:type pair, which is the type URI
            // matched against below.
            var nodesByType = container.Nodes.GroupBy(node => node.Values.FirstOrDefault(kv => kv.Predicate == RdfUri.Type).Object).ToList();
            Node? rootNode = nodesByType.FirstOrDefault(g => g.Key as Uri == HvsUri.Root)?.FirstOrDefault();

            if (rootNode == null)
                throw new InvalidOperationException("Missing root node.");

            // The root URI must be hv: with a GUID path, the form HvUri.CreateUri produces; any
            // other form stops the import.
            if (rootNode.Uri.Scheme != "hv" || !Guid.TryParse(rootNode.Uri.LocalPath, out Guid rootNodeId))
                throw new InvalidOperationException($"Invalid root URI: {rootNode.Uri}");

            var attributes = GetLookupDictionary(nodesByType.FirstOrDefault(g => g.Key as Uri == HvsUri.Attribute) ?? Enumerable.Empty<Node>(), HvsUri.Attribute);
            var inputMaps = GetLookupDictionary(nodesByType.FirstOrDefault(g => g.Key as Uri == HvsUri.InputMap) ?? Enumerable.Empty<Node>(), HvsUri.InputMap);
            var types = GetTypeDocuments(nodesByType.FirstOrDefault(g => g.Key as Uri == HvsUri.Type) ?? Enumerable.Empty<Node>());

            // This dictionary is shared by every LoadDocuments call and keyed by id, so a node id
            // repeated across types throws from Dictionary.Add.
            Dictionary<Guid, NodeMap> documents = new();
            HashSet<Relation> relations = new();
            
            // Instances are found by the type node's URI, not by the type document's id, which may
            // have become ItemType.
            foreach (var type in types)
            {
                LoadDocuments(attributes, inputMaps, documents, relations, nodesByType.FirstOrDefault(g => g.Key as Uri == type.Value.Node.Uri) ?? Enumerable.Empty<Node>(), type.Value);
            }
            
            foreach (var type in types.Values)
            {
                // Types are written first, then the documents that name them in TypeId, then the
                // relations that name documents by id.
                await destination.EnsureDocumentAsync(type.Document.Id, () => type.Document).ConfigureAwait(false);
            }
            
            foreach (NodeMap map in documents.Values)
            {
                await destination.AddDocumentAsync(map.Document).ConfigureAwait(false);
            }
            
            foreach (Relation relation in relations)
            {
                // Parent links to the file's root node are re-pointed to the given root document,
                // so top-level items land under it; the root node itself is never imported as a
                // document.
                if (relation.SourceId == rootNodeId)
                    relation.SourceId = root.Id;

                await destination.AddRelationAsync(relation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Maps each attribute or input-map node's id to its trimmed label; predicate here is the
        /// expected rdf:type object. Only rdf:type, which must equal it, and a non-blank rdfs:label
        /// are allowed. Any other predicate, a non-GUID id or a repeated id throws.
        /// </summary>
        private static Dictionary<Guid, string> GetLookupDictionary(IEnumerable<Node> nodes, Uri predicate)
        {
            if (nodes is null)
                throw new ArgumentNullException(nameof(nodes));

            Dictionary<Guid, string> result = new();

            foreach (Node node in nodes)
            {
                Guid attributeId = Guid.Parse(node.Uri.LocalPath);
                string? attributeName = null;

                foreach (PredicateObjectPair kv in node.Values)
                {
                    if (kv.Predicate == RdfUri.Type)
                    {
                        if (kv.Object as Uri != predicate)
                            throw new InvalidOperationException($"Expected object: {predicate}");
                    }
                    else if (kv.Predicate == RdfsUri.Label)
                        attributeName = kv.Object.ToString();
                    else
                        throw new InvalidOperationException($"Unexpected predicate: {kv.Predicate}");
                }

                if (string.IsNullOrWhiteSpace(attributeName))
                    throw new InvalidOperationException("Missing name.");

                result.Add(attributeId, attributeName!.Trim());
            }

            return result;
        }

        /// <summary>
        /// Builds one type document per hvs:Type node, accepting only rdf:type, rdfs:label and the
        /// two icon predicates. It then adds a built-in Folder type whose node URI, hvs:Folder,
        /// lets nodes typed hvs:Folder load as its instances.
        /// </summary>
        private static Dictionary<Guid, NodeMap> GetTypeDocuments(IEnumerable<Node> nodes)
        {
            if (nodes is null)
                throw new ArgumentNullException(nameof(nodes));

            Dictionary<Guid, NodeMap> result = new();

            foreach (Node node in nodes)
            {
                Document document = new Document
                {
                    Id = Guid.Parse(node.Uri.LocalPath),
                    TypeId = SystemIds.DocumentType
                };

                foreach (PredicateObjectPair kv in node.Values)
                {
                    if (kv.Predicate == RdfUri.Type)
                    {
                        if (kv.Object as Uri != HvsUri.Type)
                            throw new InvalidOperationException($"Expected object: {HvsUri.Type}.");
                    }
                    else if (kv.Predicate == RdfsUri.Label)
                    {
                        string label = kv.Object.ToString().Trim();
                        document.SetName(label);
                        
                        // Example: type node A labelled " item " is named "item" and keyed under
                        // ItemType instead of A. Its NodeMap still keeps node A, so LoadDocuments
                        // finds its instances by A's URI and gives them TypeId ItemType.
                        if (string.Equals(label, "Item", StringComparison.OrdinalIgnoreCase))
                            document.Id = ItemType;
                    }
                    else if (kv.Predicate == HvsUri.DefaultIcon)
                        document.Content[".defaultIcon"] = kv.Object.ToString().Trim();
                    else if (kv.Predicate == HvsUri.SelectedIcon)
                        document.Content[".selectedIcon"] = kv.Object.ToString().Trim();
                    else
                        throw new InvalidOperationException($"Unexpected predicate: {kv.Predicate}.");
                }

                if (string.IsNullOrWhiteSpace(document.GetName()))
                    throw new InvalidOperationException("Missing name.");

                // Throws if two types end up with one id, such as two types labelled Item.
                result.Add(document.Id, new NodeMap { Node = node, Document = document });
            }

            Document folderType = new Document { Id = BrowserIds.FolderType, TypeId = SystemIds.DocumentType };
            folderType.Content.Add(".name", "Folder");

            result.Add(BrowserIds.FolderType, new NodeMap
            {
                Node = new Node(HvsUri.Folder),
                Document = folderType
            });

            return result;
        }

        /// <summary>
        /// Makes a document for each instance node of one type, with TypeId taken from typeMap's
        /// document. Label, comment and icons fill fixed content keys. Any other predicate must be
        /// an hv: GUID of a known attribute or input map, or the import fails.
        /// </summary>
        private static void LoadDocuments(
            Dictionary<Guid, string> attributes,
            Dictionary<Guid, string> inputMaps,
            Dictionary<Guid, NodeMap> documents,
            HashSet<Relation> relations,
            IEnumerable<Node> nodes,
            NodeMap typeMap)
        {
            if (nodes is null)
                throw new ArgumentNullException(nameof(nodes));

            foreach (Node node in nodes)
            {
                Document document = new Document
                {
                    Id = Guid.Parse(node.Uri.LocalPath),
                    TypeId = typeMap.Document.Id
                };

                foreach (PredicateObjectPair kv in node.Values)
                {
                    if (kv.Predicate == RdfUri.Type)
                    {
                        if (kv.Object as Uri != typeMap.Node.Uri)
                            throw new InvalidOperationException($"Expected object: {typeMap.Node.Uri}.");
                    }
                    else if (kv.Predicate == HvsUri.Parent)
                    {
                        Uri? parentUri = kv.Object as Uri;

                        if (parentUri == null || parentUri.Scheme != "hv" ||
                            !Guid.TryParse(parentUri.LocalPath, out Guid parentId))
                        {
                            throw new InvalidOperationException($"Invalid parent object: {kv.Object}.");
                        }

                        // Each hvs:parent adds a Contains relation from the parent to this
                        // document.
                        relations.Add(new Relation
                        {
                            SourceId = parentId,
                            TypeId = BrowserIds.Contains,
                            TargetId = document.Id
                        });
                    }
                    else if (kv.Predicate == RdfsUri.Label)
                        document.SetName(kv.Object.ToString().Trim());
                    else if (kv.Predicate == RdfsUri.Comment)
                        document.Content[".description"] = kv.Object.ToString().Trim();
                    else if (kv.Predicate == HvsUri.DefaultIcon)
                        document.Content[".defaultIcon"] = kv.Object.ToString().Trim();
                    else if (kv.Predicate == HvsUri.SelectedIcon)
                        document.Content[".selectedIcon"] = kv.Object.ToString().Trim();
                    else
                    {
                        // An attribute predicate is an hv: URI whose path is an attribute node's
                        // GUID; the trimmed value is stored under the attribute's name.
                        if (kv.Predicate.Scheme == "hv" && Guid.TryParse(kv.Predicate.LocalPath, out Guid attributeId))
                        {
                            if (attributes.TryGetValue(attributeId, out string? attributeName))
                            {
                                document.Content[attributeName] = kv.Object.ToString().Trim();
                                continue;
                            }

                            // An input map is kept only when its object is an hv: URI naming a
                            // known attribute; otherwise the exception below is thrown.
                            if (inputMaps.TryGetValue(attributeId, out string? inputMapName))
                            {
                                if (kv.Object is Uri valueUri && valueUri.Scheme == "hv" && Guid.TryParse(valueUri.LocalPath, out Guid valueId) && attributes.TryGetValue(valueId, out string? valueName))
                                {
                                    // Entries collect in one .maps object. For example, input map
                                    // "Login" pointing to attribute "User" adds "Login": "User"
                                    // beside earlier entries, and anything but a JsonObject there
                                    // is replaced by a new object.
                                    var maps = document.Content[".maps"] as JsonObject ?? new JsonObject();
                                    maps[inputMapName] = valueName;
                                    document.Content[".maps"] = maps;
                                    continue;
                                }
                            }
                        }

                        throw new InvalidOperationException($"Unexpected predicate: {kv.Predicate}.");
                    }
                }

                if (string.IsNullOrWhiteSpace(document.GetName()))
                    throw new InvalidOperationException("Missing name.");

                documents.Add(document.Id, new NodeMap { Node = node, Document = document });
            }
        }

        /// <summary>
        /// Links a source node to the document built from it, so instances are matched by node URI
        /// while documents are keyed by id.
        /// </summary>
        private sealed class NodeMap
        {
            public Document Document { get; set; } = default!;

            public Node Node { get; set; } = default!;
        }
    }
}
