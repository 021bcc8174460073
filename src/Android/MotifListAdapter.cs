/*
 * Shows trip motifs in an Android list through the generic text adapter, labelling each row with
 * the motif's Text.
 */
using System.Collections.Generic;

using Android.App;

using MyWays.Core;

namespace MyWays.Android
{
    /// <summary>
    /// Rows show each motif's Text.
    /// </summary>
    public class MotifListAdapter : TextListAdapter<ClassMotif>
    {
        public MotifListAdapter(Activity i_Context, IList<ClassMotif> i_Items)
            : base(i_Context, i_Items, i_Motif => i_Motif.Text)
        {
        }
    }
}
