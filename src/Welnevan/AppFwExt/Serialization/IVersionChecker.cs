/*
 * Declares an internal test of whether a given Version is acceptable.
 */
using System;

namespace Welnevan.AppFwExt.Serialization
{
  interface IVersionChecker
  {
    bool Check(Version v);
  }
}
