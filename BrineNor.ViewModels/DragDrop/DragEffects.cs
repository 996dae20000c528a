namespace BrineNor.ViewModels.DragDrop;

/// <summary>
/// The effects of a drag and drop operation.
/// </summary>
[Flags]
public enum DragEffects
{
    None = 0,
    Copy = 1,
    Move = 2,
    Scroll = 4,
    All = Copy | Move | Scroll
}
