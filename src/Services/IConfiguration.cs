/*
 * Endpoint and API key strings, exposed as getter-only properties.
 */
namespace TyckTill.Services;

public interface IConfiguration
{
  string Endpoint { get; }
  string ApiKey { get; }
}
