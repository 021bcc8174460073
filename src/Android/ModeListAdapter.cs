/*
 * Shows transport modes in an Android list through the generic text adapter, labelling each row
 * with the mode's Text.
 */
using System.Collections.Generic;

using Android.App;

using MyWays.Core;

namespace MyWays.Android
{
    /// <summary>
    /// Rows show each mode's Text.
    /// </summary>
    public class ModeListAdapter : TextListAdapter<ClassMode>
    {
        public ModeListAdapter(Activity i_Context, IList<ClassMode> i_Items)
            : base(i_Context, i_Items, i_Mode => i_Mode.Text)
        {
        }
    }
}
