namespace Castle.Core.Internal
{
  using System;

  /// <summary>
  /// Represents a lock hold by an <see cref="ILock"/>
  /// </summary>
  public interface ILockHolder : IDisposable
  {
    /// <summary>
    /// Flags whether the lock was acquired will or not.
    /// This mean that it is possible to create ILockHolder without the 
    /// lock being acquired.
    /// </summary>
    bool LockAcquired { get; }
  }

  /// <summary>
  /// Represents a lock that can be upgraded to a write lock at extra cost.
  /// </summary>
  public interface IUpgradeableLockHolder : ILockHolder, IDisposable
  {
    /// <summary>
    /// Upgrades current lock to a write lock if possible.
    /// Depending on the concrete lock implementation it may wiat 
    /// till all reads are over or will throw if there are any active reads.
    /// </summary>
    ILockHolder Upgrade();

    /// <summary>
    /// Upgrades current lock to a write lock if possible. If <paramref name="waitForLock"/> is false
    /// The method will throw if the upgrade cannot be done immediately.
    /// </summary>
    /// <param name="waitForLock">Flag indicating whether the call should block until the lock is
    /// succesfully upgraded or not.</param>
    ILockHolder Upgrade(Boolean waitForLock);
  }
}
