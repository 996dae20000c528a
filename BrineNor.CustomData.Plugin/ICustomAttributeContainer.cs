using BrineNor.Data;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// A custom attribute container.
    /// </summary>
    public interface ICustomAttributeContainer
    {
        /// <summary>
        /// Gets the attribute node.
        /// </summary>
        /// <param name="uri">The URI of the attribute.</param>
        /// <returns>The attribute.</returns>
        INode GetAttribute(System.Uri uri);
        
        /// <summary>
        /// Gets the attribute node.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <returns>The attribute.</returns>
        INode GetAttribute(string name);
    }
}
