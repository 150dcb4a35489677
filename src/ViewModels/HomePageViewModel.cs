/*
 * Holds the issue form, which collects category, topic, location, description, photos and contact,
 * most of them kept in local storage. Other pages save their choice to storage and navigate back
 * with a query value. Each QueryProperty setter ignores that value and re-reads storage through an
 * On...Received method, then raises change events for the labels and flags that depend on it.
 * Every property change re-checks SendCommand through CanCreateIssue. A new category refreshes the
 * topic and, through UpdateMapFeatures, the location service's features; ClearIssue resets storage
 * and all state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;
using TyckTill.Views;

namespace TyckTill.ViewModels
{
    [QueryProperty(nameof(SelectedCategoryReceived), "category")]
    [QueryProperty(nameof(SelectedCitizenWordReceived), "topic")]
    [QueryProperty(nameof(SelectedAddressReceived), "caselocation")]
    [QueryProperty(nameof(Description), "descriptionUpdated")]
    [QueryProperty(nameof(PhotosReceived), "photos")]
    [QueryProperty(nameof(ContactReceived), "contactInfo")]
    public class HomePageViewModel : BaseViewModel
    {
        public bool LocationRequired => _citizenWord?.Mandatory(FieldType.Location) ?? false;
        /// <summary>
        /// With no category, null == false is false, so nothing is required. Description and photo
        /// are also never required for an Ordningsstörning category, whatever the topic says.
        /// </summary>
        public bool DescriptionRequired => _category?.IsOrdningsstörning() == false && (_citizenWord?.Mandatory(FieldType.Description) ?? false);
        public bool PhotoRequired => _category?.IsOrdningsstörning() == false && (_citizenWord?.Mandatory(FieldType.AttachedImages) ?? false);

        public string Category => _category?.Title;
        public string CitizenWord => _citizenWord?.Title;
        public string Description
        {
            get => _localStorage.GetValue<string>(StorageType.Description);
            // The getter reads storage on every access and the setter ignores its value. Assigning
            // it, as the "descriptionUpdated" query does, only tells bindings to read again.
            set => OnPropertyChanged(nameof(Description));
        }

        public string Address => _address?.Name;
        public string Photos
        {
            get
            {
                if (!_photos.Any())
                    return string.Empty;

                // Any is already true here, so one photo gives "1 bild tillagd" and three give "3
                // bilder tillagda".
                return _photos.Count() <= 1
                    ? "1 bild tillagd"
                    : $"{_photos.Count()} bilder tillagda";
            }
        }

        public string Contact
        {
            get
            {
                return string.IsNullOrWhiteSpace(_contact?.Email)
                    ? string.Empty
                    : "Kontaktuppgifter angivna";
            }
        }

        public string SelectedCategoryReceived
        {
            set
            {
                // The returned task is not awaited, so the setter returns before the category has
                // been handled.
                OnCategoryReceivedAsync();
            }
        }

        public string SelectedCitizenWordReceived
        {
            set
            {
                OnCitizenWordReceivedAsync();
            }
        }

        public string PhotosReceived
        {
            set
            {
                OnPhotoReceived();
            }
        }

        public string SelectedAddressReceived
        {
            set
            {
                OnAddressReceived();
            }
        }

        public string ContactReceived
        {
            set
            {
                OnContactReceived();
            }
        }

        public bool LocationPending
        {
            get => _locationPending;
            set => SetProperty(ref _locationPending, value);
        }

        public bool FeedbackWanted
        {
            get => _feedbackWanted;
            set { SetProperty(ref _feedbackWanted, value); }
        }

        public bool CitizenWordEnabled => _category != null;
        /// <summary>
        /// Unlike CitizenWordEnabled, these need a non-blank category key, not just a category.
        /// </summary>
        public bool LocationEnabled => !string.IsNullOrWhiteSpace(_category?.Key);
        public bool DescriptionEnabled => !string.IsNullOrWhiteSpace(_category?.Key) && !_category.IsOrdningsstörning();
        public bool PhotoEnabled => !string.IsNullOrWhiteSpace(_category?.Key) && !_category.IsOrdningsstörning();
        public bool FeedbackEnabled => _category != null;

        public HomePageViewModel(
            ILocationService locationService,
            ICitizenWordService citizenWordService,
            IPhotoService photoService,
            ILocalStorage localStorage)
            : base(PageType.HelpPage_MainForm)
        {
            //-- Services ----------------------------------------------
            _locationService = locationService;
            _citizenWordService = citizenWordService;
            _localStorage = localStorage;

            Title = "Din synpunkt";

            //-- From local storage ------------------------------------
            _category = _localStorage.GetValue<Category>(StorageType.Category);
            _citizenWord = _localStorage.GetValue<CitizenWord>(StorageType.CitizenWord);
            _address = _localStorage.GetValue<GeoPlace>(StorageType.Address);
            // A missing photo list becomes an empty sequence, so Photos and CanCreateIssue can
            // call Any without a null check.
            _photos = _localStorage.GetValue<IEnumerable<Photo>>(StorageType.Photos) ?? Enumerable.Empty<Photo>();
            _contact = _localStorage.GetValue<Contact>(StorageType.Contact);

            //-- Commands ----------------------------------------------
            NavigateCommand = new Command<string>(Navigate);
            SendCommand = new Command(CreateIssue, CanCreateIssue);
            ToggleFeedbackCommand = new Command(ToggleFeedback);

            //-- Listens to property changes ---------------------------
            PropertyChanged += (_, __) => SendCommand.ChangeCanExecute();
        }

        public Command NavigateCommand { get; set; }

        public Command SendCommand { get; set; }

        public Command ToggleFeedbackCommand { get; set; }

        private bool CanCreateIssue()
        {
            // && binds tighter than ||, so each required-field test applies only when its flag is
            // set. For example, with FeedbackWanted true and no contact email, sending is blocked
            // even when every other field is filled.
            return !(_category == null ||
                _citizenWord == null ||
                DescriptionRequired && string.IsNullOrWhiteSpace(Description) ||
                FeedbackWanted && string.IsNullOrWhiteSpace(_contact?.Email) ||
                LocationRequired && string.IsNullOrWhiteSpace(_address?.Name) ||
                PhotoRequired && !_photos.Any());
        }

        private async void CreateIssue()
        {
            // FeedbackWanted is passed as a query value, for example
            // "SubmitPage?FeedbackWanted=True".
            await Shell.Current.GoToAsync($"{nameof(SubmitPage)}?{nameof(FeedbackWanted)}={FeedbackWanted}");
        }

        private static async void Navigate(string pageName)
        {
            await Shell.Current.GoToAsync(pageName);
        }

        private void ToggleFeedback()
        {
            FeedbackWanted = !FeedbackWanted;

            // The notice shows only when feedback is switched on, not when it is switched off.
            if (FeedbackWanted && _category.IsOrdningsstörning())
            {
                MainThread.BeginInvokeOnMainThread(() =>
                    Shell.Current.DisplayAlert(
                    "Återkoppling",
                    "Vid anmälan av ordningsstörning sker ingen personlig återkoppling, utan endast automatisk återkoppling med information om Talnetros stad arbete med ordningsvakter och trygghet.\n\nDitt ärende bidrar till Talnetros stads utplacering av ordningsvakter.", "Ok"));
            }
        }

        private async Task UpdateMapFeatures()
        {
            try
            {
                LocationPending = true;

                // Map features are loaded only when the category's IsFelanmälan is true and a
                // topic is chosen. In every other case the cached features are purged.
                if (_category == null || !_category.IsFelanmälan() || _citizenWord == null)
                    _locationService.PurgeCache();
                else
                    await _locationService.GetFeaturesByCitizenWord(_citizenWord);

                OnPropertyChanged(nameof(LocationEnabled));
            }
            finally
            {
                // Cleared even if the location service throws, so the pending indicator does not
                // stay on.
                LocationPending = false;
            }
        }

        private async Task OnCategoryReceivedAsync()
        {
            var newCategory = _localStorage.GetValue<Category>(StorageType.Category);
            // Receiving the same category key again changes nothing, so the chosen topic is kept.
            if (_category?.Key == newCategory.Key)
                return;

            // The notice shows only when switching into Ordningsstörning from no category or from
            // a category of another kind.
            if (newCategory.IsOrdningsstörning() && (_category == null || !_category.IsOrdningsstörning()))
            {
                await Shell.Current.DisplayAlert(
                    "Nyhet!",
                    "När du anmäler ordningsstörning bidrar du till stadens trygghetsarbete. Ärendena ligger till grund för utplacering av ordningsvakter. Ingen personlig återkoppling sker i ärendet.",
                    "Ok");
            }

            _category = newCategory;
            OnPropertyChanged(nameof(Category));
            OnPropertyChanged(nameof(CitizenWordEnabled));
            OnPropertyChanged(nameof(LocationEnabled));
            OnPropertyChanged(nameof(LocationRequired));
            OnPropertyChanged(nameof(DescriptionEnabled));
            OnPropertyChanged(nameof(DescriptionRequired));
            OnPropertyChanged(nameof(PhotoEnabled));
            OnPropertyChanged(nameof(PhotoRequired));
            OnPropertyChanged(nameof(FeedbackEnabled));

            //-- IMPORTANT: check if the user already has selected citizen word & map features can be extracted from this
            IReadOnlyList<CitizenWord> citizenWords = new List<CitizenWord>();
            try
            {
                citizenWords = await _citizenWordService.GetByCategory(newCategory.Key);
            }
            catch (Exception)
            {
                // Without the new category's topics the previous topic can't be kept.
            }
            // Keeps the current topic only if the new category also offers it by key. Otherwise,
            // including when the fetch failed and the list is empty, null is stored and the topic
            // is cleared.
            var citizenWordFromPreviousCategory = citizenWords.FirstOrDefault(x => x.Key == _citizenWord?.Key);

            await _localStorage.SetValue(StorageType.CitizenWord, citizenWordFromPreviousCategory);
            // Re-reads the topic just stored, which raises its change events and refreshes the map
            // features.
            await OnCitizenWordReceivedAsync();
        }

        private async Task OnCitizenWordReceivedAsync()
        {
            // Reads whatever was stored, null included, so a cleared topic also clears the topic
            // label and the required flags.
            _citizenWord = _localStorage.GetValue<CitizenWord>(StorageType.CitizenWord);

            OnPropertyChanged(nameof(CitizenWord));
            OnPropertyChanged(nameof(DescriptionRequired));
            OnPropertyChanged(nameof(PhotoRequired));
            OnPropertyChanged(nameof(LocationRequired));

            await UpdateMapFeatures();
        }

        private void OnPhotoReceived()
        {
            _photos = _localStorage.GetValue<IEnumerable<Photo>>(StorageType.Photos) ?? Enumerable.Empty<Photo>();
            OnPropertyChanged(nameof(Photos));
        }

        private void OnAddressReceived()
        {
            _address = _localStorage.GetValue<GeoPlace>(StorageType.Address);
            OnPropertyChanged(nameof(Address));
        }

        private void OnContactReceived()
        {
            _contact = _localStorage.GetValue<Contact>(StorageType.Contact);
            OnPropertyChanged(nameof(Contact));
        }

        public void ClearIssue()
        {
            // Storage is cleared first, so the Description getter reads the cleared storage when
            // its change event fires below.
            _localStorage.Clear();

            _category = null;
            _citizenWord = null;
            _address = null;
            _photos = Enumerable.Empty<Photo>();
            _contact = null;
            // The backing field is set directly, so FeedbackWanted's change event is raised
            // explicitly below with the others.
            _feedbackWanted = false;

            OnPropertyChanged(nameof(Category));
            OnPropertyChanged(nameof(CitizenWord));
            OnPropertyChanged(nameof(Address));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Photos));
            OnPropertyChanged(nameof(Contact));
            OnPropertyChanged(nameof(CitizenWordEnabled));
            OnPropertyChanged(nameof(LocationEnabled));
            OnPropertyChanged(nameof(LocationRequired));
            OnPropertyChanged(nameof(DescriptionEnabled));
            OnPropertyChanged(nameof(DescriptionRequired));
            OnPropertyChanged(nameof(PhotoEnabled));
            OnPropertyChanged(nameof(PhotoRequired));
            OnPropertyChanged(nameof(FeedbackWanted));
            OnPropertyChanged(nameof(FeedbackEnabled));
        }

        private Category _category;
        private CitizenWord _citizenWord;
        private GeoPlace _address;
        private IEnumerable<Photo> _photos;
        private Contact _contact;
        private bool _locationPending;
        private bool _feedbackWanted;
        private readonly ILocationService _locationService;
        private readonly ICitizenWordService _citizenWordService;
        private readonly ILocalStorage _localStorage;
    }
}
