/*
 * Registers the custom data view model factory and the plugin with the Ninject kernel when Load
 * runs; each binding is skipped if no kernel is attached.
 */
using BrineNor.Models;
using BrineNor.ViewModels;
using Ninject.Modules;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// The custom data module plugin registration.
    /// </summary>
    public class CustomDataModule : NinjectModule
    {
        /// <summary>
        /// Loads the plugin instance.
        /// </summary>
        public override void Load()
        {
            if (Kernel != null)
            {
                // One singleton binding serves all three factory interfaces.
                Kernel.Bind<ITreeViewItemViewModelFactory, IListViewItemViewModelFactory, IContentViewModelFactory>().To<CustomDataFactory>().InSingletonScope();
            }

            if (Kernel != null)
            {
                // Singleton scope means the plugin constructor, which adds an entry to the
                // template selector map, runs at most once per kernel.
                Kernel.Bind<IBrineNorPlugin>().To<CustomDataPlugin>().InSingletonScope();
            }
        }
    }
}
