/*
 * AddToCache copies a picked file under a fresh id and appends it to the stored list; Delete and
 * DeleteAll remove both files and entries; Send uploads the photos one at a time for a given issue
 * id and scope. Every change reads the whole list from storage, alters it and writes it back.
 */
using TyckTill.Interfaces;
using TyckTill.Models;

namespace TyckTill.Services;

/// <summary>
/// The photos of the current report: copies in the app's cache folder, listed in local storage under
/// StorageType.Photos.
/// </summary>
public class PhotoService : IPhotoService
{
    /// <summary>
    /// Limits handed to the resizer: a 3200×2400 photo scales by min(0.5, 0.667) = 0.5 to
    /// 1600×1200.
    /// </summary>
    private const float MaxWidth = 1600;
    private const float MaxHeight = 1600;

    private readonly ILocalStorage _localStorage;
    private readonly IMeapService _meapService;
    private readonly IImageUtil _imageUtil;

    public PhotoService(ILocalStorage localStorage, IMeapService meapService, IImageUtil imageUtil)
    {
        _localStorage = localStorage;
        _meapService = meapService;
        _imageUtil = imageUtil;
    }

    public List<Photo> GetFromLocalStorage()
    {
        return _localStorage.GetValue<List<Photo>>(StorageType.Photos) ?? new List<Photo>();
    }

    public async Task<Photo> AddToCache(FileBase photo)
    {
        if (photo == null)
            return null;

        // The id in N format (32 hex digits, no hyphens) names the cached file, and the source's
        // extension is kept so the resizer can tell PNG from other formats.
        var id = Guid.NewGuid().ToString("N");
        var imagePath = Path.Combine(FileSystem.CacheDirectory, id + Path.GetExtension(photo.FullPath));
        File.Copy(photo.FullPath, imagePath);

        var cachedPhoto = new Photo { Id = id, ImagePath = imagePath };
        var photos = GetFromLocalStorage();
        photos.Add(cachedPhoto);
        await _localStorage.SetValue(StorageType.Photos, photos);
        return cachedPhoto;
    }

    public async Task Delete(IEnumerable<Photo> photos)
    {
        // Ids are taken before the files go, so the stored list is filtered by them afterwards; an
        // entry whose file is already gone is still removed, since File.Delete ignores a missing
        // file.
        var ids = photos.Select(p => p.Id).ToList();
        foreach (var photo in photos)
        {
            File.Delete(photo.ImagePath);
        }

        await _localStorage.SetValue(StorageType.Photos, GetFromLocalStorage().Where(p => !ids.Contains(p.Id)).ToList());
    }

    public Task DeleteAll() => Delete(GetFromLocalStorage());

    /// <summary>
    /// Uploads each photo resized; one that can't be read or that the server refuses is skipped. Reports
    /// how many have been handled after each, and returns how many the server took.
    /// </summary>
    public async Task<int> Send(string issueId, string scope, IEnumerable<Photo> photos, IProgress<int> progress)
    {
        // sent counts photos the server accepted, handled counts every photo tried, so progress
        // still advances past failures.
        var sent = 0;
        var handled = 0;
        foreach (var photo in photos)
        {
            try
            {
                var imageData = await _imageUtil.ResizeImageIfAboveLimits(await File.ReadAllBytesAsync(photo.ImagePath), MaxWidth, MaxHeight, photo.ImagePath);
                var response = await _meapService.AddAttachmentAsync(new ApiAttachment
                {
                    IssueId = issueId,
                    ScopeListName = scope,
                    PhotoId = photo.Id,
                    FileName = Path.GetFileName(photo.ImagePath),
                    ImageData = imageData,
                });

                // Only a Status of exactly "ok" counts; a null response or any other status is
                // skipped with no retry.
                if (response?.Status == "ok")
                    sent++;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }

            // Reported after the catch, so with three photos progress reads 1, 2, 3 even when the
            // second fails.
            progress?.Report(++handled);
        }

        return sent;
    }
}
