/*
 * Keeps the full icon set from Utilities.GetIcons and filters it by name into AllIcons, the
 * collection the view binds to.
 */
using mPass.Models;
using System.Collections.ObjectModel;
using mPass.Helpers;

namespace mPass.ViewModels
{
    public class SelectIconViewModel : BaseViewModel
    {
        private ObservableCollection<FontIcons> _icons;

        public SelectIconViewModel()
        {
            // BackupIcons refers to the same full collection, so it can be restored after a search
            // narrows AllIcons.
            AllIcons = Utilities.GetIcons();
            BackupIcons = AllIcons;
        }

        public string SearchText { get; set; }

        public ObservableCollection<FontIcons> SearchList { get; set; }

        public ObservableCollection<FontIcons> BackupIcons { get; set; }

        public ObservableCollection<FontIcons> AllIcons
        {
            get => _icons;
            set => SetProperty(ref _icons, value);
        }

        /// <summary>
        /// Case-insensitive substring match on icon names; for example, "LOCK" matches "padlock".
        /// SearchText must be non-null. Empty text matches every icon, and AllIcons is then set
        /// back to the original full collection.
        /// </summary>
        public void SearchIcon()
        {
            var lowerCaseText = SearchText.ToLowerInvariant();
            SearchList = new ObservableCollection<FontIcons>();
            foreach (var ico in BackupIcons)
            {
                if (ico.Name.ToLowerInvariant().Contains(lowerCaseText))
                {
                    SearchList.Add(ico);
                }
            }

            AllIcons = SearchList;

            if (string.IsNullOrEmpty(lowerCaseText))
            {
                AllIcons = BackupIcons;
            }
        }
    }
}
