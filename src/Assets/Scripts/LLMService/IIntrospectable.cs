using System.Collections.Generic;

/// <summary>
/// Interface for objects that can provide a snapshot of their current mental state.
/// Decouples the display/processing layer from specific components.
/// </summary>
public interface IIntrospectable
{
    /// <summary>
    /// Each entry pairs a category bucket with a fragment's text and intensity.
    /// </summary>
    List<ActiveThought> GetMentalState();
}
