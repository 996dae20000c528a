/*
 * Declares storage operations for entities and entity types. It creates, updates, deletes and
 * moves entities, looks up types by name, and reads or writes attribute values grouped by
 * AttributeSet, plus a separate text value per entity. Lookups of entities, child listings and
 * name checks all take the parent entity.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

using RenteTo.Common;

namespace BrineNor.Data
{
    public interface IBrineNorDataProvider
    {

        void CreateEntity(Entity entity);

        void CreateEntityType(EntityType entityType);

        void DeleteEntity(Entity entity);

        void DeleteEntityType(EntityType entityType);

        /// <summary>
        /// Reads one named attribute from the chosen attribute group of an entity.
        /// </summary>
        string GetAttributeValue(Entity entity, AttributeSet attributeSet, string attributeName);

        NameValueCollection GetAttributeValues(Entity entity, AttributeSet attributeSet);

        string[] GetChildAttributeNames(Entity parentEntity);

        IList<Entity> GetEntities(Entity parentEntity);

        Entity GetEntity(Entity parentEntity, string entityName);

        EntityType GetEntityType(string typeName);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The method is perceivably slower than the time that is required to set or get the value of a field.")]
        IList<EntityType> GetEntityTypes();

        string GetText(Entity entity);

        string GetUniqueEntityName(Entity parentEntity, string entityName);

        void MoveEntity(Entity parentEntity, Entity entity);

        void SetAttributeValue(Entity entity, AttributeSet attributeSet, string attributeName, string value);

        void SetText(Entity entity, string text);

        /// <summary>
        /// Writes a whole NameValueCollection for one attribute group, unlike SetAttributeValue,
        /// which writes a single name.
        /// </summary>
        void UpdateAttributeValues(Entity entity, AttributeSet attributeSet, NameValueCollection values);

        void UpdateEntity(Entity entity);

        void UpdateEntityType(EntityType entityType);

    }
}
