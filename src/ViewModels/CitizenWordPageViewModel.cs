/*
 * Shows the topics of the category held in local storage, grouped by first letter, and narrows
 * them by a search term. Initialize loads the full list into _citizenWords. SearchTerm filters
 * that list on every change and regroups it into GroupedCitizenWords. Picking a topic stores it
 * and navigates back with its key as the "topic" query value.
 */
using System.Collections.Generic;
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
    public class CitizenWordPageViewModel : BaseViewModel
    {
        public Command SelectionChanged => new Command(async () =>
            {
                // The topic is stored before navigating because the receiving page reads it from
                // storage, not from the query value.
                await _localStorage.SetValue(StorageType.CitizenWord, _selectedCitizenWord);

                MainThread.BeginInvokeOnMainThread(() =>
                    Shell.Current.GoToAsync($"..?topic={_selectedCitizenWord.Key}", true));
            });

        public CitizenWord SelectedCitizenWord
        {
            get => _selectedCitizenWord;
            set => SetProperty(ref _selectedCitizenWord, value);
        }

        public ObservableCollection<Grouping<string, CitizenWord>> GroupedCitizenWords
        {
            get => _groupedCitizenWords;
            set => SetProperty(ref _groupedCitizenWords, value);
        }

        public CitizenWordPageViewModel(ILocalStorage localStorage, ICitizenWordService citizenWordService)
            : base(PageType.HelpPage_CommonWord)
        {
            _localStorage = localStorage;
            _citizenWordService = citizenWordService;

            Title = "Välj ämne";
        }

        public async Task Initialize()
        {
            // Expects a category already stored by the category page. Its key selects which topics
            // are fetched.
            _category = _localStorage.GetValue<Category>(StorageType.Category);
            _citizenWords = await _citizenWordService.GetByCategory(_category.Key);

            // The fetched list is kept unfiltered in _citizenWords so later searches always start
            // from all topics.
            GroupedCitizenWords = new ObservableCollection<Grouping<string, CitizenWord>>(GroupAndSort(_citizenWords));
            OnPropertyChanged(nameof(GroupedCitizenWords));
        }

        public string SearchTerm
        {
            get => _searchTerm;
            // Relies on Initialize having loaded _citizenWords. Matching is a case-insensitive
            // substring test on the title, so the term "US" matches "Buss". A topic with a null
            // title never matches a non-blank term.
            set
            {
                _searchTerm = value;

                // A null search term counts as blank, so the full list is shown.
                var filteredWords = string.IsNullOrWhiteSpace(value)
                    ? _citizenWords
                    : _citizenWords.Where(x => x.Title?.ToLower().Contains(value.ToLower()) == true);

                // The whole grouped collection is rebuilt and replaced on each change rather than
                // edited in place.
                GroupedCitizenWords = new ObservableCollection<Grouping<string, CitizenWord>>(GroupAndSort(filteredWords));
            }
        }

        private static IEnumerable<Grouping<string, CitizenWord>> GroupAndSort(IEnumerable<CitizenWord> words)
        {
            // Groups by the upper-cased first letter, so "bil" and "Buss" share group "B"; a null or
            // empty title goes under "_". The groups and the topics in each are in alphabetical order.
            return words.OrderBy(x => x.Title).GroupBy(x => string.IsNullOrEmpty(x.Title) ? "_" : x.Title.Substring(0, 1).ToUpper(), (k, v) => new Grouping<string, CitizenWord>(k, v)).OrderBy(g => g.Key);
        }

        private Category _category;
        private CitizenWord _selectedCitizenWord;
        private readonly ILocalStorage _localStorage;
        private readonly ICitizenWordService _citizenWordService;
        private IEnumerable<CitizenWord> _citizenWords;
        private ObservableCollection<Grouping<string, CitizenWord>> _groupedCitizenWords;
        private string _searchTerm;
    }
}
