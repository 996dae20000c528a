/*
 * Holds rdfs:comment and rdfs:label as short qualified-name URIs.
 */
using System;

namespace BrineNor.Data.Rdf;

public static class RdfsUri
{
    public static readonly Uri Comment = new("rdfs:comment");

    public static readonly Uri Label = new("rdfs:label");
}
