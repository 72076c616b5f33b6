/*
 * Shows a table of contents as a popup above a given element and reports the chosen entry to
 * listeners. The constructor only stores the catalog list and the popup settings. OnInitialized
 * then builds the box, the tree and the pointer in code, and fills the tree recursively with one
 * expanded item per Catalog, each carrying its Catalog in Tag. Both a selection change and a left
 * press on the tree raise CatalogSelectedChanged with catalog.Clone(). Losing focus clears the
 * selection, so choosing the same entry again counts as a change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using BookCore.Entity;
using BookReader.WPF.Utils;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace BookReader.WPF.Controls
{
    /// <summary>
    /// Signature of CatalogSelectedChanged; the catalog argument is the result of Clone() on the
    /// entry's Catalog, not the object held in the tree item.
    /// </summary>
    public delegate void CatalogSelectedChangedDelegate(object sender, Catalog catalog);

    class BookCatalog : Popup
    {
        /// <summary>
        /// Never null after construction, so OnInitialized can build the tree from it without a
        /// check.
        /// </summary>
        private List<Catalog> catalogs;
        /// <summary>
        /// Kept as a field because the focus and mouse handlers read its SelectedItem.
        /// </summary>
        private TreeView tv;

        public BookCatalog(List<Catalog> catalogs, UIElement placementTarget)
        {
            AllowsTransparency = true;
            // With StaysOpen true, a click outside does not close the popup; the owner must set
            // IsOpen to show or hide it.
            StaysOpen = true;
            IsOpen = false;
            // Top placement opens the popup above the target, so the pointer drawn at the bottom
            // faces the target.
            Placement = PlacementMode.Top;
            PlacementTarget = placementTarget;
            if (catalogs == null)
                this.catalogs = new List<Catalog>();
            else
                this.catalogs = catalogs;
        }
        public event CatalogSelectedChangedDelegate CatalogSelectedChanged;

        /// <summary>
        /// Builds the whole visual tree in code: a bordered list box above a 10-pixel canvas
        /// holding a small V-shaped pointer.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The box is 180 by 330; with the 10-pixel pointer strip below it, the popup is 340
            // high.
            int w = 180;
            int h = 330;
            int flagHeight = 10;
            Color borderColor = ColorUtil.ToColor("#C6C7C7");
            StackPanel outerPanel = new StackPanel();
            outerPanel.Background = Brushes.Transparent;
            outerPanel.Orientation = Orientation.Vertical;
            Panel.SetZIndex(this, 9999);
            this.Child = outerPanel;

            Border contentBorder = new Border();
            contentBorder.Width = w;
            contentBorder.Height = h;
            contentBorder.BorderBrush = new SolidColorBrush(borderColor);
            // No bottom border is drawn here; the pointer path's line along y = 0 draws that edge,
            // leaving a gap where the pointer opens.
            contentBorder.BorderThickness = new Thickness(1, 1, 1, 0);
            contentBorder.Background = Brushes.White;
            outerPanel.Children.Add(contentBorder);

            ScrollViewer sv = new ScrollViewer();
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            contentBorder.Child = sv;

            Grid contentGrid = new Grid();
            contentGrid.Margin = new Thickness(5, 5, 5, 5);
            sv.Content = contentGrid;

            tv = new TreeView();
            tv.Width = w-10;
            // 10 is subtracted from each size to match the 5-pixel grid margin on every side.
            tv.Height = h-10;
            tv.BorderThickness = new Thickness(0,0,0,0);
            BuildRootCataLogsData(catalogs, tv.Items);
            tv.SelectedItemChanged += Tv_SelectedItemChanged;
            tv.PreviewMouseLeftButtonDown += Tv_PreviewMouseLeftButtonDown;
            tv.LostFocus += Tv_LostFocus;
            contentGrid.Children.Add(tv);

            Canvas flagCanvas = new Canvas();
            flagCanvas.Background = Brushes.Transparent;
            flagCanvas.Width = w;
            flagCanvas.Height = flagHeight;
            outerPanel.Children.Add(flagCanvas);

            Path flagPath = new Path();
            flagPath.Stroke = new SolidColorBrush(borderColor);
            flagPath.Fill = Brushes.White;
            flagPath.StrokeThickness = 1;
            PathGeometry flagGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = false;
            pathFigure.IsFilled = true;
            // Open path along the box's bottom edge from (0,0), down from (10,0) to (17,10) and up
            // to (24,0), a 14-wide, 10-high pointer, then on to (w,0); open so no line is drawn
            // across the pointer's top.
            pathFigure.StartPoint = new Point(0, 0);
            pathFigure.Segments.Add(new LineSegment(new Point(10, 0), true));
            pathFigure.Segments.Add(new LineSegment(new Point(10 + 7, 0 + 10), true));
            pathFigure.Segments.Add(new LineSegment(new Point(10 + 7 + 7, 0), true));
            pathFigure.Segments.Add(new LineSegment(new Point(w, 0), true));
            flagGeometry.Figures.Add(pathFigure);
            flagPath.Data = flagGeometry;
            flagCanvas.Children.Add(flagPath);
        }

        /// <summary>
        /// Clearing the selection makes the next pick of the same entry fire SelectedItemChanged
        /// again; the null NewValue this produces is ignored in that handler.
        /// </summary>
        private void Tv_LostFocus(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = tv.SelectedItem as TreeViewItem;
            if (item == null)
                return;
            item.IsSelected = false;
        }

        /// <summary>
        /// Depth-first: each entry's Children are added under its own item, and a null list simply
        /// ends that branch.
        /// </summary>
        private void BuildRootCataLogsData(List<Catalog> catalogs, ItemCollection treeViewItems)
        {
            if (catalogs == null)
                return;
            foreach (var catalog in catalogs)
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.IsExpanded = true;
                tvi.Header = catalog.Title;
                // Tag holds the Catalog so both handlers can read it back from the TreeViewItem.
                tvi.Tag = catalog;
                tvi.Margin = new Thickness(0, 0, 0, 5);
                tvi.FontFamily = new FontFamily("方正兰亭黑_GBK");
                treeViewItems.Add(tvi);
                BuildRootCataLogsData(catalog.Children, tvi.Items);
            }
        }

        private void Tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //基本可以看作是单选，取消选中的会自动取消
            TreeViewItem tvi = e.NewValue as TreeViewItem;
            if (tvi == null)
                return;
            Catalog catalog = tvi.Tag as Catalog;
            if (catalog == null)
                return;
            Console.WriteLine(catalog.Title + "--" + catalog.Page);
            if (CatalogSelectedChanged != null)
                CatalogSelectedChanged(this, catalog.Clone());
        }

        /// <summary>
        /// The preview event runs before the click changes the selection, so it reports the item
        /// that is selected at that moment. This covers a press on the already selected entry,
        /// which fires no SelectedItemChanged.
        /// </summary>
        private void Tv_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //响应已选中的点击事件，刷新页面的需要
            TreeViewItem tvi = tv.SelectedItem as TreeViewItem;
            if (tvi == null)
                return;
            Catalog catalog = tvi.Tag as Catalog;
            if (catalog == null)
                return;
            Console.WriteLine(catalog.Title + "--" + catalog.Page);
            if (CatalogSelectedChanged != null)
                CatalogSelectedChanged(this, catalog.Clone());
        }

    }
}
