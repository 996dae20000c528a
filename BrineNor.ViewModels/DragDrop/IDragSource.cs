namespace BrineNor.ViewModels.DragDrop;

/// <summary>
/// A view model that can be dragged.
/// </summary>
public interface IDragSource
{
    /// <summary>
    /// Gets the data to drag, or null when there is nothing to drag.
    /// </summary>
    object? GetDragData(out DragEffects effects);

    void OnDragCompleted(DragEffects effects);
}
