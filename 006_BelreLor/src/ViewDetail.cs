/*
 * Splits a database view name into Name and ViewType at its last underscore, after removing the
 * first configured prefix that matches. View always keeps the unmodified input.
 */
namespace BelreLor
{
    internal class ViewDetail
    {
        public ViewDetail(string view)
        {
            SetProperties(view);
        }

        public string Name { get; set; }
        public string ViewType { get; set; }
        public string View { get; set; }

        private void SetProperties(string view)
        {
            string newView = view;
            foreach (string prefix in Properties.Settings.Default.SqlFunctionPrefixes)
            {
                // Prefixes are compared ignoring case, and the first match in settings order wins.
                // With a prefix "fn", "fnContract_List" becomes "Contract_List".
                if (view.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
                {
                    newView = view.Substring(prefix.Length);
                    break;
                }
            }

            int index = newView.LastIndexOf('_');
            // Without an underscore, Name and ViewType stay null. "Contract_List" gives Name
            // "Contract" and ViewType "List".
            if (index != -1)
            {
                Name = newView.Substring(0, index);
                ViewType = newView.Substring(index + 1, newView.Length - index - 1);
            }
            View = view;
        }
    }
}
