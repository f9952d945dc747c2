namespace MiviRix.Core.Tools;

/// <summary>A node of the folder size tree used by the disk analyzer.</summary>
public sealed class FolderNode
{
    public FolderNode(string path, string name, FolderNode? parent)
    {
        Path = path;
        Name = name;
        Parent = parent;
        // Parent is null for a node without a parent; Children starts empty and sizes stay 0 until
        // set from inside this assembly.
        Children = [];
    }

    public string Path { get; }
    public string Name { get; }
    public FolderNode? Parent { get; }
    public long Size { get; internal set; }
    public long FilesSize { get; internal set; }
    public int FileCount { get; internal set; }
    public List<FolderNode> Children { get; }
}
