using System;

namespace BrineNor.Data {
  /// <summary>
  /// Schema for W3C XML Schema Definition Language (XSD), also known as W3C XML Schema Language.
  /// </summary>
  public static class Xsd {
    /// <summary>
    /// Represents the <see cref="Boolean"/> type.
    /// </summary>
    public static readonly Uri Boolean = new Uri("xsd:boolean");

    /// <summary>
    /// Represents the <see cref="String"/> type.
    /// </summary>
    public static readonly Uri String = new Uri("xsd:string");
  }
}
