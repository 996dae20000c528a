using BrineNor.Models;
using BrineNor.Views;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// The custom data plugin registration.
    /// </summary>
    public class CustomDataPlugin : IBrineNorPlugin
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDataPlugin"/> class.
        /// </summary>
        public CustomDataPlugin()
        {
            // Registers the view used to show this view model; constructing a second instance
            // would add the same key again and throw.
            ContentDataTemplateSelector.Map.Add(typeof(CustomDataViewModel), typeof(CustomDataView));
        }
    }
}
