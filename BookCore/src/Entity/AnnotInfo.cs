using Newtonsoft.Json;

namespace BookCore.Entity
{
    /// <summary>
    /// One resource or note icon on a book page. PageIndex is the book page number; the position
    /// is in page space, kept once in XF/YF, with X/Y as its whole-number view.
    /// </summary>
    public class AnnotInfo
    {
        public string Id { get; set; }
        public string BookId { get; set; }
        public string ChapterId { get; set; }
        public string Name { get; set; }
        public string RealName { get; set; }
        /// <summary>
        /// "product" for the book's own resources, "pc" or another client otherwise.
        /// </summary>
        public string Platform { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
        public string HotAreaType { get; set; }
        public int PageIndex { get; set; }
        public int Size { get; set; }
        public float XF { get; set; }
        public float YF { get; set; }

        [JsonIgnore]
        public int X { get { return (int)XF; } set { XF = value; } }
        [JsonIgnore]
        public int Y { get { return (int)YF; } set { YF = value; } }

        [JsonIgnore]
        public bool IsProduct { get { return Platform == "product"; } }
        /// <summary>
        /// The user's own resources, as against the book's.
        /// </summary>
        [JsonIgnore]
        public bool IsMine { get { return !IsProduct; } }

        /// <summary>
        /// The file names of a multi-file resource ("a.png,b.png").
        /// </summary>
        [JsonIgnore]
        public string[] Names { get { return string.IsNullOrEmpty(Name) ? new string[0] : Name.Split(','); } }
        [JsonIgnore]
        public string[] RealNames { get { return string.IsNullOrEmpty(RealName) ? new string[0] : RealName.Split(','); } }

        public AnnotInfo Clone()
        {
            return (AnnotInfo)MemberwiseClone();
        }
    }
}
