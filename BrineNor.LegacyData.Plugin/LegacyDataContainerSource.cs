/*
 * Imports a legacy encrypted SQL Server Compact file into a new NodeContainer, read-only, since
 * CanSave is false and Save throws. CanOpen checks a header number before any database access.
 * Open connects and runs three importers in order (entity types, attribute definitions, entities),
 * each adding its own nodes to the same container. Nodes refer to each other only through URIs
 * rebuilt from names by Legacy or from GUIDs by Hv.Guid, never through lookups in the container.
 * On any import error the container is disposed and the error rethrown, with database errors
 * mapped to credential or file-format exceptions.
 */
using System;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Security;
using System.Text;
using BrineNor.Data;
using BrineNor.LegacyData.Plugin.Properties;
using BrineNor.Models;

namespace BrineNor.LegacyData.Plugin
{
    public class LegacyDataContainerSource : IContainerSource
    {
        /// <summary>
        /// Gives false for a null or non-file URI, but a missing or locked file makes the
        /// FileStream constructor throw rather than return false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Acceptable risk.")]
        public Boolean CanOpen(Uri uri)
        {
            if (uri == null || !uri.IsFile)
                return false;

            using (var stream = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The file is of the correct format if it contains a 20 byte or larger header with the magic number 4000000 at byte 17.
                if (stream.Length >= 20 && stream.CanSeek)
                {
                    // The offset is zero-based, so the Int32 fills bytes 16 to 19, which is why
                    // the length check asks for at least 20 bytes.
                    stream.Seek(16, SeekOrigin.Begin);

                    // Disposing this reader also closes the stream that the outer using disposes
                    // afterwards, which is what the CA2202 suppression on the method covers.
                    using (var reader = new BinaryReader(stream))
                    {
                        Int32 value = reader.ReadInt32();
                        // BinaryReader reads little-endian, so the four header bytes must hold
                        // 4000000 in that byte order.
                        if (value == 4000000)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The format is import-only; Save throws NotSupportedException to match.
        /// </summary>
        public Boolean CanSave(Uri uri)
        {
            return false;
        }

        /// <summary>
        /// Null and non-file URIs throw NotSupportedException here instead of returning null; the
        /// password is converted to plain text only when one is given, and null goes on to
        /// GetConnectionString.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposable object is returned to the caller.")]
        public INodeContainer Open(Uri uri, String userName, SecureString password)
        {
            if (uri == null || !uri.IsFile)
                throw new NotSupportedException();

            // The container is disposed here on any import error, and is otherwise handed to the
            // caller, who owns its disposal.
            var container = new NodeContainer();

            using (var connection = new SqlCeConnection(GetConnectionString(uri.LocalPath, password != null ? password.ToPlaintext() : null)))
            {
                try
                {
                    connection.Open();

                    // Each import issues its own query on the one open connection and adds nodes
                    // in this order: type nodes, attribute and input-map definitions, then
                    // entities.
                    ImportEntityTypes(connection, container);
                    ImportAttributes(connection, container);
                    ImportEntities(connection, container);
                }
                catch (SqlCeException ex)
                {
                    // The container is disposed before the exception is translated, so no partly
                    // filled container escapes.
                    container.Dispose();

                    // Throw a more user friendly exception for attempting to open a file with an invalid password.
                    if (ex.NativeError == 25028)
                        throw new InvalidCredentialsException(ex.Message, ex);

                    // Any other database error, including one raised by the import queries,
                    // surfaces as an invalid file format with the original exception kept as the
                    // inner exception.
                    throw new InvalidDataException(Resources.InvalidDataException_InvalidFileFormat, ex);
                }
                catch
                {
                    // Other errors, such as an unsupported type, dispose it too.
                    container.Dispose();
                    // InvalidDataException from an unsupported type or configuration lands here
                    // and is rethrown unchanged with its stack trace.
                    throw;
                }
            }

            return container;
        }

        public void Save(INodeContainer container, Uri uri, String userName, SecureString password)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the connection string with DbConnectionStringBuilder, which quotes values as
        /// needed, so a password containing ';' or '=' stays intact.
        /// </summary>
        private static String GetConnectionString(String filename, String password)
        {
            if (String.IsNullOrEmpty(password))
            {
                // A null or empty password is replaced by a fixed password held in the code, so
                // both open the file the same way.
                var buffer = Convert.FromBase64String("UExBQ0VIT0xERVI=");
                password = Encoding.ASCII.GetString(buffer);
            }

            var builder = new DbConnectionStringBuilder();
            builder["Data Source"] = filename;
            builder["Password"] = password;
            builder["Encrypt"] = "true";
            // Exclusive mode keeps other connections off the file for as long as this one stays
            // open.
            builder["Mode"] = "Exclusive";

            return builder.ConnectionString;
        }

        /// <summary>
        /// Creates one definition node per distinct (Type, Name) pair, for attributes (type 1) and
        /// input maps (type 3), labelled with the name as stored; any type other than 0 to 3 aborts
        /// the import.
        /// </summary>
        private static void ImportAttributes(SqlCeConnection connection, INodeContainer container)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT DISTINCT Type, Name FROM Attributes ORDER BY Type, Name;";

                using var reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult);

                while (reader.Read())
                {
                    Int32 type = reader.GetInt32(0);
                    String name = reader.GetString(1);

                    Uri uri;
                    object rdfType;

                    switch (type)
                    {
                        // Types 0 and 2 are per-entity configuration and comment values, handled
                        // in ImportEntities, so they get no definition node.
                        case 0:
                        case 2:
                            continue;
                        case 1:
                            uri = Legacy.Attribute(name);
                            rdfType = Hvs.Attribute;
                            break;
                        case 3:
                            uri = Legacy.InputMap(name);
                            rdfType = Hvs.InputMap;
                            break;
                        default:
                            throw new InvalidDataException("Unsupported type '" + type + "'.");
                    }

                    // The label keeps the stored case, while the URI comes from the upper-cased
                    // name.
                    var node = new Node(uri);
                    node[Rdf.Type] = rdfType;
                    node[Rdfs.Label] = name;

                    container.Add(node);
                }
            }
        }

        /// <summary>
        /// Builds one node per entity from a join of entities and their attributes, ordered by
        /// EntityID so each entity's rows are consecutive. The inner join means an entity with no
        /// attribute rows yields no row and therefore no node.
        /// </summary>
        private static void ImportEntities(SqlCeConnection connection, INodeContainer container)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT E.EntityID, E.ParentID, E.Type, E.Name, A.Type, A.Name, A.Value FROM Entities E JOIN Attributes A ON A.EntityID = E.EntityID ORDER BY E.EntityID, A.Type, A.Name;";

                using var reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult);

