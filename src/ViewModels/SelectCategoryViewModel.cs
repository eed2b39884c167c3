/*
 * Builds the category picker list for one module: a fixed entry for adding a new category,
 * followed by the locally stored categories whose ModuleName matches.
 */
using mPassCore.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace mPass.ViewModels
{
    public class SelectCategoryViewModel : BaseViewModel
    {
        private ObservableCollection<Category> categories;
        public ObservableCollection<Category> Categories
        {
            get => categories;
            set => SetProperty(ref categories, value);
        }

        /// <summary>
        /// The "Add New Category" entry is always first. The module match is exact and
        /// case-sensitive, and Categories is assigned once, after loading finishes.
        /// </summary>
        public async void Populate(string ModuleName)
        {
            var list = new ObservableCollection<Category>();
            list.Add(new Category { Name = "Add New Category", Color = "#000000", Icon = "\uF067" });

            var cats = await LoadLocalCategories();
            var local = cats.Where(x => x.ModuleName == ModuleName);
            foreach (var item in local)
                list.Add(item);

            Categories = list;
        }
    }
}
