/*
 * Holds one entity's id, name, type name, parent id and deleted flag, all freely settable.
 */
using System;

namespace BrineNor.Data
{
    public class Entity
    {

        #region Properties

        public bool Deleted { get; set; }

        public Guid EntityId { get; set; }

        public string Name { get; set; }

        public Guid ParentId { get; set; }

        public string TypeName { get; set; }

        #endregion

    }
}