                // node and id track the entity being built; comment collects its type-2 values
                // until the node is flushed.
                Node node = null;
                Guid id = Guid.Empty;
                StringBuilder comment = new StringBuilder();

                while (reader.Read())
                {
                    Guid entityId = reader.GetGuid(0);
                    // A null ParentID becomes Guid.Empty, which later means no parent reference is
                    // written.
                    Guid parentId = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1);
                    String type = reader.GetString(2);
                    String name = reader.GetString(3);
                    Int32 attributeType = reader.GetInt32(4);
                    String attributeName = reader.GetString(5);
                    // A null value becomes empty and is then skipped by the length check below.
                    String value = reader.IsDBNull(6) ? String.Empty : reader.GetString(6);

                    // Entity fields are read from the first row of each entity only. For rows A,
                    // A, B, row 1 starts A, row 2 only adds attributes, row 3 adds A to the
                    // container and starts B, and B is added after the loop.
                    if (node == null || entityId != id)
                    {
                        if (node != null)
                        {
                            // The comment buffer is cleared only when it was used, so it is always
                            // empty when the next entity starts.
                            if (comment.Length > 0)
                            {
                                node[Rdfs.Comment] = comment.ToString();
                                comment.Clear();
                            }

                            container.Add(node);
                        }

                        // The node URI comes from the entity GUID the same way as the parent
                        // reference below, so a child's parent value matches its parent's node
                        // URI.
                        node = new Node(Hv.Guid(entityId));

                        node[Rdfs.Label] = name;

                        switch (type)
                        {
                            case "Root":
                                node[Rdf.Type] = Hvs.Root;
                                break;
                            case "Folder":
                                node[Rdf.Type] = Hvs.Folder;
                                break;
                            default:
                                // Custom type names go through Legacy.EntityType, giving the same
                                // URI as the type node created by ImportEntityTypes.
                                node[Rdf.Type] = Legacy.EntityType(type);
                                break;
                        }

                        if (parentId != Guid.Empty)
                            node[Hvs.Parent] = Hv.Guid(parentId);

                        id = entityId;
                    }

