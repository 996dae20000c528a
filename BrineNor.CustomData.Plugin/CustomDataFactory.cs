using BrineNor.ViewModels;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// The view model factory.
    /// </summary>
    public class CustomDataFactory : IViewModelFactory
    {
        /// <summary>
        /// Creates a content view model.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <returns>A view model.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposable object is returned to the caller.")]
        public ViewModelBase CreateContent(IViewModelContext context)
        {
            // All three creators return the same view model type, sharing the attribute cache for
            // the context's container.
            return new CustomDataViewModel(context, CustomAttributeContainer.FromContext(context));
        }

        /// <summary>
        /// Creates a view model for list items.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <returns>A view model.</returns>
        public NodeViewModel CreateListItem(IViewModelContext context)
        {
            return new CustomDataViewModel(context, CustomAttributeContainer.FromContext(context));
        }
        
        /// <summary>
        /// Creates a tree view item view model.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <returns>A view model.</returns>
        public TreeViewItemViewModel CreateTreeViewItem(IViewModelContext context)
        {
            return new CustomDataViewModel(context, CustomAttributeContainer.FromContext(context));
        }
    }
}
