/*
 * Internal version constants for the assembly, all three set to the same string.
 */
using System;
using System.Resources;

namespace Galtalio.Services.Update {
  sealed class ComponentVersion {    
    public const string Version = "1.0.0.0";
    public const string FileVersion = "1.0.0.0";
    public const string InformationalVersion = "1.0.0.0";
  }
}
