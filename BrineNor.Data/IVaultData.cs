#region Namespaces

using System.Collections.Generic;
using System.Collections.Specialized;

#endregion

namespace BrineNor.Data
{
	#region Interface

	/// <summary>
	/// The generic interface for reading and writing data to storage. This implementation
	/// must be thread-safe because data may be loaded and saved from both the main thread
	/// and the background thread.
	/// </summary>
	public interface IVaultData
	{
		#region Properties

		#region FileName

		/// <summary>
		/// The file that contains all the data.
		/// </summary>
		string FileName { get; }

		#endregion

		#endregion

		#region Methods

		#region Open

		/// <summary>
		/// Opens the file and loads the data.
		/// </summary>
		/// <param name="filename">The name of the file to open.</param>
		/// <param name="password">The password to open the file.</param>
		void Open(string filename, string password);

		#endregion

		#region Create

		/// <summary>
		/// Creates a new data file.
		/// </summary>
		/// <param name="filename">The name of the file to create.</param>
		/// <param name="password">The password to encrypt the data.</param>
		void Create(string filename, string password);

		#endregion

		#region Close

		/// <summary>
		/// Closes the file and releases all resources.
		/// </summary>
		void Close();

		#endregion

		#region ChangePassword

		/// <summary>
		/// Changes the password used to open the data file.
		/// </summary>
		/// <param name="oldPassword">The old password.</param>
		/// <param name="newPassword">The new password.</param>
		void ChangePassword(string oldPassword, string newPassword);

		#endregion

		#region Entities

		#region GetEntities

		/// <summary>
		/// Gets the child entities of the specified parent entity.
		/// </summary>
		/// <param name="parentEntity">The parent entity.</param>
		/// <returns>The child entities.</returns>
		IList<VaultEntity> GetEntities(VaultEntity parentEntity);

		#endregion

		#region CreateEntity

		/// <summary>
		/// Creates a new entity.
		/// </summary>
		/// <param name="entity">The entity to create.</param>
		void CreateEntity(VaultEntity entity);

		#endregion

		#region UpdateEntity

		/// <summary>
		/// Updates an existing entity.
		/// </summary>
		/// <param name="entity">The information to save to the entity.</param>
		void UpdateEntity(VaultEntity entity);

		#endregion

		#region DeleteEntity

		/// <summary>
		/// Deletes an entity.
		/// </summary>
		/// <param name="entity">The entity to delete.</param>
		void DeleteEntity(VaultEntity entity);

		#endregion

		#region GetEntity

		/// <summary>
		/// Gets the specified entity based on the parent and entity name.
		/// </summary>
		/// <param name="parentEntity">The parent entity.</param>
		/// <param name="entityName">The name of the vault entity.</param>
		/// <returns>A specific entity.</returns>
		VaultEntity GetEntity(VaultEntity parentEntity, string entityName);

		#endregion

		#region GetUniqueEntityName

		/// <summary>
		/// Gets a unique entity name.
		/// </summary>
		/// <param name="parentEntity">The parent entity.</param>
		/// <param name="entityName">The entity name to check.</param>
		/// <returns>A unique entity name.</returns>
		string GetUniqueEntityName(VaultEntity parentEntity, string entityName);

		#endregion

		#region MoveEntity

		/// <summary>
		/// Moves an entity from one parent to another.
		/// </summary>
		/// <param name="parentEntity">The new parent entity.</param>
		/// <param name="entity">The entity to move.</param>
		void MoveEntity(VaultEntity parentEntity, VaultEntity entity);

		#endregion

		#endregion

		#region EntityTypes

		#region GetEntityTypes

		/// <summary>
		/// Gets all the current entity types.
		/// </summary>
		/// <returns>All the current entity types.</returns>
		IList<VaultEntityType> GetEntityTypes();

		#endregion

		#region CreateEntityType

		/// <summary>
		/// Creates a new entity type.
		/// </summary>
		/// <param name="entityType">The entity type to create.</param>
		void CreateEntityType(VaultEntityType entityType);

		#endregion

		#region UpdateEntityType

		/// <summary>
		/// Updates information about an entity type.
		/// </summary>
		/// <param name="entityType">The entity type to update.</param>
		void UpdateEntityType(VaultEntityType entityType);

		#endregion

		#region DeleteEntityType

		/// <summary>
		/// Deletes an entity type.
		/// </summary>
		/// <param name="entityType">The entity type to delete.</param>
		void DeleteEntityType(VaultEntityType entityType);

		#endregion

		#region GetEntityType

		/// <summary>
		/// Gets the specified entity type.
		/// </summary>
		/// <param name="typeName">The name of the type to retrieve.</param>
		/// <returns>The specific entity type requested.</returns>
		VaultEntityType GetEntityType(string typeName);

		#endregion

		#endregion

		#region Values

		#region GetAttributes

		/// <summary>
		/// Gets the attributes for an entity.
		/// </summary>
		/// <param name="entity">The entity to act upon.</param>
		/// <param name="attributeType">The type of attribute to retrieve.</param>
		/// <returns>The attribute values.</returns>
		NameValueCollection GetAttributes(VaultEntity entity, AttributeType attributeType);

		#endregion

		#region GetAttributeNames

		/// <summary>
		/// Gets the names of all attributes for an entity.
		/// </summary>
		/// <param name="parentEntity">The entity to act upon.</param>
		/// <returns>The names of all attributes for an entity.</returns>
		string[] GetAttributeNames(VaultEntity parentEntity);

		#endregion

		#region UpdateAttributes

		/// <summary>
		/// Updates the attributes for an entity.
		/// </summary>
		/// <param name="entity">The entity to act upon.</param>
		/// <param name="attributeType">The type of attribute to retrieve.</param>
		/// <param name="attributes">The attributes to set.</param>
		void UpdateAttributes(VaultEntity entity, AttributeType attributeType, NameValueCollection attributes);

		#endregion

		#region GetAttribute

		/// <summary>
		/// Gets a single attribute for an entity.
		/// </summary>
		/// <param name="entity">The entity to act upon.</param>
		/// <param name="attributeType">The type of attribute to retrieve.</param>
		/// <param name="attributeName">The name of the attribute to retrieve.</param>
		/// <returns>A single attribute for an entity.</returns>
		string GetAttribute(VaultEntity entity, AttributeType attributeType, string attributeName);

		#endregion

		#region SetAttribute

		/// <summary>
		/// Sets a single attribute for an entity.
		/// </summary>
		/// <param name="entity">The entity to act upon.</param>
		/// <param name="attributeType">The type of attribute to retrieve.</param>
		/// <param name="attributeName">The name of the attribute to retrieve.</param>
		/// <param name="value">The value to set.</param>
		void SetAttribute(VaultEntity entity, AttributeType attributeType, string attributeName, string value);

		#endregion

		#region GetText

		/// <summary>
		/// Gets the text for an entity.
		/// </summary>
		/// <param name="entity">The entity to act upon.</param>
		/// <returns>The text for an entity.</returns>
		string GetText(VaultEntity entity);

		#endregion

		#region UpdateText

		/// <summary>
		/// Updates the text for an entity.
		/// </summary>
		/// <param name="entity">The entity to act upon.</param>
		/// <param name="text">The value to set.</param>
		void UpdateText(VaultEntity entity, string text);

		#endregion

		#endregion

		#endregion
	}

	#endregion
}
