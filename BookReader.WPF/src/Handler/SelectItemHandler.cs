/*
 * Tracks which main-window buttons, identified by tag strings, are selected. It keeps their look
 * in sync by calling MainWindow.setMainBtnStatus with "upon" on selection and "normal" on release.
 * SetSelect makes a tag the only selection, AddSelect adds one, and SwitchSelect toggles a single
 * tag.
 */
using BookReader.WPF.Utils;
using NLog.Fluent;
using System.Collections.Generic;
using System.Windows.Controls;

namespace BookReader.WPF.Handler
{
    public class SelectItemHandler
    {
        private List<string> _selectItem;

        private List<string> _fixedItem;

        private MainWindow mainWindow;

        public SelectItemHandler(MainWindow main)
        {
            _selectItem = new List<string>();
            mainWindow = main;
        }

        /// <summary>
        /// With no tag, releases each selected item that condition accepts (all of them when
        /// condition is null), then empties the whole list regardless of condition.
        /// </summary>
        public void ClearSelect(string tag = null, Condition<string> condition = null)
        {
            if (_selectItem.Count > 0)
            {
                if (string.IsNullOrEmpty(tag))
                {
                    foreach (string item in _selectItem)
                    {
                        if (condition == null || (condition != null && condition(item)))
                            mainWindow.setMainBtnStatus(item, "normal");
                    }
                    _selectItem.Clear();
                }
                else
                {
                    // With a tag, only that tag is released, and only if it is selected.
                    if (_selectItem.Contains(tag))
                    {
                        mainWindow.setMainBtnStatus(tag, "normal");
                        _selectItem.Remove(tag);
                    }

                }
            }
        }

        public void SwitchSelect(string tag)
        {
            if (IsExist(tag))
            {
                // Toggling a selected tag releases just that tag and leaves the others selected.
                ClearSelect(tag);
            }
            else
            {
                SetSelect(tag);
            }
        }

        public bool IsExist(string tag)
        {
            if (!string.IsNullOrEmpty(tag) && _selectItem.Contains(tag))
            {
                return true;
            }
            return false;
        }

        public void SetSelect(string tag)
        {
            // Clears everything before adding, so the tag ends up as the sole selection; a null or
            // empty tag only clears.
            ClearSelect();
            AddSelect(tag);
        }

        public void AddSelect(string tag)
        {
            // Null, empty and duplicate tags are ignored.
            if (!string.IsNullOrEmpty(tag) && !_selectItem.Contains(tag))
            {
                _selectItem.Add(tag);
                mainWindow.setMainBtnStatus(tag, "upon");
            }
        }
    }
}
