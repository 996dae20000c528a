using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using RenteTo.Common;
using BrineNor.Data;
using BrineNor.Data.SqlCe;

namespace BrineNor.Services
{
	/// <summary>
	/// <para>
	/// Interfaces with BrineNor SQL CE data provider to provide high-level database operations.
	/// </para>
	/// </summary>
	public class BrineNorService : IBrineNorService, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorService"/> class.
		/// </summary>
		/// <param name="data">BrineNor data provider.</param>
		public BrineNorService(IBrineNorDataProvider data)
		{
			// The provider is used by the seeding below, so it must be set before any other step
			// in this constructor.
			dataProvider = data;

			// Add displayable entity types.
			CreateEntityType("Folder", "List", "folder_closed,folder_open", "Folder,Item");
			// Item takes a null child list, so no entity type is listed as a child of an item.
			CreateEntityType("Item", "Combo,Grid,Text", "row", null);
			// These three calls run on every construction, including when an existing file is
			// opened, not only for a new file.
			CreateEntityType("Root", "List", "chest,chest", "Folder");

			// Create initial database if database is empty or has multiple root-level entities, meaning that a version
			// 1.0 database was migrated.
			IList<Entity> rootLevelEntities = dataProvider.GetEntities(null);
			// The order of the tests matters: the count checks come first so that
			// rootLevelEntities[0] is only read when exactly one entity exists. A single
			// root-level entity whose type is not Root also takes this path and ends up under a
			// new root.
			if (rootLevelEntities.Count == 0 || rootLevelEntities.Count > 1
				|| rootLevelEntities[0].TypeName != "Root")
			{
				// Create root entity.
				Entity root = new Entity();
				root.TypeName = "Root";
				root.Name = "New Database";
				// The root is written straight to the provider because CreateEntity requires a
				// parent and takes ParentId from it. A root has no parent, and its name does not
				// pass through GetUniqueEntityName.
				dataProvider.CreateEntity(root);

				// Check empty.
				if (rootLevelEntities.Count == 0)
				{
					// Web Sites |- RenteTo
					Entity webSites = CreateEntity(root, "Folder", "Web Sites", false);
					// Starter entries do not inherit attributes, because the new folder has
					// nothing to pass down.
					Entity renteTo = CreateEntity(webSites, "Item", "RenteTo", false);

					NameValueCollection values = new NameValueCollection();
					values.Add("URL", "http://www.renteto.com");
					// The URL goes into the public attribute set.
					UpdateAttributeValues(renteTo, AttributeSet.Public, values);
				}
				else
				{
					// Move migration entities under the root level folder.
					foreach (Entity entity in rootLevelEntities)
					{
						// The list was read before the root was created, so the new root is never
						// moved under itself.
						dataProvider.MoveEntity(root, entity);
					}
				}
			}
		}

		/// <summary>
		/// Finalizes the instance.
		/// </summary>
		~BrineNorService()
		{
			Dispose(false);
		}

		#endregion

		#region "Methods"

		/// <summary>
		/// Changes the database encryption password.
		/// </summary>
		/// <param name="oldPassword">The old encryption password.</param>
		/// <param name="newPassword">The new encryption password.</param>
		public void ChangePassword(String oldPassword, String newPassword)
		{
			// Not safe but the method is used only if this is a SQL CE data provider and it has a similar method to
			// do what it needs to do.
			BrineNorSqlCeDataProvider sqlCe = dataProvider as BrineNorSqlCeDataProvider;
			// With any other provider the call does nothing and raises no error, so the password
			// stays unchanged.
			if (sqlCe != null)
			{
				sqlCe.ChangePassword(oldPassword, newPassword);
			}
		}

		/// <summary>
		/// Creates a new database entity.
		/// </summary>
		/// <param name="parentEntity">Parent entity.</param>
		/// <param name="typeName">Entity type name.</param>
		/// <param name="entityName">Name for the new entity.</param>
		/// <param name="inheritAttributes">True to inherit public attributes of parent.</param>
		/// <returns>Created database entity.</returns>
		public Entity CreateEntity(Entity parentEntity, String typeName, String entityName, bool inheritAttributes)
		{
			// Check argument.
			if (parentEntity == null)
			{
				throw new ArgumentNullException("parentEntity");
			}

			// Create entity.
			Entity entity = new Entity();
			entity.ParentId = parentEntity.EntityId;
			entity.TypeName = typeName;
			// The stored name comes from the provider and can differ from entityName, so callers
			// should read entity.Name from the returned object.
			entity.Name = dataProvider.GetUniqueEntityName(parentEntity, entityName);
			// The entity must exist in the store before its attributes can be written below.
			dataProvider.CreateEntity(entity);

			// Check inherit attributes.
			if (inheritAttributes)
			{
				// Add attribute names.
				NameValueCollection attributes = new NameValueCollection();
				foreach (String attributeName in GetChildAttributeNames(parentEntity))
				{
					// Only names are supplied here, each with an empty value. Any filling from the
					// parent is left to the provider.
					attributes.Add(attributeName, String.Empty);
				}

				// Update attributes values inheriting from parent.
				UpdateAttributeValues(entity, AttributeSet.Public, attributes);
			}

			return entity;
		}

