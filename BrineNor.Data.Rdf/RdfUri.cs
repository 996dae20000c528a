/*
 * Holds rdf:type as a Uri in its short qualified-name form.
 */
using System;

namespace BrineNor.Data.Rdf;

public static class RdfUri
{
    public static readonly Uri Type = new("rdf:type");
}
