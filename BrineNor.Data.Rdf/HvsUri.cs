/*
 * Holds fixed hvs: schema URIs: type objects such as Root, Type, Attribute, InputMap and Folder,
 * and predicates such as parent, defaultIcon and selectedIcon. RdfDataImporter compares node types
 * and predicates against these instances.
 */
using System;

namespace BrineNor.Data.Rdf;

public static class HvsUri
{
    public static readonly Uri BaseUri = new("http://www.brinenor.com/2.0/rdf/schema/");

    public static readonly Uri Attribute = new("hvs:Attribute");

    public static readonly Uri DefaultIcon = new("hvs:defaultIcon");

    public static readonly Uri Folder = new("hvs:Folder");

    public static readonly Uri InputMap = new("hvs:InputMap");

    public static readonly Uri Node = new("hvs:Node");

    public static readonly Uri Parent = new("hvs:parent");

    public static readonly Uri RestrictedChild = new("hvs:restrictedChild");

    public static readonly Uri Root = new("hvs:Root");

    public static readonly Uri SelectedIcon = new("hvs:selectedIcon");

    public static readonly Uri Type = new("hvs:Type");

    public static readonly Uri WordWrap = new("hvs:wordWrap");
}
