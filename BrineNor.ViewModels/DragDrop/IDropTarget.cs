namespace BrineNor.ViewModels.DragDrop;

/// <summary>
/// A view model that data can be dropped on.
/// </summary>
public interface IDropTarget
{
    /// <summary>
    /// Gets the effect that a drop would have; None refuses it.
    /// </summary>
    DragEffects OnDragOver(IDragObject dragObject);

    DragEffects OnDrop(IDragObject dragObject);
}
