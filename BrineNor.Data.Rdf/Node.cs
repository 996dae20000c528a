namespace BrineNor.Data.Rdf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a node of a directed graph.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// A set, so adding an equal pair twice stores it once.
        /// </summary>
        private readonly HashSet<PredicateObjectPair> values;

        /// <summary>
        /// Initializes a new instance of the <see cref="Node" /> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public Node(Uri uri)
            : this(uri, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Node" /> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="values">The initial values.</param>
        public Node(Uri uri, IEnumerable<PredicateObjectPair>? values)
        {
            Uri = uri;
            // Copies the given values, so later changes to the source sequence do not reach this
            // node.
            this.values = values == null ? new HashSet<PredicateObjectPair>() : new HashSet<PredicateObjectPair>(values);
        }

        /// <summary>
        /// Occurs when a value is added or removed.
        /// </summary>
        public event EventHandler? Modified;

        /// <summary>
        /// Gets the URI of the node.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri { get; }

        /// <summary>
        /// Gets the collection of values.
        /// </summary>
        public IEnumerable<PredicateObjectPair> Values => values;

        /// <summary>
        /// Gets or sets the objects with the specified predicate.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The object.</returns>
        public object? this[Uri predicate]
        {
            // Returns null for no match, the object itself for one match, or an object array for
            // several, so callers must check the type.
            get
            {
                object[] nodes = values.Where(v => v.Predicate == predicate).Select(v => v.Object).ToArray();
                return nodes.Length switch
                {
                    0 => null,
                    1 => nodes[0],
                    _ => nodes
                };
            }

            set
            {
                // Replaces every value for the predicate; assigning null only clears them.
                // Modified is raised even when nothing changed.
                values.RemoveWhere(v => v.Predicate == predicate);
                if (value != null) values.Add(new PredicateObjectPair(predicate, value));
                OnModified();
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(Node? left, Node? right)
        {
            // A null left operand equals only a null right operand.
            return left?.Equals(right) ?? right is null;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(Node? left, Node? right)
        {
            return !(left?.Equals(right) ?? right is null);
        }

        /// <summary>
        /// Adds a value.
        /// </summary>
        /// <param name="predicateObject">The predicate-object value.</param>
        /// <returns>
        ///   <see langword="true" /> if the value was added.
        /// </returns>
        public bool Add(PredicateObjectPair predicateObject)
        {
            bool added = values.Add(predicateObject);
            // Modified is raised only when the set actually changed.
            if (added) OnModified();
            return added;
        }

        /// <summary>
        /// Determines whether this node is equal to the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <see langword="true" /> if the objects are equal.
        /// </returns>
        public override bool Equals(object? obj)
        {
            if (obj is not Node node) return false;
            if (!Uri.Equals(node.Uri)) return false;
            // The sets hold no duplicates, so equal counts plus containment in one direction mean
            // the same contents.
            if (values.Count != node.values.Count) return false;

            foreach (PredicateObjectPair value in values)
            {
                if (!node.values.Contains(value)) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code.</returns>
        public override int GetHashCode()
        {
            // XOR ignores order, matching the order-free equality. The hash changes when values
            // change, so do not modify a node while it is a key in a hash-based collection.
            int code = Uri.GetHashCode();

            foreach (PredicateObjectPair value in values)
            {
                unchecked
                {
                    code ^= value.GetHashCode();
                }
            }

            return code;
        }

        /// <summary>
        /// Removes a value.
        /// </summary>
        /// <param name="predicateObject">The predicate-object value.</param>
        /// <returns>
        ///   <see langword="true" /> if the value was removed.
        /// </returns>
        public bool Remove(PredicateObjectPair predicateObject)
        {
            bool removed = values.Remove(predicateObject);
            if (removed) OnModified();
            return removed;
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>A string that represents this instance.</returns>
        public override string ToString()
        {
            return Uri.ToString();
        }

        /// <summary>
        /// Invokes the <see cref="Modified" /> event.
        /// </summary>
        protected virtual void OnModified()
        {
            Modified?.Invoke(this, EventArgs.Empty);
        }
    }
}
