/*
 * Names four attribute groups, each pinned to a fixed number.
 */
namespace BrineNor.Data
{
    public enum AttributeSet
    {
        Configuration = 0,
        Data = 1,
        Text = 2,
        InputMap = 3
    }
}