                    if (value.Length > 0)
                    {
                        switch (attributeType)
                        {
                            // Configuration names are compared upper-cased. Three known names are
                            // dropped, WORDWRAP is stored only when it parses as true, and any
                            // other name aborts the whole open.
                            case 0:
                                switch (attributeName.ToUpperInvariant())
                                {
                                    case "LISTWIDTHS":
                                        break;
                                    case "LISTCOLUMNS":
                                        break;
                                    case "VIEW":
                                        break;
                                    case "WORDWRAP":
                                        Boolean wordWrap;
                                        if (Boolean.TryParse(value, out wordWrap) && wordWrap)
                                            node[Hvs.WordWrap] = true;
                                        break;
                                    default:
                                        throw new InvalidDataException("Unsupported configuration '" + attributeName + "'.");
                                }
                                break;
                            case 1:
                                // Stored under the same URI as the definition node that
                                // ImportAttributes built for this name.
                                node[Legacy.Attribute(attributeName)] = value;
                                break;
                            case 2:
                                // Comment values are concatenated with no separator, in A.Name
                                // order because of the query's ORDER BY.
                                comment.Append(value);  // The value will be added later after all comments are added.
                                break;
                            case 3:
                                // The value names an attribute, so the input map points to that
                                // attribute's URI rather than holding text.
                                node[Legacy.InputMap(attributeName)] = Legacy.Attribute(value);
                                break;
                            default:
                                throw new InvalidDataException("Unsupported type '" + attributeType + "'.");
                        }
                    }
                }

                // The last entity is never flushed inside the loop; node is still null here only
                // when the query returned no rows.
                if (node != null)
                {
                    if (comment.Length > 0)
                        node[Rdfs.Comment] = comment.ToString();

                    container.Add(node);
                }
            }
        }

        /// <summary>
        /// Creates a type node for each row of Types except the built-in Root and Folder, which
        /// ImportEntities maps to Hvs.Root and Hvs.Folder instead.
        /// </summary>
        private static void ImportEntityTypes(SqlCeConnection connection, INodeContainer container)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Name, Icons, Children FROM Types ORDER BY Name;";

                using var reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult);

                while (reader.Read())
                {
                    String name = reader.GetString(0);

                    // We ignore the built-in types.
                    if (name == "Root" || name == "Folder")
                        continue;

                    // Empty elements are dropped, so a stored empty string gives no icon and no
                    // child type.
                    String[] icons = reader.IsDBNull(1) ? new String[0] : reader.GetString(1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Child names are not trimmed, so "A, B" yields " B", whose URI differs from
                    // that of "B".
                    String[] children = reader.IsDBNull(2) ? new String[0] : reader.GetString(2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    var node = new Node(Legacy.EntityType(name));

                    node[Rdf.Type] = Hvs.Type;
                    node[Rdfs.Label] = name;

                    // Add the icons if there are any.
                    if (icons.Length > 0)
                    {
                        // The first icon is the default and the second the selected one, while a
                        // single icon serves as both. For "a.png,b.png,c.png" the default is
                        // a.png, the selected icon is b.png, and c.png is ignored.
                        node[Hvs.DefaultIcon] = icons[0];

                        if (icons.Length > 1)
                            node[Hvs.SelectedIcon] = icons[1];
                        else
                            node[Hvs.SelectedIcon] = icons[0];
                    }

                    // Add the child entity types.
                    foreach (var typeName in children)
                    {
                        // Each child name becomes a URI through Legacy.EntityType, matching the
                        // URI of that type's own node when the name is spelled the same apart from
                        // case.
                        node.Add(Hvs.RestrictedChild, Legacy.EntityType(typeName));
                    }

                    container.Add(node);
                }
            }
        }
    }
}
