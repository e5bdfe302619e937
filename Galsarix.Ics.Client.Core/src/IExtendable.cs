namespace Galsarix.Ics.Client.Core
{
using System;

  /// <summary>
  ///   Represents the classes that wants to be extended by one or more extension classes.
  /// </summary>
  public interface IExtendable
  {
    /// <summary>
    /// Extension objects attached to this instance; element types are not constrained.
    /// </summary>
    Object[] Extenders { get; set; }
  }
}
