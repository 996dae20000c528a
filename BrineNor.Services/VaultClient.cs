/*
 * Wraps an IVaultData store in one client object that opens or creates a vault file and forwards
 * most entity, entity type, attribute and text operations to that store. It also keeps an
 * encryptor keyed by the current password. Only Create, Open and ChangePassword set the encryptor,
 * so one of them must run before exporting an attribute that needs encryption. ExportXml walks the
 * entity tree recursively through GetEntities and writes nested Entity elements, encrypting Data
 * attributes whose names suggest passwords or PINs. GetRootEntity keeps a single Root entity at
 * the top of the tree, and GetErrorMessage turns store exception text into short messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.IO;
using BrineNor.Data;
using RenteTo;
using RenteTo.Common;
using BrineNor.Data.SqlCe;

namespace BrineNor.Services
{
    public class VaultClient : IDisposable
    {
        /// <summary>
        /// Built from the password given to Create, Open or ChangePassword, and null until one of
        /// them has run.
        /// </summary>
        protected HandyEncryptor encryptor;

        /// <summary>
        /// Set by the constructor and cleared by Dispose when the store is disposable; every
        /// forwarding method reads it.
        /// </summary>
        protected IVaultData Data { get; private set; }

        public string FileName
        {
            get { return Data.FileName; }
        }

        /// <summary>
        /// Uses a VaultSqlCeData store by default.
        /// </summary>
        public VaultClient()
            : this(new VaultSqlCeData())
        {
        }

        public VaultClient(IVaultData data)
        {
            Data = data;
        }

        /// <summary>
        /// The store changes the password first, so the encryptor is replaced only if that call
        /// returns without throwing, and a failed change keeps the old key.
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            Data.ChangePassword(oldPassword, newPassword);
            encryptor = new HandyEncryptor(newPassword);
        }

        public void Close()
        {
            Data.Close();
        }

        /// <summary>
        /// After the store creates the file, two types are registered from comma separated lists:
        /// Folder may hold Folder and Item children, and Item gets a null children list.
        /// </summary>
        public void Create(string filename, string password)
        {
            Data.Create(filename, password);

            CreateEntityType("Folder", "List", "folder_closed,folder_open", "Folder,Item");
            CreateEntityType("Item", "Combo,Grid,Text", "table", null);

            encryptor = new HandyEncryptor(password);
        }

        public void CreateEntity(VaultEntity entity)
        {
            Data.CreateEntity(entity);
        }

        /// <summary>
        /// The parent must be non-null because its EntityID is read, and the store makes the name
        /// unique under that parent before saving. With inheritAttributes, every attribute name the
        /// store reports for the parent is added to the child as a Data attribute with a null
        /// value, so names are copied but values are not.
        /// </summary>
        public VaultEntity CreateEntity(VaultEntity parentEntity, string typeName, string entityName, bool inheritAttributes)
        {
            var entity = new VaultEntity();

            entity.ParentID = parentEntity.EntityID;
            entity.TypeName = typeName;
            entity.Name = Data.GetUniqueEntityName(parentEntity, entityName);

            CreateEntity(entity);

            if (inheritAttributes)
            {
                var attributesToInherit = new NameValueCollection();

                foreach (var attributeName in GetAttributeNames(parentEntity))
                {
                    attributesToInherit.Add(attributeName, null);
                }

                UpdateAttributes(entity, AttributeType.Data, attributesToInherit);
            }

            return entity;
        }

        /// <summary>
        /// Each argument is a delimited string such as "Folder,Item", wrapped in a
        /// DelimitedStringCollection; the type is stored and then returned to the caller.
        /// </summary>
        public VaultEntityType CreateEntityType(string typeName, string views, string icons, string children)
        {
            var entityType = new VaultEntityType();

            entityType.Name = typeName;
            entityType.Views = new DelimitedStringCollection(views);
            entityType.Icons = new DelimitedStringCollection(icons);
            entityType.Children = new DelimitedStringCollection(children);

            CreateEntityType(entityType);

            return entityType;
        }

        public void CreateEntityType(VaultEntityType entityType)
        {
            Data.CreateEntityType(entityType);
        }

        public void DeleteEntity(VaultEntity entity)
        {
            Data.DeleteEntity(entity);
        }

        public void DeleteEntityType(VaultEntityType entityType)
        {
            Data.DeleteEntityType(entityType);
        }

        public void ExportXml(VaultEntity entity, string filename)
        {
            // The using block disposes the writer, which flushes the written XML to the file even
            // if export throws partway.
            using (var writer = XmlWriter.Create(filename))
            {
                ExportXml(entity, writer);
            }
        }

        /// <summary>
        /// Writes one Entity element with id, name and type, then up to three Attributes groups, an
        /// optional Text element and an Entities wrapper holding the children recursively. A
        /// deleted entity is skipped together with its whole subtree.
        /// </summary>
        private void ExportXml(VaultEntity entity, XmlWriter writer)
        {
            if (entity.Deleted) return;

            writer.WriteStartElement("Entity");
            writer.WriteAttributeString("id", entity.EntityID.ToString());
            writer.WriteAttributeString("name", entity.Name);
            writer.WriteAttributeString("type", entity.TypeName);

            ExportXml(entity, writer, AttributeType.Data, "Data");
            ExportXml(entity, writer, AttributeType.Configuration, "Configuration");
            ExportXml(entity, writer, AttributeType.InputMap, "InputMap");

            var text = GetText(entity);

            // A null or empty text produces no Text element.
            if (!string.IsNullOrEmpty(text))
            {
                writer.WriteStartElement("Text");
                writer.WriteString(text);
                writer.WriteEndElement();
            }

            var children = GetEntities(entity);
            // The Entities wrapper opens only at the first child, so a leaf gets no empty Entities
            // element, and it is closed only if it was opened.
            bool hasChildren = false;

            foreach (var child in children)
            {
                if (!hasChildren)
                {
                    writer.WriteStartElement("Entities");
                    hasChildren = true;
                }

                ExportXml(child, writer);
            }

            if (hasChildren)
            {
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an Attributes element named by attributeName only when the entity has at least
        /// one attribute of that type.
        /// </summary>
        private void ExportXml(VaultEntity entity, XmlWriter writer, AttributeType attributeType, string attributeName)
        {
            var attributes = GetAttributes(entity, attributeType);

            if (attributes.Count > 0)
            {
                writer.WriteStartElement("Attributes");
                writer.WriteAttributeString("name", attributeName);

                foreach (string name in attributes)
                {
                    // A null value is written as an empty string, and that empty string is also
                    // what gets encrypted.
                    var value = attributes[name] ?? string.Empty;

                    writer.WriteStartElement("Attribute");
                    writer.WriteAttributeString("name", name);

                    if (attributeType == AttributeType.Data)
                    {
                        // The match is a case-insensitive substring test under the current
                        // culture, so "Password", "ATM PIN" and even "Spinner" are encrypted and
                        // marked encrypted="True", while other Data values and all Configuration
                        // and InputMap values stay plain.
                        if (name.IndexOf("password", StringComparison.CurrentCultureIgnoreCase) >= 0
                            || name.IndexOf("pin", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            value = encryptor.Encrypt(value);
                            writer.WriteAttributeString("encrypted", "True");
                        }
                    }

                    writer.WriteAttributeString("value", value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        public string GetAttribute(VaultEntity entity, AttributeType attributeType, string attributeName)
        {
            return Data.GetAttribute(entity, attributeType, attributeName);
        }

        public string[] GetAttributeNames(VaultEntity parentEntity)
        {
            return Data.GetAttributeNames(parentEntity);
        }

        public NameValueCollection GetAttributes(VaultEntity entity, AttributeType attributeType)
        {
            return Data.GetAttributes(entity, attributeType);
        }

        public IList<VaultEntity> GetEntities(VaultEntity parentEntity)
        {
            return Data.GetEntities(parentEntity);
        }

        public VaultEntity GetEntity(VaultEntity parentEntity, string entityName)
        {
            return Data.GetEntity(parentEntity, entityName);
        }

        public VaultEntityType GetEntityType(VaultEntity entity)
        {
            return GetEntityType(entity.TypeName);
        }

        public VaultEntityType GetEntityType(string typeName)
        {
            return Data.GetEntityType(typeName);
        }

        public IList<VaultEntityType> GetEntityTypes()
        {
            return Data.GetEntityTypes();
        }

        /// <summary>
        /// Checks message substrings in order and returns the first match. For example, a message
        /// naming FK_Attributes_EntityID yields "The folder is not empty." Unmatched messages are
        /// returned unchanged.
        /// </summary>
        public static string GetErrorMessage(Exception ex)
        {
            if (ex.Message.Contains("FK_Entities_ParentID") || ex.Message.Contains("FK_Attributes_EntityID"))
            {
                return "The folder is not empty.";
            }
            else if (ex.Message.Contains("IX_Entities_ParentID_Name"))
            {
                return "A folder with that name already exists.";
            }
            else if (ex.Message.Contains("password does not match") || ex.Message.Contains("password specified"))
            {
                return "The password is invalid.";
            }
            else if (ex.Message.Contains("String truncation"))
            {
                return "Data is too big for storage.";
            }

            return ex.Message;
        }

        public string GetText(VaultEntity entity)
        {
            return Data.GetText(entity);
        }

        public void MoveEntity(VaultEntity parentEntity, VaultEntity entity)
        {
            Data.MoveEntity(parentEntity, entity);
        }

        public void Open(string filename, string password)
        {
            // The encryptor is built only after the store opens successfully.
            Data.Open(filename, password);

            encryptor = new HandyEncryptor(password);
        }

        public void SetAttribute(VaultEntity entity, AttributeType attributeType, string attributeName, string value)
        {
            Data.SetAttribute(entity, attributeType, attributeName, value);
        }

        public void UpdateAttributes(VaultEntity entity, AttributeType attributeType, NameValueCollection attributes)
        {
            Data.UpdateAttributes(entity, attributeType, attributes);
        }

        public void UpdateEntity(VaultEntity entity)
        {
            Data.UpdateEntity(entity);
        }

        public void UpdateEntityType(VaultEntityType entityType)
        {
            Data.UpdateEntityType(entityType);
        }

        public void UpdateText(VaultEntity entity, string text)
        {
            Data.UpdateText(entity, text);
        }

        /// <summary>
        /// Calls Dispose(false), which does nothing, so the store is released only through an
        /// explicit Dispose.
        /// </summary>
        ~VaultClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Data is cleared only when the store implements IDisposable. A second call finds Data
        /// null, the cast yields null, and nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                var disposable = Data as IDisposable;

                if (disposable != null)
                {
                    disposable.Dispose();
                    Data = null;
                }
            }
        }

        /// <summary>
        /// Registers the Root type if it is missing, then reads the top-level entities, those whose
        /// parent is null.
        /// </summary>
        public VaultEntity GetRootEntity()
        {
            var entityType = GetEntityType("Root");

            if (entityType == null)
            {
                CreateEntityType("Root", "List", "chest,chest", "Folder");
            }

            var rootEntities = GetEntities(null);

            // Returns the existing root only when there is exactly one top-level entity and it is
            // of type Root. Zero entities give a new empty root, two entities give a new root
            // holding both, and one non-Root entity is moved under a new root.
            if (rootEntities.Count == 0
                || rootEntities.Count > 1
                || rootEntities[0].TypeName != "Root")
            {
                // No single root entity was found

                var parentEntity = new VaultEntity();

                parentEntity.TypeName = "Root";
                // The root is named after the vault file without directory or extension, so
                // "C:\Vaults\Home.sdf" becomes "Home".
                parentEntity.Name = Path.GetFileNameWithoutExtension(FileName);

                CreateEntity(parentEntity);

                // Migrate orphaned folders into new root entity

                foreach (var entity in rootEntities)
                {
                    // Every previous top-level entity moves under the new root, including any Root
                    // entities when several existed.
                    MoveEntity(parentEntity, entity);
                }

                return parentEntity;
            }

            return rootEntities[0];
        }
    }
}
