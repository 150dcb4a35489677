/*
 * Backs a page for attaching photos. The list starts from the photo service's cache, can be
 * extended through the photos query value and by adding photos, and is compared as JSON against a
 * snapshot to decide whether there is anything to save. Removed photos are held back, and their
 * files are deleted only on save; on cancel, files of photos that aren't in the snapshot are
 * deleted. Saving sends the remaining list as JSON back to the previous page.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using TyckTill.Models;
using TyckTill.Services;
using System.Collections.Generic;
using System;
using System.Linq;

namespace TyckTill.ViewModels;

/// <summary>
/// Navigation fills InitialPhotosStr from the photos query value.
/// </summary>
[QueryProperty(nameof(InitialPhotosStr), "photos")]
public class PhotoPageViewModel : BaseViewModel
{
    private readonly IPhotoService _photoService;
    private readonly List<Photo> _photosToDelete = new();

    public event EventHandler PhotoAdded;

    public string InitialPhotosStr
    {
        get => _initialPhotosStr;
        set
        {
            // Blank values are ignored; otherwise the unescaped JSON becomes the new snapshot, and
            // its photos are appended to those already loaded from the cache.
            if(string.IsNullOrEmpty(value?.Trim())) return;
            _initialPhotosStr = Uri.UnescapeDataString(value.Trim());


            var photos = JsonConvert.DeserializeObject<ObservableCollection<Photo>>(_initialPhotosStr);
            photos.ToList().ForEach(p => Photos.Add(p));

            RemoveCommand.ChangeCanExecute();
        }
    }
    
    public ObservableCollection<Photo> Photos { get; set; }

    public int ModelPosition
    {
        get => _modelPosition;
        set => SetProperty(ref _modelPosition, value);
    }

    public Command RemoveCommand { get; set; }
    public Command SaveCommand { get; set; }
    private int _modelPosition;
    private string _initialPhotosStr;

    public PhotoPageViewModel(IPhotoService photoService)
        : base(PageType.HelpPage_Photo)
    {
        _photoService = photoService;

        Title = "Bifoga bilder";

        var cachedPhotos = _photoService.GetFromLocalStorage();
        Photos = new ObservableCollection<Photo>(cachedPhotos);
        // Snapshot of the starting list, which CanSave and GoBackWithoutSaving compare against.
        _initialPhotosStr = JsonConvert.SerializeObject(Photos);

        RemoveCommand = new Command(RemovePhoto, () => Photos.Any());
        SaveCommand = new Command(Save, CanSave);
    }

    private bool CanSave()
    {
        // No photos and no snapshot means there is nothing to save; otherwise only a change in the
        // JSON counts, so adding a photo and then removing it again leaves Save disabled.
        if ((Photos?.Any() == false || Photos == null) && String.IsNullOrWhiteSpace(InitialPhotosStr)) return false;

        return JsonConvert.SerializeObject(Photos) != InitialPhotosStr;
    }

    public async Task AddPhoto(FileResult photoResult)
    {
        var photo = await _photoService.AddToCache(photoResult);

        if (photo != null)
        {
            Photos.Add(photo);
            RemoveCommand.ChangeCanExecute();
            SaveCommand.ChangeCanExecute();
            IsDirty = CanSave();
            // The view moves to the newly added photo, which is the last one.
            ModelPosition = Photos.Count - 1;
            RaisePhotoAdded();
        }
    }

    protected override void GoBackWithoutSaving()
    {
        // With no snapshot, the file of every current photo is deleted.
        if (string.IsNullOrEmpty(_initialPhotosStr))
        {
            _photoService.Delete(Photos);
        }
        else
        {
            var initialPhotos = JsonConvert.DeserializeObject<ObservableCollection<Photo>>(_initialPhotosStr);
            // Photos are matched by ImagePath, not by reference.
            var photosPaths = initialPhotos?.Select(p => p.ImagePath);

            if (photosPaths != null)
            {
                // Only photos added in this session are deleted on cancel, also those already
                // removed from the list; those in the snapshot are kept.
                var photosToRemove = Photos.Concat(_photosToDelete).Where(p => !photosPaths.Contains(p.ImagePath)).ToList();
                _photoService.Delete(photosToRemove);
                photosToRemove.ForEach(p => Photos.Remove(p));
            }
        }

        base.GoBackWithoutSaving();
    }

    protected override void GoBackWithSaving()
    {
        Save();
    }

    private void RemovePhoto()
    {
        // An out-of-range position or an empty list does nothing.
        if (Photos.Count <= ModelPosition || Photos.Count == 0) return;

        var photo = Photos[ModelPosition];
        var currentPosition = ModelPosition;

        if ( Photos.Count > 1 )
        {
            // The new position is chosen before removal: with three photos, removing index 2 moves
            // to index 1, while removing index 0 stays at 0, which then shows the next photo.
            var candidatePosition = currentPosition > Photos.Count - 2 ? Photos.Count - 2 : currentPosition;
            if (candidatePosition < 0) candidatePosition = 0;
            if (ModelPosition != candidatePosition)
            {
                ModelPosition = candidatePosition;
            }
        }

        if (Photos.Contains(photo))
        {
            Photos.Remove(photo);

            // The file is kept until Save, so a removed photo from the snapshot keeps its file
            // when the page is cancelled.
            if (!_photosToDelete.Contains(photo))
            {
                _photosToDelete.Add(photo);
            }
        }


        RemoveCommand.ChangeCanExecute();
        SaveCommand.ChangeCanExecute();
        IsDirty = CanSave();
    }


    private async void Save()
    {
        IsDirty = false;
        // Files of removed photos are deleted only here, before the remaining list is passed back
        // in the photos query value.
        await _photoService.Delete(_photosToDelete);
        var photosJson = JsonConvert.SerializeObject(Photos);
        await Shell.Current.GoToAsync($"..?photos={photosJson}", true);
    }

    private void RaisePhotoAdded()
    {
        PhotoAdded?.Invoke(this, EventArgs.Empty);
    }
}
