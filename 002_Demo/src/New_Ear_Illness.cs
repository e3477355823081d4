/// <summary>
/// An ear ailment in an ear level prefab (dirt, hair, growth). New_EarMgr groups them by Type,
/// hands each its completion callback through Init, and counts those that are done.
/// </summary>
public interface New_Ear_Illness
{
    int Type { get; }

    bool IsDone { get; }

    void Init(System.Action cb);
}
