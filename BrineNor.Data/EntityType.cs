/*
 * Describes a named entity type with three delimited string lists: allowed children, icons and
 * views. The lists are created once and exposed without setters, so callers edit them in place,
 * and the first view and first two icons feed the derived default view and image keys.
 */
using System;

using RenteTo.Common;

namespace BrineNor.Data
{
    public class EntityType
    {

        #region Constructors

        public EntityType() { }

        #endregion

        #region Fields

        /// <summary>
        /// Readonly, so each type keeps the same collection instances for its lifetime.
        /// </summary>
        private readonly DelimitedStringCollection children = new DelimitedStringCollection();
        private readonly DelimitedStringCollection icons = new DelimitedStringCollection();
        private readonly DelimitedStringCollection views = new DelimitedStringCollection();

        #endregion

        #region Properties

        public DelimitedStringCollection Children { get { return children; } }

        /// <summary>
        /// Empty string when there are no views; otherwise the first listed view.
        /// </summary>
        public string DefaultView { get { return (Views != null && Views.Count > 0) ? Views[0] : String.Empty; } }

        public DelimitedStringCollection Icons { get { return icons; } }

        /// <summary>
        /// With icons "a" and "b", this gives "a", and the selected key gives "b".
        /// </summary>
        public string ImageKey { get { return (Icons != null && Icons.Count > 0) ? Icons[0] : String.Empty; } }

        public string Name { get; set; }

        /// <summary>
        /// Gets the key that identifies the image that should be used to visually represent the entity type when it is selected
        /// </summary>
        public string SelectedImageKey { get { return (Icons != null && Icons.Count > 1) ? Icons[1] : ImageKey; } }

        public DelimitedStringCollection Views { get { return views; } }

        #endregion

    }
}
