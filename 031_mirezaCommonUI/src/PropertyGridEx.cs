/*
 * Moves the PropertyGrid selection to the next property row when Tab is pressed, wrapping from the
 * last row to the first. On Tab key-down, it climbs from the selected item to the root, flattens
 * the tree depth-first into property rows, and selects the row after the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace mireza.Common.UI
{
    public class PropertyGridEx : PropertyGrid
    {

        public PropertyGridEx()
        {
        }
        public void SelectNextGridItem()
        {
            var curGridItem = SelectedGridItem;
            if (curGridItem == null)
                return;
            // get root
            var gridRoot = GetGridRoot(curGridItem);

            // this fetches items (static time)
            var itemsToBrowse = GetGridItems(gridRoot).ToList();
            // If the selected item is not a property row, such as a category, IndexOf gives -1, so
            // index 0 is selected.
            if (itemsToBrowse.Count == 0)
                return;


            // determine next
            var index = itemsToBrowse.IndexOf(curGridItem);

            // wrap-aroud etc
            var nextIndex = index == itemsToBrowse.Count - 1 ? 0 : index + 1;

            // select
            itemsToBrowse[nextIndex].Select();
        }

        private GridItem GetGridRoot(GridItem e)
        {
            // climb up to root
            if (e.GridItemType != GridItemType.Root)
            {
                return GetGridRoot(e.Parent);
            }

            return e;
        }


        private IEnumerable<GridItem> GetGridItems(GridItem e)
        {
            // Array values are left out, and so are their children.
            if (e.GridItemType == GridItemType.ArrayValue)
                yield break;

            if (e.GridItemType == GridItemType.Property)
            {
                // this item itself
                yield return e;
            }

            // walk child items
            foreach (GridItem subItem in e.GridItems)
            {
                foreach (var subSubItem in GetGridItems(subItem))
                    yield return subSubItem;
            }
        }

        protected override bool ProcessKeyPreview(ref Message m)
        {
            // 256 is WM_KEYDOWN. Returning true consumes the Tab, so focus stays in the grid.
            if (m.Msg == 256 && (int)m.WParam == (int)Keys.Tab)
            {

                SelectNextGridItem();

                return true;
            }
            return base.ProcessKeyPreview(ref m);
        }
    }

}
