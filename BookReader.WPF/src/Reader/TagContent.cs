namespace BookReader.WPF.Reader
{
    /// <summary>
    /// JSON payload of the WM_COPYDATA messages the player sends to the reader.
    /// </summary>
    public class TagContent
    {
        public string tag { get; set; }
        public string content { get; set; }
    }
}
