/*
 * Drives the submit page. It reads the draft issue from local storage, creates the issue through
 * the map service, and uploads the photos while reporting progress. Only one of four result views
 * is shown at a time. Initialize, which RetryCommand also runs, starts the flow, and any exception
 * inside it switches to the error view. FinishCommand clears the stored draft and cached files and
 * then returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Helpers;
using TyckTill.Interfaces;
using TyckTill.Models;
using TyckTill.Services;
using TyckTill.Views;

namespace TyckTill.ViewModels;

[QueryProperty(nameof(FeedbackWanted), nameof(FeedbackWanted))]
public class SubmitPageViewModel : BaseViewModel
{
    private readonly IMeapService _meapService;
    private readonly IPhotoService _photoService;
    private readonly ILocalStorage _localStorage;
    private readonly IAccessibilityService _accessibilityService;

    public List<Photo> Photos { get; set; }

    private double _progress;

    private bool _showProgressView;
    private bool _showSuccessView;
    private bool _showPartialSuccessView;
    private bool _showErrorView;
    private string _partialSuccessLabelText;

    public Command RetryCommand { get; }

    public Command FinishCommand { get; }

    public bool FeedbackWanted { get; set; }

    public bool ShowProgressView
    {
        get => _showProgressView;
        private set => SetProperty(ref _showProgressView, value);
    }

    public bool ShowErrorView
    {
        get => _showErrorView;
        private set => SetProperty(ref _showErrorView, value);
    }

    public bool ShowPartialSuccessView
    {
        get => _showPartialSuccessView;
        private set => SetProperty(ref _showPartialSuccessView, value);
    }

    public bool ShowSuccessView
    {
        get => _showSuccessView;
        private set => SetProperty(ref _showSuccessView, value);
    }

    public string PartialSuccessLabelText
    {
        get => _partialSuccessLabelText;
        private set => SetProperty(ref _partialSuccessLabelText, value);
    }

    /// <summary>
    /// Set to the processed photos divided by the photo count. For example, 2 of 4 gives 0.5.
    /// </summary>
    public double Progress
    {
        get => _progress;
        private set => SetProperty(ref _progress, value);
    }

    public SubmitPageViewModel(
        IMeapService meapService,
        IPhotoService photoService,
        ILocalStorage localStorage,
        IAccessibilityService accessibilityService)
        : base(PageType.HelpPage_None)
    {
        _meapService = meapService;
        _photoService = photoService;
        _localStorage = localStorage;
        _accessibilityService = accessibilityService;
        // Retry reruns the whole Initialize flow, which rereads storage and creates the issue
        // again.
        RetryCommand = new Command(Initialize);
        FinishCommand = new Command(FinishAndRestart);
    }

    public async void Initialize()
    {
        try
        {
            // With LocalStorage these reads return default for missing or unreadable values. A
            // null category or commonWord is dereferenced below and ends in the catch, which shows
            // the error view.
            var category = _localStorage.GetValue<Category>(StorageType.Category);
            var contact = _localStorage.GetValue<Contact>(StorageType.Contact);
            var commonWord = _localStorage.GetValue<CitizenWord>(StorageType.CitizenWord);
            var description = _localStorage.GetValue<string>(StorageType.Description);
            var address = _localStorage.GetValue<GeoPlace>(StorageType.Address);

            if (string.IsNullOrWhiteSpace(description))
            {
                description = "Beskrivning saknas";
            }

            // A missing photo list becomes an empty one, so building the id array and the upload
            // step still work.
            var photos = _localStorage.GetValue<IEnumerable<Photo>>(StorageType.Photos)?.ToList() ?? new List<Photo>();

            // The Ordningsstörning category gets a fixed description. A missing address sends an
            // empty name and coordinates 0,0. Any platform other than Android is labelled as
            // iPhone.
            var apiIssue = new ApiIssue
            {
                Category = category.Key,
                CommonWord = commonWord.Key,
                Description = category.Key == "Ordningsstörning" ? "Ärende för Ordningsstörning" : description,
                IssueAddress = address?.Name ?? string.Empty,
                Lat = address?.Lat ?? 0,
                Lng = address?.Lng ?? 0,
                NewSource = "Mobilapplikation",
                Source = DeviceInfo.Platform == DevicePlatform.Android
                    ? "Android mobilapplikation"
                    : "iPhone mobilapplikation",
                AttachedPhotoIds = photos.Select(p => p.Id).ToArray(),
            };

            // Contact details are sent only when feedback was requested. Phone numbers are sent
            // only for Felanmälan, and other categories send empty strings.
            if (FeedbackWanted)
            {
                apiIssue.CitizenName = contact.Name;
                apiIssue.EmailAddress = contact.Email;
                apiIssue.PhoneNumber = category.Key == "Felanmälan" ? contact.PhoneNumber : string.Empty;
                apiIssue.PhoneNumber2 = category.Key == "Felanmälan" ? contact.AlternativPhoneNumber : string.Empty;
            }

            await SubmitIssue(apiIssue, photos);
        }
        catch
        {
            SetVisibleView(View.Error);
        }
    }

    private async Task SubmitIssue(ApiIssue issue, List<Photo> photos)
    {
        SetVisibleView(View.Progress);

        var issueResponse = await _meapService
            .CreateIssueAsync(issue);
        // A response that reports no created issue becomes an exception, so Initialize shows the
        // error view.
        if (!issueResponse.IssueWasCreated)
        {
            throw new InvalidOperationException("Could not create issue");
        }


        // Ordningsstörning issues end here as a success, and no photos are uploaded.
        if (issue.Category == "Ordningsstörning")
        {
            SetVisibleView(View.Success);
            _accessibilityService.Announce("Synpunkten är inskickad.");
            return;
        }

        // Updates are posted to the main thread before the bound property changes. With no photos
        // the value stays 0, which avoids dividing by zero. For example, 3 of 4 photos gives 0.75
        // and announces 75 procent.
        var progress = new Progress<int>(processed => MainThread.BeginInvokeOnMainThread(() =>
        {
            Progress = photos.Any() ? processed / (double)photos.Count : 0;
            _accessibilityService.Announce($"{Math.Ceiling(Progress * 100)} procent");
        }));

        // A count below the number of photos, such as 2 of 3, means the issue exists but some
        // uploads failed. That case shows the partial-success view, with wording that depends on
        // whether there was one photo or several.
        var processedPhotoCount = await _photoService.Send(issueResponse.IssueId, issueResponse.ScopeListName, photos, progress);
        if (processedPhotoCount != photos.Count)
        {
            PartialSuccessLabelText = photos.Count == 1
                ? "Din synpunkt skickades in men bilden kunde inte skickas in"
                : "Din synpunkt skickades in men en eller flera bilder kunde inte skickas in";

            SetVisibleView(View.PartialSuccess);
            _accessibilityService.Announce(PartialSuccessLabelText);
        }
        else
        {
            SetVisibleView(View.Success);
            _accessibilityService.Announce("Synpunkten är inskickad.");
        }
    }

    /// <summary>
    /// Clears all four flags before setting one, so exactly one view is visible afterwards. An
    /// unknown value throws.
    /// </summary>
    private void SetVisibleView(View view)
    {
        ShowProgressView = false;
        ShowErrorView = false;
        ShowPartialSuccessView = false;
        ShowSuccessView = false;

        switch (view)
        {
            case View.Progress:
                ShowProgressView = true;
                return;
            case View.Error:
                ShowErrorView = true;
                return;
            case View.PartialSuccess:
                ShowPartialSuccessView = true;
                return;
            case View.Success:
                ShowSuccessView = true;
                return;
            default:
                throw new ArgumentOutOfRangeException(nameof(view), view, null);
        }
    }

    private enum View
    {
        Progress,
        Error,
        PartialSuccess,
        Success,
    }

    /// <summary>
    /// With LocalStorage, Clear keeps the contact details, while the rest of the draft and all
    /// cached files are removed before returning to the root page.
    /// </summary>
    private async void FinishAndRestart()
    {
        _localStorage.Clear();
        _localStorage.ClearFiles();

        await Shell.Current.Navigation.PopToRootAsync();
    }
}
