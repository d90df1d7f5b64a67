/*
 * Declares a minimal contract: an object with a read-only Name.
 */
using Welnevan.Math;
using Welnevan.Math.LinearAlgebra;
using Welnevan.AppFwExt;
using Welnevan.AppFwExt.Serialization;

namespace Welnevan.AppFwExt.MaterialManager
{
  public interface IResource
  {
    string Name { get; }
  }
}
