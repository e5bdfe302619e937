namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// Line keys begin with "Line.Tripletex.".
/// </summary>
public static class TripletexLineCustomProperty
{
    /// <summary>
    /// Each group shares the same customproperty value of OrderGroupTitle
    /// </summary>
    public const string OrderGroupTitle = "Line" + "." + nameof(SourceSystems.Tripletex) + "." + nameof(OrderGroupTitle);

    /// <summary>
    /// Each group shares the same customproperty value of OrderGroupTitle
    /// </summary>
    public const string OrderGroupComment = "Line" + "." + nameof(SourceSystems.Tripletex) + "." + nameof(OrderGroupComment);
}
