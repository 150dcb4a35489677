/*
 * Photo handling: AddToCache turns a FileBase into a Photo, and photos can be listed synchronously
 * from local storage or deleted individually or all at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using TyckTill.Models;

namespace TyckTill.Services
{
  public interface IPhotoService
  {
    List<Photo> GetFromLocalStorage();
    Task Delete(IEnumerable<Photo> photos);
    Task DeleteAll();
    Task<Photo> AddToCache(FileBase photo);
    /// <summary>
    /// Takes an issue id and scope string and reports int progress through IProgress while sending.
    /// </summary>
    Task<int> Send(string issueId, string scope, IEnumerable<Photo> photos, IProgress<int> progress);
  }
}
