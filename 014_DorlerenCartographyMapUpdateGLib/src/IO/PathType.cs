namespace Dorleren.Cartography.MapUpdate.GLib.IO
{
    /// <summary>
    /// What a path given to GDirectory names. File: a file, whose folder is meant. Directory: a
    /// folder. Program: a folder of program data shared by every user. Update: a folder of
    /// downloaded update data.
    /// </summary>
    public enum PathType
    {
        File,
        Directory,
        Program,
        Update,
    }

    /// <summary>
    /// Progress of a move or copy: bytes done so far out of the total.
    /// </summary>
    public delegate void GFileProgressDelegate(long moved, long total);
}
