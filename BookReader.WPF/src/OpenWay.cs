/*
 * Enumeration with two members, whose names are Chinese identifiers.
 */
namespace BookReader.WPF
{
    public enum OpenWay
    {
        数字教材,教学应用
    }
}
