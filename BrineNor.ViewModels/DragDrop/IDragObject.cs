namespace BrineNor.ViewModels.DragDrop;

/// <summary>
/// The data that is dragged, as a drop target sees it.
/// </summary>
public interface IDragObject
{
    DragEffects Effects { get; }

    object GetData(string format);

    bool GetDataPresent(string format);

    string[] GetFormats();
}
