using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

using MyWays.Core;

namespace MyWays.Android
{
    /// <summary>
    /// Shows each motif's Text, one row per item in list order, so a row position indexes the list.
    /// </summary>
    public class MotifListAdapter : BaseAdapter<ClassMotif>
    {
        private Activity m_Context;
        private IList<ClassMotif> m_Items;

        public MotifListAdapter(Activity i_Context, IList<ClassMotif> i_Items)
        {
            m_Context = i_Context;
            m_Items = i_Items;
        }

        public override ClassMotif this[int position]
        {
            get { return m_Items[position]; }
        }

        public override int Count
        {
            get { return m_Items.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TextView l_Row = (convertView as TextView) ?? new TextView(m_Context);
            l_Row.Text = m_Items[position].Text;
            return l_Row;
        }
    }
}
