/// <summary>
/// An ear tool's index, read by the ailments to tell which tool touched them.
/// </summary>
public interface New_EarToolIndex
{
    int Index { get; }
}
