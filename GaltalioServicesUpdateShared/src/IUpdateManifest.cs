/*
 * Contract for a manifest holding the components offered for update.
 */
using System.Collections.Generic;

namespace Galtalio.Services.Update.Shared
{
    public interface IUpdateManifest
    {
        List<UpdateComponent> Components { get; set; }
    }
}
