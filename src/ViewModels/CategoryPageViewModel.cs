/*
 * Loads the category list once and, when a category is picked, saves it to local storage and
 * navigates back one level with its key as the "category" query value. The save is awaited before
 * navigating because the receiving page reads the category from storage, not from the query value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;
using TyckTill.Views;

namespace TyckTill.ViewModels
{
    public class CategoryPageViewModel : BaseViewModel
    {
        private readonly ICategoryService _categoryService;
        private readonly ILocalStorage _localStorage;
        private Category _selectedCategory;
        private ObservableCollection<Category> _categories;

        public ObservableCollection<Category> Categories
        {
            get => _categories;
            private set => SetProperty(ref _categories, value);
        }

        /// <summary>
        /// A new command is built on each read of this property. Its parameter v is not used; the
        /// chosen category comes from SelectedCategory.
        /// </summary>
        public Command SelectionChanged => new Command(async v =>
        {
            await _localStorage.SetValue(StorageType.Category, _selectedCategory);

            MainThread.BeginInvokeOnMainThread(() =>
                Shell.Current.GoToAsync($"..?category={_selectedCategory.Key}", true));
        });

        public Category SelectedCategory
        {
            get => _selectedCategory;
            set => SetProperty(ref _selectedCategory, value);
        }

        public CategoryPageViewModel(ICategoryService categoryService, ILocalStorage localStorage)
            : base(PageType.HelpPage_Category)
        {
            _categoryService = categoryService;
            _localStorage = localStorage;

            Title = "Välj typ av synpunkt";
            Categories = new ObservableCollection<Category>();
        }

        public async Task InitAsync()
        {
            // Returns early once the list has items, so opening the page again keeps the loaded
            // categories instead of adding them a second time.
            if (Categories.Any())
                return;

            try
            {
                IsBusy = true;

                var result = await _categoryService.Get();

                foreach (var category in result)
                    Categories.Add(category);
            }
            finally
            {
                // Runs even when Get throws, so the busy flag is always cleared. The exception
                // still propagates to the caller.
                IsBusy = false;
            }
        }
    }
}