		/// <summary>
		/// Deletes a database entity.
		/// </summary>
		/// <param name="entity">Database entity.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		/// </exception>
		public void DeleteEntity(Entity entity)
		{
			dataProvider.DeleteEntity(entity);
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the value of an entity's attribute.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="attributeSet">Attribute set.</param>
		/// <param name="attributeName">Attribute name.</param>
		/// <returns>Attribute value</returns>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		/// </exception>
		public String GetAttributeValue(Entity entity, AttributeSet attributeSet, String attributeName)
		{
			return dataProvider.GetAttributeValue(entity, attributeSet, attributeName);
		}

		/// <summary>
		/// Gets the values of all attributes of an entity.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="attributeSet">Attribute set.</param>
		/// <returns>Name-value collection of attributes.</returns>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		/// </exception>
		public NameValueCollection GetAttributeValues(Entity entity, AttributeSet attributeSet)
		{
			return dataProvider.GetAttributeValues(entity, attributeSet);
		}

		/// <summary>
		/// Gets entity child attribute names for this entity.
		/// </summary>
		/// <param name="parentEntity">Parent entity.</param>
		/// <returns>A list of attribute names.</returns>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="parentEntity"/> parameter is a null reference.</para>
		/// </exception>
		public String[] GetChildAttributeNames(Entity parentEntity)
		{
			return dataProvider.GetChildAttributeNames(parentEntity);
		}

		/// <summary>
		/// Gets database entities for a parent entity.
		/// </summary>
		/// <param name="parentEntity">Parent entity or null for root-level entities.</param>
		/// <returns>List of entities.</returns>
		public IList<Entity> GetEntities(Entity parentEntity)
		{
			return dataProvider.GetEntities(parentEntity);
		}

		/// <summary>
		/// Gets entity type.
		/// </summary>
		/// <param name="typeName">Type name.</param>
		/// <returns>Entity type.</returns>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="typeName"/> parameter is a null reference.</para>
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		///		<para>The <paramref name="typeName"/> parameter is a zero length string.</para>
		/// </exception>
		public EntityType GetEntityType(String typeName)
		{
			return dataProvider.GetEntityType(typeName);
		}

		/// <summary>
		/// Gets an entity's text.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <returns>Entity text.</returns>
		public String GetText(Entity entity)
		{
			return dataProvider.GetText(entity);
		}

		/// <summary>
		/// Moves a database entity to a new parent.
		/// </summary>
		/// <param name="parentEntity">Parent entity.</param>
		/// <param name="entity">Entity.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="parentEntity"/> parameter is a null reference.</para>
		///		<para>-or-</para>
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		/// </exception>
		public void MoveEntity(Entity parentEntity, Entity entity)
		{
			dataProvider.MoveEntity(parentEntity, entity);
		}

		/// <summary>
		/// Sets an attribute's value.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="attributeSet">Attribute set.</param>
		/// <param name="attributeName">Attribute name.</param>
		/// <param name="value">Attribute value.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		///		<para>-or-</para>
		///		<para>The <paramref name="attributeName"/> parameter is a null reference.</para>
		///		<para>-or-</para>
		///		<para>The <paramref name="value"/> parameter is a null reference.</para>
		/// </exception>
		public void SetAttributeValue(Entity entity, AttributeSet attributeSet, String attributeName, String value)
		{
			dataProvider.SetAttributeValue(entity, attributeSet, attributeName, value);
		}

		/// <summary>
		/// Sets an entity's text.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="text">Text.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		/// </exception>
		public void SetText(Entity entity, String text)
		{
			dataProvider.SetText(entity, text);
		}

		/// <summary>
		/// Updates an entity's attribute values.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="attributeSet">Attribute set.</param>
		/// <param name="values">Name-value collection of attributes.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		///		<para>-or-</para>
		///		<para>The <paramref name="values"/> parameter is a null reference.</para>
		/// </exception>
		public void UpdateAttributeValues(Entity entity, AttributeSet attributeSet, NameValueCollection values)
		{
			dataProvider.UpdateAttributeValues(entity, attributeSet, values);
		}

		/// <summary>
		/// Updates the name of a database entity.
		/// </summary>
		/// <param name="entity">Database entity.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entity"/> parameter is a null reference.</para>
		/// </exception>
		public void UpdateEntity(Entity entity)
		{
			dataProvider.UpdateEntity(entity);
		}

		/// <summary>
		/// Updates an entity type.  The entity type model is all data, not methods, so as long as the model
		/// namespace in the DLL does not change this method ensures the entity type is in line with the method.
		/// </summary>
		/// <param name="entityType">Entity type.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="entityType"/> parameter is a null reference.</para>
		/// </exception>
		public void UpdateEntityType(EntityType entityType)
		{
			dataProvider.UpdateEntityType(entityType);
		}

		/// <summary>
		/// Disposes the instance and frees resources.
		/// </summary>
		/// <param name="disposing">Value that indicates whether to dispose managed and unmanaged resources
		/// (true) or only unmanaged resources (false).</param>
		protected virtual void Dispose(bool disposing)
		{
			// On the finalizer path (disposing false) the provider is not touched, because it may
			// already have been finalized.
			if (disposing)
			{
				IDisposable data = dataProvider as IDisposable;
				if (data != null)
				{
					data.Dispose();
					// The field is cleared only when the provider was disposable. Once cleared,
					// further calls on this instance fail.
					dataProvider = null;
				}
			}
		}

		#endregion

		#region "Class Methods"

		/// <summary>
		/// Creates entity type if it does not exist.
		/// </summary>
		/// <param name="typeName">Type name.</param>
		/// <param name="views">Views.</param>
		/// <param name="icons">Icons.</param>
		/// <param name="children">Children.</param>
		private void CreateEntityType(String typeName, String views, String icons, String children)
		{
			// Views, Icons and Children are each parsed from a comma-separated string. Folder's
			// icons come as a closed,open pair.
			EntityType entityType = new EntityType();
			entityType.Name = typeName;
			entityType.Views.Parse(views);
			entityType.Icons.Parse(icons);
			entityType.Children.Parse(children);
			dataProvider.CreateEntityType(entityType);
		}

		#endregion

		#region "Fields"

		private IBrineNorDataProvider dataProvider;

		#endregion
	}
}
