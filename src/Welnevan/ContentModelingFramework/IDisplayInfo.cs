/*
 * Exposes an id, display name and icon for showing an item.
 */
using Welnevan.AppFwExt;

namespace Welnevan.ContentModelingFramework
{
  public interface IDisplayInfo
  {
    string Id { get; }
    string DisplayName { get; }
    ImageReference Icon { get; }
  }
}
