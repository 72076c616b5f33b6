/*
 * Delegate type that takes one Visibility value and returns nothing.
 */
using System.Windows;

namespace BookReader.WPF
{
    public delegate void SetOwnerVisibility(Visibility state);
}
