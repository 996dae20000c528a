/*
 * Holds an entity type's name and three string collections of views, icons and children. The
 * read-only DefaultView, ImageKey and SelectedImageKey properties take fixed positions in those
 * collections and fall back to defaults, so callers never index a null or short collection
 * themselves.
 */
#region Namespaces

using System;

using RenteTo.Common;

#endregion

namespace BrineNor.Data
{
	#region Class

	/// <summary>
	/// This is the definition for an Entity Type.
	/// </summary>
	public class VaultEntityType
	{
		#region Fields

		#region Name

		private string name;

		#endregion

		#region Views

		private DelimitedStringCollection views;

		#endregion

		#region Icons

		private DelimitedStringCollection icons;

		#endregion

		#region Children

		private DelimitedStringCollection children;

		#endregion

		#endregion

		#region Properties

		#region Children

		public DelimitedStringCollection Children
		{
			get { return this.children; }
			set { this.children = value; }
		}

		#endregion

		#region DefaultView

		/// <summary>
		/// The first view is the default; a null or empty view collection yields an empty string.
		/// </summary>
		public string DefaultView
		{
			get
			{
				if (this.views == null || this.views.Count <= 0)
				{
					return String.Empty;
				}

				return this.views[0];
			}
		}

		#endregion

		#region Name

		/// <summary>
		/// The name of the entity type.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		#endregion

		#region Icons

		public DelimitedStringCollection Icons
		{
			get { return this.icons; }
			set { this.icons = value; }
		}

		/// <summary>
		/// The first icon, or an empty string when there are no icons.
		/// </summary>
		public string ImageKey
		{
			get
			{
				if (this.icons == null || this.icons.Count <= 0)
				{
					return String.Empty;
				}

				return this.icons[0];
			}
		}

		public string SelectedImageKey
		{
			get
			{
				// With fewer than two icons this falls back to ImageKey, so one icon "a" serves
				// both states and no icons gives an empty string.
				if (this.icons == null || this.icons.Count <= 1)
				{
					return this.ImageKey;
				}

				return this.icons[1];
			}
		}

		#endregion

		#region Views

		public DelimitedStringCollection Views
		{
			get { return this.views; }
			set { this.views = value; }
		}

		#endregion

		#endregion
	}

	#endregion
}
