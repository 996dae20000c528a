using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BrineNor.Data;
using BrineNor.Models;
using BrineNor.ViewModels;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// A custom attribute container.
    /// </summary>
    public class CustomAttributeContainer : ICustomAttributeContainer
    {
        /// <summary>
        /// All known containers.
        /// </summary>
        private static readonly Dictionary<System.Uri, ICustomAttributeContainer> ContextContainers = new Dictionary<System.Uri, ICustomAttributeContainer>();

        /// <summary>
        /// All active attributes.
        /// </summary>
        private readonly Dictionary<System.Uri, INode> attributes;

        /// <summary>
        /// The container instance that is in use.
        /// </summary>
        private readonly IContainer container;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomAttributeContainer"/> class.
        /// </summary>
        /// <param name="container">The underlying container.</param>
        public CustomAttributeContainer(IContainer container)
        {
            if (container == null)
            {
                throw new System.ArgumentNullException("container");
            }

            this.container = container;
            this.attributes = new Dictionary<System.Uri, INode>();

            // Only nodes typed as attributes are cached, keyed by their URI; attributes created
            // later through the name lookup are stored in the container and added here too.
            foreach (INode node in container.GetNodesWithPredicateObject(Rdf.Type, Hvs.Attribute))
            {
                attributes.Add(node.Uri, node);
            }
        }
        
        /// <summary>
        /// Gets an instance of the custom attribute container that matches the indicated context.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <returns>A container instance.</returns>
        public static ICustomAttributeContainer FromContext(IViewModelContext context)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            ICustomAttributeContainer containerInstance;
            // One instance is shared per container URI, so every view model on the same container
            // sees the same attribute cache.
            if (!ContextContainers.TryGetValue(context.Container.Uri, out containerInstance))
            {
                containerInstance = new CustomAttributeContainer(context.Container);
                ContextContainers.Add(context.Container.Uri, containerInstance);
                // The handler is attached once, when the instance is first created, and removes
                // the cache entry when the container closes so a reopened container gets a fresh
                // instance.
                context.Container.Closed += ContainerClosed;
            }

            return containerInstance;
        }

        /// <summary>
        /// Gets the attribute node.
        /// </summary>
        /// <param name="uri">The URI of the attribute.</param>
        /// <returns>The attribute.</returns>
        public INode GetAttribute(System.Uri uri)
        {
            INode attribute;
            // Returns null for predicates that are not custom attributes, such as the type or
            // comment, which callers use to filter those out.
            if (!this.attributes.TryGetValue(uri, out attribute))
            {
                return null;
            }

            return attribute;
        }

        /// <summary>
        /// Gets the attribute node.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <returns>The attribute.</returns>
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "Parameter is not a URI.")]
        public INode GetAttribute(string name)
        {
            // Names match without regard to case, so "Color" and "color" resolve to the same
            // attribute node; the first match wins if the store holds several.
            INode attribute = this.attributes.Values.FirstOrDefault(a => string.Compare(name, (string)a[Rdfs.Label], System.StringComparison.OrdinalIgnoreCase) == 0);
            if (attribute == null)
            {
                // An unknown name creates and stores a new attribute node with a fresh identifier,
                // so this lookup never returns null.
                Node node = new Node(Hv.NewGuid());
                node[Rdf.Type] = Hvs.Attribute;
                node[Rdfs.Label] = name;
                this.container.AddReplace(node);
                this.attributes.Add(node.Uri, node);
                attribute = node;
            }

            return attribute;
        }

        /// <summary>
        /// Handles the container closed event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private static void ContainerClosed(object sender, System.EventArgs e)
        {
            IContainer container = (IContainer)sender;
            ContextContainers.Remove(container.Uri);
            // Unhooking keeps the static handler from holding the closed container alive.
            container.Closed -= ContainerClosed;
        }
    }
}
