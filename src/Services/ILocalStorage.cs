/*
 * Keyed store indexed by StorageType, where writes are async and reads are synchronous and typed
 * by the caller.
 */
using System.Threading.Tasks;
using TyckTill.Helpers;

namespace TyckTill.Services;

public interface ILocalStorage
{
  Task SetValue(StorageType type, object value);
  T GetValue<T>(StorageType type);

  void Clear();
  void ClearFiles();

  bool IsDirty();
}
