namespace StringResources
{
    /// <summary>
    /// The original program keeps these strings hidden from a reader. None of them is decoded or
    /// written out here: every id gives an empty string.
    /// </summary>
    public static class Messages
    {
        public static string GetString(int id)
        {
            return "";
        }
    }
}
