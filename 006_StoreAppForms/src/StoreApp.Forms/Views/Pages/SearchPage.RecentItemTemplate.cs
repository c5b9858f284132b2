using System;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class SearchPage
    {
        // What the XAML compiler gives a template besides LoadDataTemplate: its page, the parents whose resources it reads, and the getter of its "{Binding .}".
        private sealed partial class RecentItemTemplate
        {
            internal SearchPage root;

            private object[] parentValues => new object[] { root };

            private static readonly Func<string, (string value, bool success)> aqf = recentItem => (recentItem, true);
        }
    }
}
