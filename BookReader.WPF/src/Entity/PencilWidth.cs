/*
 * Three pen stroke width constants, from thinnest to thickest.
 */
namespace BookReader.WPF.Entity
{
    public class PencilWidth
    {
        public const float Thin = 2;
        public const float Medium = 4;
        public const float Thick = 6;
    }
}
