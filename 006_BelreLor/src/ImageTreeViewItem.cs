/*
 * A tree item that shows an image rather than a dossier; selecting one selects no subject dossier
 * (DossierSelectionFunction.SubjectDossiersTreeView_SelectedItemChanged).
 */
using System.Windows.Controls;

namespace BelreLor
{
    public class ImageTreeViewItem : TreeViewItem
    {
    }
}
