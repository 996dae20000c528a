/*
 * Registers LegacyDataContainerSource as one shared IContainerSource in the Ninject kernel, and
 * does nothing when no kernel is attached.
 */
using Ninject.Modules;
using BrineNor.Models;

namespace BrineNor.LegacyData.Plugin
{
    public class LegacyDataModule : NinjectModule
    {
        public override void Load()
        {
            if (Kernel == null)
                return;

            Kernel.Bind<IContainerSource>().To<LegacyDataContainerSource>().InSingletonScope();
        }
    }
}
