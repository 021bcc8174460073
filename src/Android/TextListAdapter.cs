/*
 * Binds a list of items to an Android list view, drawing each item as a single text row whose
 * label comes from a function the caller supplies.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace MyWays.Android
{
    /// <summary>
    /// Shows one text per item, one row per item in list order, so a row position indexes the list.
    /// </summary>
    public class TextListAdapter<T> : BaseAdapter<T>
    {
        private Activity m_Context;
        private IList<T> m_Items;
        private Func<T, string> m_Text;

        public TextListAdapter(Activity i_Context, IList<T> i_Items, Func<T, string> i_Text)
        {
            m_Context = i_Context;
            m_Items = i_Items;
            m_Text = i_Text;
        }

        public override T this[int position]
        {
            get { return m_Items[position]; }
        }

        public override int Count
        {
            get { return m_Items.Count; }
        }

        public override long GetItemId(int position)
        {
            // Ids are the row positions, so an item's id changes when items before it are inserted
            // or removed.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused only when it is a TextView; any other view is replaced by a
            // new TextView for this activity.
            TextView l_Row = (convertView as TextView) ?? new TextView(m_Context);
            // The label is computed on every call, so changes to an item appear the next time its
            // row is drawn.
            l_Row.Text = m_Text(m_Items[position]);
            return l_Row;
        }
    }
}
