/*
 * Three eraser radius constants, from smallest to largest.
 */
namespace BookReader.WPF.Entity
{
    public class EraseRadiuss
    {
        public const int Small = 4;
        public const int Medium = 9;
        public const int Large = 16;
    }
}
