/*
 * Finds a view for a view-model object by type name and wraps it in a DataTemplate. For the item's
 * type and then each base type, it tries names with "ViewModel" in the class name removed or
 * replaced by "View" or "ContentView", in the model's assemblies and this selector's own assembly.
 * The first match deriving from FrameworkElement becomes the template's visual tree and is cached
 * per item type in a static dictionary shared by all instances. A null item or no match returns
 * null, and a miss is not cached.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrineNor.Views;

public class ViewModelDataTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// The empty replacement comes first, so "BarViewModel" tries "Bar", then "BarView", then
    /// "BarContentView".
    /// </summary>
    private static readonly string[] Replace = new[] { string.Empty, "View", "ContentView" };
    private static readonly string[] Search = new[] { "ViewModel" };
    /// <summary>
    /// Keyed by the item's runtime type even when the match came from a base type.
    /// </summary>
    private static readonly Dictionary<Type, DataTemplate> Templates = new ();

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        var itemType = item?.GetType();
        if (itemType == null)
        {
            return null;
        }

        if (Templates.TryGetValue(itemType, out var template))
        {
            return template;
        }

        var frameworkElementType = typeof(FrameworkElement);
        var type = itemType;

        // This selector's assembly starts the list and stays last, because model assemblies are
        // inserted before it.
        var searchAssemblies = new List<System.Reflection.Assembly>(new[] { this.GetType().Assembly });

        while (type != null)
        {
            var modelAssembly = type.Assembly;
            if (!searchAssemblies.Contains(modelAssembly))
            {
                // Assemblies added for earlier types stay in the list and are searched again for
                // base types.
                searchAssemblies.Insert(searchAssemblies.Count - 1, modelAssembly);
            }

            foreach (var searchAssembly in searchAssemblies)
            {
                foreach (var search in Search)
                {
                    foreach (var replace in Replace)
                    {
                        // The model assembly name is swapped for the search assembly name, for
                        // example "App.Models.Foo.BarViewModel" searched in "App.Views" becomes
                        // "App.Views.Foo.BarViewModel".
                        var templateTypeName = (type.FullName ?? type.Name)
                             .Replace(modelAssembly.GetName().Name ?? string.Empty, searchAssembly.GetName().Name, StringComparison.Ordinal);

                        // Only the part after the last dot is changed, so a namespace such as
                        // "App.ViewModels" keeps its name.
                        var lastDot = templateTypeName.LastIndexOf('.');
                        var namespacePart = lastDot >= 0 ? templateTypeName[..(lastDot + 1)] : string.Empty;
                        var classPart = lastDot >= 0 ? templateTypeName[(lastDot + 1)..] : templateTypeName;

                        templateTypeName = namespacePart + classPart.Replace(search, replace, StringComparison.Ordinal);

                        // Everything from the first backtick on is dropped, removing a generic
                        // arity suffix.
                        var arityIndex = templateTypeName.IndexOf('`', StringComparison.Ordinal);
                        if (arityIndex > 0)
                        {
                            templateTypeName = templateTypeName[..arityIndex];
                        }

                        // A name without an assembly only resolves in the calling assembly or the
                        // core library; otherwise the search assembly is scanned.
                        var templateType = Type.GetType(templateTypeName)
                            ?? searchAssembly.GetTypes().FirstOrDefault(t => t.FullName == templateTypeName);

                        // Types of the right name that do not derive from FrameworkElement are
                        // skipped.
                        if (templateType != null && frameworkElementType.IsAssignableFrom(templateType))
                        {
                            // DataType is the matched type, which may be a base of the item's
                            // type.
                            template = new DataTemplate { DataType = type };
                            template.VisualTree = new FrameworkElementFactory(templateType);
                            Templates.Add(itemType, template);

                            return template;
                        }
                    }
                }
            }

            // Walks up the inheritance chain; after object the base is null and the loop ends.
            type = type.BaseType;
        }

        return null;
    }
}
