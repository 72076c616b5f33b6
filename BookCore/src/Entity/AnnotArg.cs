namespace BookCore.Entity
{
    /// <summary>
    /// What an opener gets when an annotation is clicked.
    /// </summary>
    public class AnnotArg
    {
        public AnnotInfo AnnotInfo { get; set; }
    }
}
