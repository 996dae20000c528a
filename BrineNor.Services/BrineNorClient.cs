using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using BrineNor.Data;
using BrineNor.Data.SqlCe;

namespace BrineNor.Services
{
	/// <summary>
	/// Easy-to-use BrineNor client.
	/// </summary>
	public class BrineNorClient : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorClient"/> class.
		/// </summary>
		/// <param name="service">Service.</param>
		private BrineNorClient(IBrineNorService service)
		{
			this.service = service;
		}

		/// <summary>
		/// Finalizes the instance.
		/// </summary>
		~BrineNorClient()
		{
			Dispose(false);
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Creates a new BrineNor.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="password">Password.</param>
		/// <returns>BrineNor client.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "The method returns an IDisposable object wraps the object.")]
		public static BrineNorClient Create(String fileName, String password)
		{
			// All three locals start as null so the finally block can tell how far construction
			// got.
			BrineNorSqlCeDataProvider sqlCe = null;
			BrineNorService service = null;
			BrineNorClient client = null;
			try
			{
				// Create SQL CE data provider and service.
				sqlCe = BrineNorSqlCeDataProvider.Create(fileName, password);
				// From here on the service owns sqlCe, and disposing the service disposes the
				// provider as well.
				service = new BrineNorService(sqlCe);

				// Created wrapped client that owns the objects.
				client = new BrineNorClient(service);
			}
			finally
			{
				// A null client means an exception was thrown. The exception still propagates after
				// this cleanup, so Create never returns null.
				if (client == null)
				{
					// Dispose on failure.
					if (service != null)
					{
						// Disposing the service already disposes the provider, so sqlCe is
						// disposed only when the service was never built, which avoids disposing
						// it twice.
						service.Dispose();
					}
					else if (sqlCe != null)
					{
						sqlCe.Dispose();
					}
				}
			}
			// On success the caller owns the client and must dispose or close it to release the
			// database.
			return client;
		}

		/// <summary>
		/// Opens an existing BrineNor.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="password">Password.</param>
		/// <returns>BrineNor client or <c>null</c> if the file cannot be upgraded.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "The method returns an IDisposable object wraps the object.")]
		public static BrineNorClient Open(String fileName, String password)
		{
			BrineNorSqlCeDataProvider sqlCe = null;
			BrineNorService service = null;
			BrineNorClient client = null;
			try
			{
				// Open SQL CE data provider and service.
				sqlCe = new BrineNorSqlCeDataProvider(fileName, password);
				service = new BrineNorService(sqlCe);

				// Created wrapped client that owns the objects.
				client = new BrineNorClient(service);
			}
			catch (IncorrectVersionException)
			{
				// A version mismatch is swallowed here, so Open returns null instead of throwing,
				// which lets the caller move on to Upgrade. Any other exception propagates after
				// the cleanup in finally.
				if (client != null)
				{
					client.Dispose();
					client = null;
				}
			}
			finally
			{
				// This cleanup also covers the version-mismatch case, in which client is null and
				// the provider or service built so far is disposed.
				if (client == null)
				{
					// Dispose on failure.
					if (service != null)
					{
						service.Dispose();
					}
					else if (sqlCe != null)
					{
						sqlCe.Dispose();
					}
				}
			}
			// The result is null only when an IncorrectVersionException was caught.
			return client;
		}

		/// <summary>
		/// Upgrades an existing BrineNor.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="password">Password.</param>
		/// <returns>BrineNor client or <c>null</c> if the file cannot be upgraded.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "The method returns an IDisposable object wraps the object.")]
		public static BrineNorClient Upgrade(String fileName, String password)
		{
			BrineNorSqlCeDataProvider sqlCe = null;
			BrineNorService service = null;
			BrineNorClient client = null;
			try
			{
				// Copy existing file to a backup file.
				String backupFileName = Path.Combine(Path.GetDirectoryName(fileName) ?? String.Empty,
					Path.GetFileNameWithoutExtension(fileName) + '.'
					+ DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".backup");
				// The copy is made before any upgrade, so the original content survives a failed
				// upgrade. Without an overwrite flag, File.Copy throws if the backup name already
				// exists, and nothing has been opened yet at that point. The backup is never
				// deleted by this method.
				File.Copy(fileName, backupFileName);

				// Upgrade SQL CE data provider and open service.
				sqlCe = BrineNorSqlCeDataProvider.Upgrade(fileName, password);
				service = new BrineNorService(sqlCe);

				// Created wrapped client that owns the objects.
				client = new BrineNorClient(service);
			}
			finally
			{
				// If the upgrade throws, the exception propagates after disposal and the backup
				// file remains.
				if (client == null)
				{
					// Dispose on failure.
					if (service != null)
					{
						service.Dispose();
					}
					else if (sqlCe != null)
					{
						sqlCe.Dispose();
					}
				}
			}
			return client;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Changes the database encryption password.
		/// </summary>
		/// <param name="oldPassword">The old encryption password.</param>
		/// <param name="newPassword">The new encryption password.</param>
		public void ChangePassword(String oldPassword, String newPassword)
		{
			// If the service wraps a provider other than SQL CE, this call has no effect.
			service.ChangePassword(oldPassword, newPassword);
		}

		/// <summary>
		/// Closes the BrineNor.
		/// </summary>
		public void Close()
		{
			// Close and Dispose are the same operation, and after either one every other member
			// fails.
			Dispose();
		}

		/// <summary>
		/// Creates a new database entity.
		/// </summary>
		/// <param name="parentEntity">Parent entity.</param>
		/// <param name="typeName">Entity type name.</param>
		/// <param name="entityName">Name for the new entity.</param>
		/// <param name="inheritAttributes">True to inherit public attributes of parent.</param>
		/// <returns>Created database entity.</returns>
		public Entity CreateEntity(Entity parentEntity, String typeName, String entityName,
			bool inheritAttributes)
		{
			return service.CreateEntity(parentEntity, typeName, entityName, inheritAttributes);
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
			service.DeleteEntity(entity);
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
			return service.GetAttributeValue(entity, attributeSet, attributeName);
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
			return service.GetAttributeValues(entity, attributeSet);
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
			return service.GetChildAttributeNames(parentEntity);
		}

		/// <summary>
		/// Gets database entities for a parent entity.
		/// </summary>
		/// <param name="parentEntity">Parent entity or null for root-level entities.</param>
		/// <returns>List of entities.</returns>
		public IList<Entity> GetEntities(Entity parentEntity)
		{
			return service.GetEntities(parentEntity);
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
			return service.GetEntityType(typeName);
		}

		/// <summary>
		/// Gets an entity's text.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <returns>Entity text.</returns>
		public String GetText(Entity entity)
		{
			return service.GetText(entity);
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
			service.MoveEntity(parentEntity, entity);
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
			service.SetAttributeValue(entity, attributeSet, attributeName, value);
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
			service.SetText(entity, text);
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
			service.UpdateAttributeValues(entity, attributeSet, values);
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
			service.UpdateEntity(entity);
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
			service.UpdateEntityType(entityType);
		}

		#endregion

		#region "Protected Methods"

		/// <summary>
		/// Disposes the instance and frees resources.
		/// </summary>
		/// <param name="disposing">Value that indicates whether to dispose managed and unmanaged resources
		/// (true) or only unmanaged resources (false).</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The client owns the service. Disposing the service in turn disposes the data
				// provider and closes the database file.
				IDisposable disposable = service as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
					// The field is cleared so that a second Dispose does not dispose the service
					// again.
					service = null;
				}
			}
		}

		#endregion

		#region Private Fields

		private IBrineNorService service;

		#endregion
	}
}
