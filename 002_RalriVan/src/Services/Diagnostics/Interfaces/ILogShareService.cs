/*
 * Declares a single asynchronous share operation that takes no arguments and returns no result.
 */
using System.Threading.Tasks;

namespace RalriVan.Services.Diagnostics.Interfaces;

public interface ILogShareService
{
    Task ShareAsync();
}
