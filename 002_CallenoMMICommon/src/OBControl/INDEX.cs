namespace CustomizeTool
{
    /// <summary>
    /// Kind of a file-list row, also its image index: the folder bitmap is 0, the file bitmap 1.
    /// </summary>
    public enum INDEX
    {
        INDEX_DIR = 0,
        INDEX_FILE = 1
    }
}
